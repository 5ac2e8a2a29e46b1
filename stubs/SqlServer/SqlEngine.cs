// Stand-in for SQL Server: runs the T-SQL of one session on the SQLite file of its database.
// Identity, rowversion and newsequentialid() columns are filled here, the catalogue views that
// EF reads (sys.databases, INFORMATION_SCHEMA) are built on demand, and EF's T-SQL forms (TOP,
// CAST, scope_identity(), @@ROWCOUNT) become SQLite's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class StatementResult
    {
        public ResultSet Set;
        public int RowCount;
        public bool HasCount;
    }

    public partial class SqlEngine : IDisposable
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private readonly ServerSettings _settings;
        private SqliteConnection _db;
        private string _database;
        private long _lastIdentity;
        private int _lastRowCount;
        private int _transactionDepth;
        private Dictionary<string, object> _parameters;

        public SqlEngine(ServerSettings settings, string database)
        {
            _settings = settings;
            _database = database;
            _db = Connect(settings, database);
        }

        public static string PathOf(ServerSettings settings, string database) => Path.Combine(settings.DataFolder, database + ".db");

        public static bool DatabaseExists(ServerSettings settings, string database) =>
            string.Equals(database, "master", StringComparison.OrdinalIgnoreCase) || File.Exists(PathOf(settings, database));

        private static SqliteConnection Connect(ServerSettings settings, string database)
        {
            var db = new SqliteConnection("Data Source=" + PathOf(settings, database) + ";Default Timeout=30;Pooling=False");
            db.Open();
            // With synchronous=OFF, SQLite does not flush committed writes to disk the way SQL
            // Server does, so a power loss or system crash can lose them.
            Run(db, "PRAGMA journal_mode=WAL; PRAGMA synchronous=OFF;" +
                "CREATE TABLE IF NOT EXISTS __sqlserver_columns (table_name TEXT COLLATE NOCASE, column_name TEXT COLLATE NOCASE, ordinal INTEGER, type TEXT, nullable INTEGER, is_identity INTEGER, guid_default INTEGER, primary_key INTEGER);" +
                "CREATE TABLE IF NOT EXISTS __sqlserver_identity (table_name TEXT COLLATE NOCASE PRIMARY KEY, last INTEGER);" +
                "CREATE TABLE IF NOT EXISTS __sqlserver_dbts (value INTEGER);" +
                "CREATE TABLE IF NOT EXISTS __sqlserver_objects (name TEXT COLLATE NOCASE PRIMARY KEY, type TEXT, definition TEXT);");
            // serverproperty answers only three properties, with fixed values, and gives null for
            // the rest, whereas SQL Server reports its running build and edition.
            db.CreateFunction("serverproperty", (string p) => ServerProperty(p));
            // db_id gives a number derived from the name's hash, or null, instead of SQL Server's
            // catalogue id, where master is 1.
            db.CreateFunction("db_id", (string n) => DatabaseExists(settings, n) ? (object)(long)Math.Abs(n.ToLowerInvariant().GetHashCode() % 30000 + 5) : null);
            db.CreateFunction("object_id", (string n) => ObjectId(db, n));
            return db;
        }

        private static object ServerProperty(string property)
        {
            switch ((property ?? string.Empty).ToLowerInvariant())
            {
                case "engineedition": return 3L;
                case "productversion": return "15.0.2000.5";
                case "edition": return "Developer Edition (64-bit)";
                default: return null;
            }
        }

        private static object ObjectId(SqliteConnection db, string name)
        {
            // The schema is dropped, so any schema prefix finds the same object, unlike SQL
            // Server's OBJECT_ID, which resolves the schema.
            var bare = BareName(name);
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "SELECT rowid FROM sqlite_master WHERE name = $n UNION ALL SELECT rowid + 1000000 FROM __sqlserver_objects WHERE name = $n";
                cmd.Parameters.AddWithValue("$n", bare);
                var v = cmd.ExecuteScalar();
                return v == null || v is DBNull ? null : v;
            }
        }

        /// <summary>"[dbo].[X]" or "dbo.X" gives "X".</summary>
        public static string BareName(string name)
        {
            var parts = SqlLexer.Tokenize(name ?? string.Empty).Where(t => t.IsName).Select(t => t.Name).ToList();
            return parts.Count == 0 ? name : parts[parts.Count - 1];
        }

        private static void Run(SqliteConnection db, string sql)
        {
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        private object Scalar(string sql, params (string name, object value)[] parameters)
        {
            using (var cmd = _db.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (var p in parameters) cmd.Parameters.AddWithValue(p.name, p.value ?? DBNull.Value);
                var v = cmd.ExecuteScalar();
                return v is DBNull ? null : v;
            }
        }

        public void Dispose()
        {
            _db?.Dispose();
        }

        public void Begin()
        {
            if (_transactionDepth++ == 0) Run(_db, "BEGIN");
        }

        public void Commit()
        {
            if (_transactionDepth > 0 && --_transactionDepth == 0) Run(_db, "COMMIT");
        }

        public void Rollback()
        {
            if (_transactionDepth > 0)
            {
                _transactionDepth = 0;
                Run(_db, "ROLLBACK");
            }
        }

        public static DateTime ParseDate(object v)
        {
            if (v is DateTime d) return d;
            return DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>Values as they are kept in SQLite: Guids and dates as text, bits as 0/1.</summary>
        public static object ToStorage(object v)
        {
            switch (v)
            {
                case null: return DBNull.Value;
                case bool b: return b ? 1L : 0L;
                case Guid g: return g.ToString("D").ToUpperInvariant();
                case DateTime d: return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                case byte b: return (long)b;
                case short s: return (long)s;
                case int i: return (long)i;
                case float f: return (double)f;
                // Decimals are kept as double, so they lose the exact precision that SQL Server's
                // decimal keeps.
                case decimal m: return (double)m;
                default: return v;
            }
        }

        public List<StatementResult> Execute(string sql, Dictionary<string, object> parameters)
        {
            _parameters = parameters;
            var results = new List<StatementResult>();
            foreach (var statement in SqlLexer.Split(SqlLexer.Tokenize(sql)))
            {
                ExecuteStatement(statement, results);
            }
            return results;
        }
    }
}
