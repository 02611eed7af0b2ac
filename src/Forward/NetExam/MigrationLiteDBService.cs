/*
 * Merges an incremental LiteDB database into the official one. Migrate copies groups, leaf groups,
 * questions and image records in that order, then the image files, and finally appends the
 * incremental database's version record to the official Versions collection. For each collection,
 * official records that share a StableId with an incoming record and have no ReplacedById are
 * first pointed at the incoming record's Id, then the incoming records are upserted, so older
 * entries stay but are marked superseded. Close releases both databases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LiteDB;
using NLog;
using NetExamCDB.SharedDTO;
using NetExamCDB.SharedDTO.Versioning;
using LiteDBDriver;

namespace Forward.NetExam
{
    public class MigrationLiteDBService : IMigrationLiteDBService  
    {
        private readonly LiteDBDatabase _officialDbSource;
        private readonly LiteDBDatabase _incrementalDbSource;
        private readonly Logger _logger;
        public MigrationLiteDBService(string connectionSourceDb, string connectionIncrementalDb)
        {
            _logger = LogManager.GetCurrentClassLogger();
            _officialDbSource = new LiteDBDatabase(connectionSourceDb);
            _incrementalDbSource = new LiteDBDatabase(connectionIncrementalDb);
        }

        /// <summary>
        /// Version of the official database; comparing it with LastAvailableVersion tells whether
        /// the incremental data is newer.
        /// </summary>
        public int CurrentDbVersion
        {
            get { return _officialDbSource.GetDbVersionNumber(); }
        }

        public int LastAvailableVersion
        {
            get {return  _incrementalDbSource.GetDbVersionNumber(); }
        }

        public bool HasIncrementalDB
        {
            // True only when the incremental database was opened.
            get { return _incrementalDbSource.IsOpen; }
        }

        public void Migrate()
        {

            _logger.Info("DownloadCollection Groups");
            DownloadCollection(_officialDbSource.Groups,_incrementalDbSource.Groups);
            _logger.Info("DownloadCollection LeafGroup");
            DownloadCollection(_officialDbSource.LeafGroup, _incrementalDbSource.LeafGroup);
            _logger.Info("DownloadCollection Questions");
            DownloadCollection(_officialDbSource.Questions,_incrementalDbSource.Questions);
            _logger.Info("DownloadCollection ImagesInfo");
            DownloadCollection(_officialDbSource.Images,_incrementalDbSource.Images);
            _logger.Info("DownloadImages ImageFiles");
            DownloadImages(_officialDbSource, _incrementalDbSource, _incrementalDbSource.Images);
            // The version record is written last, so if any copy step throws, the official
            // database gets no new version entry.
            MigrateNewVerson(_officialDbSource,_incrementalDbSource);
        }

        public void Close()
        {
            _officialDbSource.Close();
            _incrementalDbSource.Close();
        }

        #region Приватные функции

        private void MigrateNewVerson(LiteDBDatabase officialDbSource, LiteDBDatabase incrementalDbSource)
        {
            var dbVersionInfo = incrementalDbSource.GetDbVersion();
            officialDbSource.Versions.Insert(dbVersionInfo);
        }

        private static int DownloadCollection<T>(LiteCollection<T> dbCollection, LiteCollection<T> downloadCollection) where T : VersioningElementBase
        {
            var newObjects = downloadCollection.FindAll().ToList();
            // Fetches only current official records, with ReplacedById null, whose StableId
            // appears among the incoming ones; skip 0 and limit int.MaxValue return every match.
            var replacedObjects = dbCollection.Find(Query.And(Query.In("StableId", newObjects.Select(s => new BsonValue(s.StableId))), Query.EQ("ReplacedById", null)), 0, int.MaxValue).ToList();
            replacedObjects.ForEach(o =>
            {
                // Links the old record to its successor: an official record with StableId A gets
                // ReplacedById set to the Id of the first incoming record with StableId A.
                o.ReplacedById = newObjects.First(n => n.StableId == o.StableId).Id;
                dbCollection.Update(o);
            });
            // The Upsert result is returned, but Migrate ignores it.
            return dbCollection.Upsert(newObjects);
        }
        private static int DownloadImages(LiteDBDatabase db, LiteDBDatabase downloadDb, LiteCollection<ImageInfo> dowmloadImageCollection)
        {
            var imageList = dowmloadImageCollection.FindAll().ToList();
            // Collects three file names per image (large, preview and small), so two images give
            // six files.
            var files = imageList.Select(s => s.LargeName).ToList();
            files.AddRange(imageList.Select(s => s.PreviewName));
            files.AddRange(imageList.Select(s => s.SmallName));
            files.ForEach(imageId =>
                {
                    // The storage id is "$" plus the name with backslashes turned into forward
                    // slashes, e.g. img\a.png becomes $img/a.png.
                    var fileInfo = downloadDb.FileStorage.FindById("$" + imageId.Replace("\\", "/"));
                    using (var stream = fileInfo.OpenRead())
                    {
                        // Copies the file into official storage under the same id and filename.
                        db.FileStorage.Upload(fileInfo.Id, fileInfo.Filename , stream);
                    }
                });
            return files.Count;
        }
        #endregion
    }
}
