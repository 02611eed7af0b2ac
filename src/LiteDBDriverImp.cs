/*
 * Serves questions, subjects, groups and images merged from several LiteDB files. LoadDBFiles
 * registers paths first; Initialize then runs any pending migration for each path and opens it
 * into _databases. Every query fans out over the opened databases and merges the results or picks
 * one. Before Initialize there are no databases, so queries give empty iterators or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteDB;
using NLog;
using LogManager = NLog.LogManager;

namespace LiteDBDriver
{
	public class LiteDBDriverImp : ILiteDBDriver
	{
		/// <summary>
		/// Kept in path registration order, which decides which database wins an image lookup.
		/// </summary>
		private readonly IList<LiteDBDatabase> _databases = new List<LiteDBDatabase>();
		private readonly IList<string> _paths = new List<string>();

		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public bool Initialize(string strPassword, IPleaseWaitDlg pleaseWaitDlg)
		{
			var result = true;
			foreach(var path in _paths)
			{
				// A failure on one path sets the result to false, but the loop goes on with the
				// remaining paths.
				try
				{
					var filenameWithoutExt = Path.GetFileNameWithoutExtension(path);
					var dirName = Path.GetDirectoryName(path);
					// The incremental file sits beside the main file with the same base name; for
					// example, C:\db\base.db gives C:\db\base.inc.
					var incrementalDbFileName = Path.Combine(dirName, filenameWithoutExt + ".inc");
					var strConnection = $"filename={path};Password={strPassword};";
					var strConnectionReadonly = $"filename={incrementalDbFileName};Password={strPassword};Mode=ReadOnly;";
					// An update failure is only logged, so the main database is still opened and
					// the result is left as it is.
					try
					{
						var liteDbUpdateService = new LiteDBUpdateService(strConnection, strConnectionReadonly);
						liteDbUpdateService.Update(pleaseWaitDlg);
						liteDbUpdateService.WaitUpdating();
					}
					catch(Exception e)
					{
						_logger.Error("Ошибка при обновлении базы даных");
						_logger.Error(e);
					}

					_logger.Info("Открываем базу {0}", path);
					var liteDBDatabase = LiteDBDatabase.NewDatabase(strConnection);
					if(liteDBDatabase != null)
					{
						_databases.Add(liteDBDatabase);
					}
					else
						result = false;
				}
				catch(Exception e)
				{
					_logger.Error(e);
					result = false;
				}
			}

			return result;
		}

		public void LoadDBFiles(string strPath)
		{
			// The argument is split into a folder and a file name pattern; for example, C:\db\*.db
			// searches C:\db for *.db. Matches are appended without a duplicate check.
			string[] fileNames = Directory.GetFiles(Path.GetDirectoryName(strPath), Path.GetFileName(strPath));
			foreach(var fileName in fileNames)
			{
				_logger.Info("Регистрируем базу {0}", fileName);
				_paths.Add(fileName);
			}
		}

		public IQuestionIterator GetQuestions()
		{
			return new QuestionIterator(_databases.SelectMany(d => d.GetQuestions()).ToList());
		}

		public IQuestionIterator GetQuestionById(string strQuestionId)
		{
			var questionId = Guid.Parse(strQuestionId);
			// Each database yields one question or null, and the nulls are dropped; Guid.Parse
			// throws on a malformed id.
			return new QuestionIterator(_databases.Select(d => d.GetQuestionById(questionId)).Where(question => question != null).ToList());
		}

		public IQuestionIterator GetQuestionsByCategory(string categoryName)
		{
			return new QuestionIterator(_databases.SelectMany(d => d.GetQuestionsByCategory(categoryName)).ToList());
		}

		public ISubjectIterator GetSubjects()
		{
			return new SubjectIterator(_databases.SelectMany(d => d.GetSubjects()).ToList());
		}

		public IGroupIterator GetGroupByName(string groupName)
		{
			return new GroupIterator(_databases.Select(d => d.GetGroup(groupName)).Where(group => group != null).ToList());
		}

		public byte[] GetImage(string strImageId)
		{
			// The first database, in order, that holds the image serves it.
			var database = _databases.FirstOrDefault(w => w.HasImage(strImageId));
			if(database != null)
			{
				return database.GetImage(strImageId);
			}

			return null;
		}

		public long GetImageUploadFileTime(string strImageId)
		{
			var database = _databases.FirstOrDefault(w => w.HasImage(strImageId));
			if(database != null)
			{
				return database.GetImageUploadFileTime(strImageId);
			}

			// Unlike GetImage, a missing image throws here instead of returning null.
			throw new FileNotFoundException();
		}
	}
}
