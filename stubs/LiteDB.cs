// Stand-in for the LiteDB 4 API that the project is written against. NuGet serves only LiteDB 5,
// whose API differs, so this file declares, in namespace LiteDB, only the LiteDB 4 members that the
// project calls, and hands each call on to LiteDB 5 (referenced under the alias LiteDB5). What it
// adds to a plain hand-on, each because running the project on LiteDB 5 showed it is needed:
// - a database is opened on first use, not in the constructor (a read-only .inc file may not exist);
// - every connection is LiteDB 5's shared one, as LiteDB 4's default mode was shared;
// - a query on a field that holds a list matches when any element matches, as in LiteDB 4;
// - queries are written as parameterised LiteDB 5 expressions, whose And keeps every parameter;
// - a predicate is run in memory, as LiteDB 5 cannot translate one that calls a method;
// - every write is followed by a checkpoint, so no "-log.db" file is left beside the database.
// LiteDB 5 has no log: the Log.Logging event is never raised.
extern alias LiteDB5;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using V5 = LiteDB5::LiteDB;

namespace LiteDB
{
    public enum FileMode
    {
        Shared,
        ReadOnly
    }

    public class ConnectionString
    {
        internal readonly V5.ConnectionString Settings;

        public ConnectionString(string connectionString)
        {
            Settings = new V5.ConnectionString(connectionString);
            FileMode mode;
            Mode = Enum.TryParse(Settings["mode"], true, out mode) ? mode : FileMode.Shared;
            Settings.Connection = V5.ConnectionType.Shared;
            Settings.ReadOnly = Mode == FileMode.ReadOnly;
        }

        public string Filename
        {
            get { return Settings.Filename; }
        }

        public FileMode Mode { get; }
    }

    public class LiteDatabase : IDisposable
    {
        private readonly V5.ConnectionString _settings;
        private V5.LiteDatabase _database;

        public LiteDatabase(string connectionString)
        {
            _settings = new ConnectionString(connectionString).Settings;
        }

        internal V5.LiteDatabase Database
        {
            get { return _database ?? (_database = new V5.LiteDatabase(_settings)); }
        }

        public LiteLog Log { get; } = new LiteLog();

        public LiteStorage FileStorage
        {
            get { return new LiteStorage(this); }
        }

        public LiteCollection<T> GetCollection<T>(string name)
        {
            return new LiteCollection<T>(this, name);
        }

        internal TResult Write<TResult>(Func<TResult> write)
        {
            var result = write();
            Database.Checkpoint();
            return result;
        }

        public void Dispose()
        {
            _database?.Dispose();
        }
    }

    public class LiteLog
    {
#pragma warning disable 67
        public event Action<string> Logging;
#pragma warning restore 67
    }

    public class LiteCollection<T>
    {
        private readonly LiteDatabase _database;
        private readonly string _name;

        internal LiteCollection(LiteDatabase database, string name)
        {
            _database = database;
            _name = name;
        }

        private V5.ILiteCollection<T> Collection
        {
            get { return _database.Database.GetCollection<T>(_name); }
        }

        public bool EnsureIndex<K>(Expression<Func<T, K>> property, bool unique = false)
        {
            return _database.Write(() => Collection.EnsureIndex(property, unique));
        }

        /// <summary>
        /// The index is named after the property, and built on the given expression.
        /// </summary>
        public bool EnsureIndex<K>(Expression<Func<T, K>> property, string expression, bool unique = false)
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            return _database.Write(() => Collection.EnsureIndex(name, expression, unique));
        }

        public bool Exists(Query query)
        {
            return Collection.Exists(query.ToExpression(typeof(T)));
        }

        public IEnumerable<T> Find(Query query, int skip = 0, int limit = int.MaxValue)
        {
            return Collection.Find(query.ToExpression(typeof(T)), skip, limit).ToList();
        }

        public T FindOne(Query query)
        {
            return Find(query).FirstOrDefault();
        }

        public T FindOne(Expression<Func<T, bool>> predicate)
        {
            return FindAll().FirstOrDefault(predicate.Compile());
        }

        public IEnumerable<T> FindAll()
        {
            return Collection.FindAll().ToList();
        }

        public T FindById(BsonValue id)
        {
            return Collection.FindById(id.Value);
        }

        public BsonValue Max<K>(Expression<Func<T, K>> property)
        {
            return new BsonValue(_database.Database.Mapper.Serialize(typeof(K), Collection.Max(property)));
        }

        public BsonValue Insert(T document)
        {
            return _database.Write(() => new BsonValue(Collection.Insert(document)));
        }

        public bool Update(T document)
        {
            return _database.Write(() => Collection.Update(document));
        }

        public int Upsert(IEnumerable<T> documents)
        {
            return _database.Write(() => Collection.Upsert(documents));
        }
    }

    public class BsonValue
    {
        public static readonly BsonValue Null = new BsonValue(V5.BsonValue.Null);

        internal readonly V5.BsonValue Value;

        internal BsonValue(V5.BsonValue value)
        {
            Value = value;
        }

        public BsonValue(Guid value) : this(new V5.BsonValue(value))
        {
        }

        public int AsInt32
        {
            get { return Value.AsInt32; }
        }

        public static implicit operator BsonValue(Guid value)
        {
            return new BsonValue(value);
        }

        public static implicit operator BsonValue(string value)
        {
            return new BsonValue(new V5.BsonValue(value));
        }

        public static implicit operator BsonValue(int value)
        {
            return new BsonValue(new V5.BsonValue(value));
        }
    }

    /// <summary>
    /// A query on named fields, turned into a parameterised LiteDB 5 expression when it runs.
    /// </summary>
    public class Query
    {
        private readonly string _field;
        private readonly string _operator;
        private readonly BsonValue[] _values;
        private readonly Query[] _queries;

        private Query(string field, string op, BsonValue[] values, Query[] queries)
        {
            _field = field;
            _operator = op;
            _values = values;
            _queries = queries;
        }

        /// <summary>
        /// A null value matches a field that is null or absent.
        /// </summary>
        public static Query EQ(string field, BsonValue value)
        {
            return new Query(field, "=", new[] { value ?? BsonValue.Null }, null);
        }

        /// <summary>
        /// No values match nothing.
        /// </summary>
        public static Query In(string field, IEnumerable<BsonValue> values)
        {
            return new Query(field, "IN", values.ToArray(), null);
        }

        public static Query In(string field, params BsonValue[] values)
        {
            return In(field, (IEnumerable<BsonValue>)values);
        }

        public static Query And(params Query[] queries)
        {
            return new Query(null, "AND", null, queries);
        }

        internal V5.BsonExpression ToExpression(Type documentType)
        {
            var parameters = new V5.BsonDocument();
            return V5.BsonExpression.Create(ToText(documentType, parameters), parameters);
        }

        private string ToText(Type documentType, V5.BsonDocument parameters)
        {
            if (_queries != null)
            {
                return "(" + string.Join(" AND ", _queries.Select(q => q.ToText(documentType, parameters))) + ")";
            }
            var parameter = "p" + parameters.Count;
            parameters[parameter] = _operator == "IN" ? new V5.BsonArray(_values.Select(v => v.Value)) : _values[0].Value;
            // A field that holds a list matches when any of its elements does.
            var type = documentType.GetProperty(_field)?.PropertyType;
            var isList = type != null && type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);
            return isList
                ? string.Format("$.{0}[*] ANY {1} @{2}", _field, _operator, parameter)
                : string.Format("$.{0} {1} @{2}", _field, _operator, parameter);
        }
    }

    public class LiteStorage
    {
        private readonly LiteDatabase _database;

        internal LiteStorage(LiteDatabase database)
        {
            _database = database;
        }

        public bool Exists(string id)
        {
            return _database.Database.FileStorage.Exists(id);
        }

        public void Download(string id, Stream stream)
        {
            _database.Database.FileStorage.Download(id, stream);
        }

        public LiteFileInfo FindById(string id)
        {
            var file = _database.Database.FileStorage.FindById(id);
            return file == null ? null : new LiteFileInfo(file);
        }

        public LiteFileInfo Upload(string id, string filename, Stream stream)
        {
            return _database.Write(() => new LiteFileInfo(_database.Database.FileStorage.Upload(id, filename, stream)));
        }
    }

    public class LiteFileInfo
    {
        private readonly V5.LiteFileInfo<string> _file;

        internal LiteFileInfo(V5.LiteFileInfo<string> file)
        {
            _file = file;
        }

        public string Id
        {
            get { return _file.Id; }
        }

        public string Filename
        {
            get { return _file.Filename; }
        }

        public DateTime UploadDate
        {
            get { return _file.UploadDate; }
        }

        public Stream OpenRead()
        {
            return _file.OpenRead();
        }
    }
}
