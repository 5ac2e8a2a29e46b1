// Stand-in for SQL Server: the statements this project and EF6 send, one handler each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class ColumnMeta
    {
        public string Name;
        public string Decl;
        public SqlType Type;
        public bool Nullable;
        public bool Identity;
        public bool GuidDefault;
    }

    public partial class SqlEngine
    {
        private void ExecuteStatement(List<Token> s, List<StatementResult> results)
        {
            var first = s[0].Text.ToUpperInvariant();
            var second = s.Count > 1 ? s[1].Text.ToUpperInvariant() : string.Empty;
            switch (first)
            {
                case "SELECT":
                    results.Add(Query(s));
                    return;
                case "INSERT":
                    results.Add(Insert(s));
                    return;
                case "UPDATE":
                    results.Add(Update(s));
                    return;
                case "DELETE":
                    results.Add(Delete(s));
                    return;
                case "IF":
                    If(s, results);
                    return;
                case "EXEC":
                case "EXECUTE":
                    Exec(s, results);
                    return;
                // Every SET and PRINT is dropped here. In SQL Server, SET applies options such as
                // IDENTITY_INSERT or NOCOUNT and assigns variables (SET @x = ...), and PRINT
                // returns a message.
                case "SET":
                case "PRINT":
                    return;
                case "BEGIN":
                    Begin();
                    return;
                case "COMMIT":
                    Commit();
                    return;
                case "ROLLBACK":
                    Rollback();
                    return;
                case "CREATE":
                    Create(s, second);
                    return;
                case "ALTER":
                    Alter(s, second);
                    return;
                case "DROP":
                    Drop(s, second);
                    return;
            }
            // Statements with no case above, such as WITH (common table expressions), DECLARE, USE
            // or MERGE, end here with error 102, though SQL Server runs them.
            throw new SqlServerException(102, 15, "Incorrect syntax near '" + s[0].Text + "'.");
        }

        private SqliteCommand Command(List<Token> tokens)
        {
            return CommandText(Render(Rewrite(tokens)), tokens);
        }

        private SqliteCommand CommandText(string text, List<Token> tokens)
        {
            RefreshCatalogue(text);
            _settings.Log("=> " + text);
            var cmd = _db.CreateCommand();
            cmd.CommandText = text;
            foreach (var name in tokens.Where(t => t.Kind == TokenKind.Param && !t.Text.StartsWith("@@")).Select(t => t.Text).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (_parameters.TryGetValue(name, out var value))
                {
                    cmd.Parameters.AddWithValue(name, ToStorage(value));
                }
            }
            return cmd;
        }

        /// <summary>Fills the catalogue views a statement reads: databases, tables, columns.</summary>
        private void RefreshCatalogue(string text)
        {
            if (text.Contains("temp.__databases"))
            {
                Run(_db, "CREATE TEMP TABLE IF NOT EXISTS __databases (name TEXT COLLATE NOCASE, database_id INTEGER); DELETE FROM temp.__databases;");
                var names = new List<string> { "master" };
                names.AddRange(Directory.GetFiles(_settings.DataFolder, "*.db").Select(Path.GetFileNameWithoutExtension).Where(n => !n.Equals("master", StringComparison.OrdinalIgnoreCase)));
                for (var i = 0; i < names.Count; i++)
                {
                    using (var cmd = _db.CreateCommand())
                    {
                        cmd.CommandText = "INSERT INTO temp.__databases VALUES ($n, $i)";
                        cmd.Parameters.AddWithValue("$n", names[i]);
                        cmd.Parameters.AddWithValue("$i", i + 1);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            if (text.Contains("temp.__tables"))
            {
                using (var cmd = _db.CreateCommand())
                {
                    cmd.CommandText = "CREATE TEMP TABLE IF NOT EXISTS __tables (TABLE_CATALOG TEXT, TABLE_SCHEMA TEXT COLLATE NOCASE, TABLE_NAME TEXT COLLATE NOCASE, TABLE_TYPE TEXT); DELETE FROM temp.__tables;" +
                        "INSERT INTO temp.__tables SELECT $d, 'dbo', name, 'BASE TABLE' FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name NOT LIKE '\\_\\_sqlserver%' ESCAPE '\\';";
                    cmd.Parameters.AddWithValue("$d", _database);
                    cmd.ExecuteNonQuery();
                }
            }
            if (text.Contains("temp.__columns"))
            {
                Run(_db, "CREATE TEMP TABLE IF NOT EXISTS __columns (TABLE_SCHEMA TEXT COLLATE NOCASE, TABLE_NAME TEXT COLLATE NOCASE, COLUMN_NAME TEXT COLLATE NOCASE, ORDINAL_POSITION INTEGER, DATA_TYPE TEXT, IS_NULLABLE TEXT); DELETE FROM temp.__columns;" +
                    "INSERT INTO temp.__columns SELECT 'dbo', table_name, column_name, ordinal, type, CASE WHEN nullable = 1 THEN 'YES' ELSE 'NO' END FROM main.__sqlserver_columns;");
            }
            if (text.Contains("temp.__key_columns"))
            {
                // Key constraint names are always built from the table name. The name given with
                // CONSTRAINT in CREATE TABLE is not kept, though SQL Server reports it.
                Run(_db, "CREATE TEMP TABLE IF NOT EXISTS __key_columns (TABLE_SCHEMA TEXT COLLATE NOCASE, TABLE_NAME TEXT COLLATE NOCASE, COLUMN_NAME TEXT COLLATE NOCASE, ORDINAL_POSITION INTEGER, CONSTRAINT_NAME TEXT COLLATE NOCASE); DELETE FROM temp.__key_columns;" +
                    "INSERT INTO temp.__key_columns SELECT 'dbo', table_name, column_name, ordinal, 'PK_dbo.' || table_name FROM main.__sqlserver_columns WHERE primary_key = 1;");
            }
        }

        private StatementResult Query(List<Token> s)
        {
            var aliases = AliasTypes(s);
            using (var cmd = Command(s))
            using (var reader = cmd.ExecuteReader())
            {
                var set = new ResultSet();
                var declared = new string[reader.FieldCount];
                var first = true;
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (var i = 0; i < row.Length; i++)
                    {
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        if (first) declared[i] = reader.GetDataTypeName(i);
                    }
                    first = false;
                    set.Rows.Add(row);
                }
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    var name = reader.GetName(i);
                    set.Columns.Add(new ResultColumn { Name = name, Type = ColumnType(declared[i] ?? SafeTypeName(reader, i), name, aliases, set.Rows, i) });
                }
                _lastRowCount = set.Rows.Count;
                return new StatementResult { Set = set, RowCount = set.Rows.Count, HasCount = true };
            }
        }

        private static string SafeTypeName(SqliteDataReader reader, int i)
        {
            try { return reader.GetDataTypeName(i); } catch { return null; }
        }

        private static SqlType ColumnType(string declared, string name, Dictionary<string, SqlType> aliases, List<object[]> rows, int i)
        {
            var d = (declared ?? string.Empty).ToLowerInvariant();
            switch (d)
            {
                case "int": case "bigint": case "bit": case "float": case "uniqueidentifier": case "datetime": case "nvarchar": case "varbinary": case "rowversion":
                    return MapType(d).type;
            }
            if (aliases.TryGetValue(name, out var aliased)) return aliased;
            var value = rows.Select(r => r[i]).FirstOrDefault(v => v != null);
            switch (value)
            {
                case long l: return l > int.MaxValue || l < int.MinValue ? SqlType.BigInt : SqlType.Int;
                case double _: return SqlType.Float;
                case byte[] _: return SqlType.VarBinary;
            }
            if (d == "integer") return SqlType.Int;
            if (d == "real") return SqlType.Float;
            if (d == "blob") return SqlType.VarBinary;
            return SqlType.NVarChar;
        }

        // ---- catalogue of the tables this stand-in created ----

        private List<ColumnMeta> Columns(string table)
        {
            var list = new List<ColumnMeta>();
            using (var cmd = _db.CreateCommand())
            {
                cmd.CommandText = "SELECT column_name, type, nullable, is_identity, guid_default FROM __sqlserver_columns WHERE table_name = $t ORDER BY ordinal";
                cmd.Parameters.AddWithValue("$t", table);
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        list.Add(new ColumnMeta { Name = r.GetString(0), Decl = r.GetString(1), Type = MapType(r.GetString(1)).type, Nullable = r.GetInt64(2) == 1, Identity = r.GetInt64(3) == 1, GuidDefault = r.GetInt64(4) == 1 });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Identity values always start at 1 and step by 1 for each table. The seed and increment
        /// in IDENTITY(seed, increment) are not read, though SQL Server uses them.
        /// </summary>
        private long NextIdentity(string table)
        {
            using (var cmd = _db.CreateCommand())
            {
                cmd.CommandText = "INSERT OR IGNORE INTO __sqlserver_identity VALUES ($t, 0); UPDATE __sqlserver_identity SET last = last + 1 WHERE table_name = $t; SELECT last FROM __sqlserver_identity WHERE table_name = $t";
                cmd.Parameters.AddWithValue("$t", table);
                return (long)cmd.ExecuteScalar();
            }
        }

        private void SeenIdentity(string table, long value)
        {
            using (var cmd = _db.CreateCommand())
            {
                cmd.CommandText = "INSERT OR IGNORE INTO __sqlserver_identity VALUES ($t, 0); UPDATE __sqlserver_identity SET last = max(last, $v) WHERE table_name = $t";
                cmd.Parameters.AddWithValue("$t", table);
                cmd.Parameters.AddWithValue("$v", value);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The database's next rowversion, 8 bytes big-endian as SQL Server's.</summary>
        private byte[] NextRowVersion()
        {
            var v = Scalar("SELECT value FROM __sqlserver_dbts");
            long next;
            if (v == null)
            {
                next = 2001;
                Run(_db, "INSERT INTO __sqlserver_dbts VALUES (2001)");
            }
            else
            {
                next = (long)v + 1;
                Scalar("UPDATE __sqlserver_dbts SET value = $v", ("$v", next));
            }
            var bytes = BitConverter.GetBytes(next);
            Array.Reverse(bytes);
            return bytes;
        }

        // ---- DML ----

        private int SkipTableName(List<Token> s, int i, out string table)
        {
            var parts = new List<string>();
            while (i < s.Count && s[i].IsName)
            {
                parts.Add(s[i].Name);
                i++;
                if (i < s.Count && s[i].Kind == TokenKind.Dot) i++; else break;
            }
            table = parts.Count == 0 ? null : parts[parts.Count - 1];
            return i;
        }

        private static List<List<Token>> SplitList(List<Token> s, int open, int close)
        {
            return Arguments(s, open, close).Select(a => s.GetRange(a.start, a.end - a.start)).ToList();
        }

        private StatementResult Insert(List<Token> s)
        {
            var i = 1;
            if (s[i].Is("INTO")) i++;
            i = SkipTableName(s, i, out var table);
            var meta = Columns(table);
            var names = new List<string>();
            if (i < s.Count && s[i].Kind == TokenKind.LParen)
            {
                var close = Match(s, i);
                names = SplitList(s, i, close).Select(c => c[0].Name).ToList();
                i = close + 1;
            }
            if (!s[i].Is("VALUES"))
            {
                // INSERT ... SELECT: copied as it is.
                var text = "INSERT INTO [" + table + "]" + (names.Count > 0 ? " (" + string.Join(", ", names.Select(n => "[" + n + "]")) + ")" : string.Empty) + " " + Render(Rewrite(s.GetRange(i, s.Count - i)));
                using (var cmd = CommandText(text, s))
                {
                    _lastRowCount = cmd.ExecuteNonQuery();
                    return new StatementResult { RowCount = _lastRowCount, HasCount = true };
                }
            }
            i++;
            var total = 0;
            while (i < s.Count && s[i].Kind == TokenKind.LParen)
            {
                var close = Match(s, i);
                var values = SplitList(s, i, close).Select(v => Render(Rewrite(v))).ToList();
                var columns = new List<string>(names.Count == 0 ? meta.Where(m => !m.Identity && m.Type != SqlType.RowVersion).Select(m => m.Name) : names);
                var generated = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var m in meta)
                {
                    // A listed column is taken as given even if it is an identity or rowversion
                    // column. SQL Server refuses explicit identity values unless IDENTITY_INSERT
                    // is ON, and it always refuses explicit rowversion values.
                    if (columns.Contains(m.Name, StringComparer.OrdinalIgnoreCase)) continue;
                    if (m.Identity) generated[m.Name] = NextIdentity(table);
                    else if (m.Type == SqlType.RowVersion) generated[m.Name] = NextRowVersion();
                    else if (m.GuidDefault) generated[m.Name] = Guid.NewGuid().ToString("D").ToUpperInvariant();
                }
                var text = "INSERT INTO [" + table + "] (" + string.Join(", ", columns.Concat(generated.Keys).Select(n => "[" + n + "]")) + ") VALUES (" +
                           string.Join(", ", values.Concat(generated.Keys.Select(k => "$g_" + k))) + ")";
                using (var cmd = CommandText(text, s))
                {
                    foreach (var g in generated) cmd.Parameters.AddWithValue("$g_" + g.Key, g.Value);
                    total += cmd.ExecuteNonQuery();
                }
                var identity = meta.FirstOrDefault(m => m.Identity);
                if (identity != null)
                {
                    if (generated.TryGetValue(identity.Name, out var id)) _lastIdentity = (long)id;
                    else SeenIdentity(table, Convert.ToInt64(Scalar("SELECT [" + identity.Name + "] FROM [" + table + "] WHERE rowid = last_insert_rowid()")));
                }
                i = close + 1;
                if (i < s.Count && s[i].Kind == TokenKind.Comma) i++;
            }
            _lastRowCount = total;
            return new StatementResult { RowCount = total, HasCount = true };
        }

        private StatementResult Update(List<Token> s)
        {
            var i = SkipTableName(s, 1, out var table);
            var meta = Columns(table);
            var rest = s.GetRange(i, s.Count - i);
            var version = meta.FirstOrDefault(m => m.Type == SqlType.RowVersion);
            var text = "UPDATE [" + table + "] " + Render(Rewrite(rest));
            if (version != null)
            {
                var where = LastTopLevel(rest, 0, rest.Count, "WHERE");
                var set = Render(Rewrite(where < 0 ? rest : rest.GetRange(0, where)));
                var tail = where < 0 ? string.Empty : " " + Render(Rewrite(rest.GetRange(where, rest.Count - where)));
                text = "UPDATE [" + table + "] " + set + ", [" + version.Name + "] = $rowversion" + tail;
            }
            using (var cmd = CommandText(text, s))
            {
                if (version != null) cmd.Parameters.AddWithValue("$rowversion", NextRowVersion());
                _lastRowCount = cmd.ExecuteNonQuery();
                return new StatementResult { RowCount = _lastRowCount, HasCount = true };
            }
        }

        private StatementResult Delete(List<Token> s)
        {
            var i = 1;
            if (s[i].Is("FROM")) i++;
            i = SkipTableName(s, i, out var table);
            var text = "DELETE FROM [" + table + "] " + Render(Rewrite(s.GetRange(i, s.Count - i)));
            using (var cmd = CommandText(text, s))
            {
                _lastRowCount = cmd.ExecuteNonQuery();
                return new StatementResult { RowCount = _lastRowCount, HasCount = true };
            }
        }

        // ---- control ----

        private void If(List<Token> s, List<StatementResult> results)
        {
            // The body is the first statement keyword at depth 0 after the condition.
            var depth = 0;
            var body = -1;
            for (var i = 1; i < s.Count; i++)
            {
                if (s[i].Kind == TokenKind.LParen) depth++;
                if (s[i].Kind == TokenKind.RParen) depth--;
                if (depth == 0 && s[i].Kind == TokenKind.Word && i > 1 && IsStatementWord(s[i]) && !s[i - 1].Is("EXISTS"))
                {
                    body = i;
                    break;
                }
            }
            if (body < 0) throw new SqlServerException(102, 15, "Incorrect syntax near 'IF'.");
            var condition = s.GetRange(1, body - 1);
            using (var cmd = Command(new List<Token> { new Token(TokenKind.Word, "SELECT"), new Token(TokenKind.Word, "CASE"), new Token(TokenKind.Word, "WHEN") }
                .Concat(condition).Concat(new[] { new Token(TokenKind.Word, "THEN"), new Token(TokenKind.Number, "1"), new Token(TokenKind.Word, "ELSE"), new Token(TokenKind.Number, "0"), new Token(TokenKind.Word, "END") }).ToList()))
            {
                var otherwise = LastTopLevel(s, body, s.Count, "ELSE");
                var chosen = Convert.ToInt64(cmd.ExecuteScalar()) == 1
                    ? s.GetRange(body, (otherwise < 0 ? s.Count : otherwise) - body)
                    : otherwise < 0 ? new List<Token>() : s.GetRange(otherwise + 1, s.Count - otherwise - 1);
                foreach (var statement in SqlLexer.Split(chosen))
                {
                    ExecuteStatement(statement, results);
                }
            }
        }

        private static bool IsStatementWord(Token t) =>
            t.Is("SELECT") || t.Is("INSERT") || t.Is("UPDATE") || t.Is("DELETE") || t.Is("CREATE") || t.Is("ALTER") || t.Is("DROP") ||
            t.Is("EXEC") || t.Is("EXECUTE") || t.Is("SET") || t.Is("BEGIN") || t.Is("PRINT");

        private void Exec(List<Token> s, List<StatementResult> results)
        {
            // EXEC ('sql') and EXECUTE sp_executesql N'sql' run the text; other procedures are
            // not kept here.
            var text = s.FirstOrDefault(t => t.Kind == TokenKind.String);
            // CREATE PROCEDURE only stores a procedure by name, so an EXEC of it with no string
            // literal raises 2812 here. SQL Server would run the procedure's body.
            if (text == null) throw new SqlServerException(2812, 16, "Could not find stored procedure '" + (s.Count > 1 ? s[1].Text : string.Empty) + "'.");
            foreach (var statement in SqlLexer.Split(SqlLexer.Tokenize(text.Text)))
            {
                ExecuteStatement(statement, results);
            }
        }

        // ---- DDL ----

        private void Create(List<Token> s, string what)
        {
            if (what == "DATABASE")
            {
                var name = s[2].Name;
                if (DatabaseExists(_settings, name)) throw new SqlServerException(1801, 16, "Database '" + name + "' already exists. Choose a different database name.");
                Connect(_settings, name).Dispose();
                return;
            }
            if (what == "TABLE")
            {
                CreateTable(s);
                return;
            }
            var at = 1;
            if (s[at].Is("UNIQUE")) at++;
            if (s[at].Is("CLUSTERED") || s[at].Is("NONCLUSTERED")) at++;
            if (s[at].Is("INDEX"))
            {
                var unique = s[1].Is("UNIQUE");
                var index = s[at + 1].Name;
                var on = SkipTableName(s, at + 3, out var table);
                var close = Match(s, on);
                var cols = SplitList(s, on, close).Select(c => "[" + c[0].Name + "]" + (c.Count > 1 && c[1].Is("DESC") ? " DESC" : string.Empty));
                // Only the key columns in the first parentheses are used. An INCLUDE list or WHERE
                // filter is dropped, so a filtered unique index here checks every row.
                Run(_db, "CREATE " + (unique ? "UNIQUE " : string.Empty) + "INDEX [" + table + "_" + index + "] ON [" + table + "] (" + string.Join(", ", cols) + ")");
                return;
            }
            // Procedures, types, triggers, views and functions are kept by name only.
            SkipTableName(s, 2, out var objectName);
            if (Scalar("SELECT count(*) FROM __sqlserver_objects WHERE name = $n", ("$n", objectName)) is long n && n > 0)
                throw new SqlServerException(2714, 16, "There is already an object named '" + objectName + "' in the database.");
            using (var cmd = _db.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO __sqlserver_objects VALUES ($n, $t, $d)";
                cmd.Parameters.AddWithValue("$n", objectName);
                cmd.Parameters.AddWithValue("$t", what);
                cmd.Parameters.AddWithValue("$d", SqlLexer.Join(s));
                cmd.ExecuteNonQuery();
            }
        }

        private void CreateTable(List<Token> s)
        {
            var open = SkipTableName(s, 2, out var table);
            var close = Match(s, open);
            var defs = new List<string>();
            var metas = new List<ColumnMeta>();
            var primaryKey = new List<string>();
            foreach (var item in SplitList(s, open, close))
            {
                var pk = item.FindIndex(t => t.Is("PRIMARY"));
                // Table-level UNIQUE and FOREIGN KEY constraints are skipped, so none of SQL
                // Server's uniqueness or reference checks happen here.
                if (item[0].Is("CONSTRAINT") || item[0].Is("PRIMARY") || item[0].Is("UNIQUE") || item[0].Is("FOREIGN"))
                {
                    if (pk >= 0)
                    {
                        var po = item.FindIndex(pk, t => t.Kind == TokenKind.LParen);
                        primaryKey.AddRange(SplitList(item, po, Match(item, po)).Select(c => c[0].Name));
                    }
                    continue;
                }
                var typeName = item[1].Name;
                var (decl, type) = MapType(typeName);
                var meta = new ColumnMeta
                {
                    Name = item[0].Name,
                    Decl = decl,
                    Type = type,
                    Nullable = !Enumerable.Range(0, item.Count - 1).Any(k => item[k].Is("NOT") && item[k + 1].Is("NULL")) && type != SqlType.RowVersion,
                    Identity = item.Any(t => t.Is("IDENTITY")),
                    GuidDefault = item.Any(t => t.Is("newsequentialid"))
                };
                if (pk >= 0) primaryKey.Add(meta.Name);
                var def = "[" + meta.Name + "] " + decl + (type == SqlType.NVarChar || type == SqlType.Guid ? " COLLATE NOCASE" : string.Empty) + (meta.Nullable ? string.Empty : " NOT NULL");
                var dflt = item.FindIndex(t => t.Is("DEFAULT"));
                if (dflt >= 0 && !meta.GuidDefault)
                {
                    def += " DEFAULT (" + Render(Rewrite(item.GetRange(dflt + 1, item.Count - dflt - 1).TakeWhile(t => !t.Is("NOT") && !t.Is("NULL") && !t.Is("PRIMARY")).ToList())) + ")";
                }
                defs.Add(def);
                metas.Add(meta);
            }
            if (primaryKey.Count > 0) defs.Add("PRIMARY KEY (" + string.Join(", ", primaryKey.Select(c => "[" + c + "]")) + ")");
            Run(_db, "CREATE TABLE [" + table + "] (" + string.Join(", ", defs) + ")");
            for (var k = 0; k < metas.Count; k++)
            {
                AddColumnMeta(table, metas[k], k + 1, primaryKey.Contains(metas[k].Name, StringComparer.OrdinalIgnoreCase));
            }
        }

        private void AddColumnMeta(string table, ColumnMeta meta, long ordinal, bool primaryKey)
        {
            using (var cmd = _db.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO __sqlserver_columns VALUES ($t, $c, $o, $y, $n, $i, $g, $k)";
                cmd.Parameters.AddWithValue("$t", table);
                cmd.Parameters.AddWithValue("$c", meta.Name);
                cmd.Parameters.AddWithValue("$o", ordinal);
                cmd.Parameters.AddWithValue("$y", meta.Decl);
                cmd.Parameters.AddWithValue("$n", meta.Nullable ? 1 : 0);
                cmd.Parameters.AddWithValue("$i", meta.Identity ? 1 : 0);
                cmd.Parameters.AddWithValue("$g", meta.GuidDefault ? 1 : 0);
                cmd.Parameters.AddWithValue("$k", primaryKey ? 1 : 0);
                cmd.ExecuteNonQuery();
            }
        }

        private void Alter(List<Token> s, string what)
        {
            // ALTER PROCEDURE, ALTER VIEW and other non-table ALTERs do nothing here, so the
            // stored text keeps the old definition.
            if (what != "TABLE") return; // ALTER DATABASE settings do not apply here
            // ALTER COLUMN and DROP COLUMN also pass through without effect, where SQL Server
            // changes the table.
            var i = SkipTableName(s, 2, out var table);
            // Constraints (foreign keys, defaults) are not enforced here; ADD of a column is.
            if (i < s.Count && s[i].Is("ADD") && i + 1 < s.Count && !s[i + 1].Is("CONSTRAINT") && !s[i + 1].Is("PRIMARY") && !s[i + 1].Is("FOREIGN"))
            {
                var col = s.GetRange(i + 1, s.Count - i - 1);
                var (decl, type) = MapType(col[1].Name);
                var nullable = !Enumerable.Range(0, col.Count - 1).Any(k => col[k].Is("NOT") && col[k + 1].Is("NULL"));
                var dflt = col.FindIndex(t => t.Is("DEFAULT"));
                // A NOT NULL on an added column goes into the catalogue but not onto the SQLite
                // column, so the column still accepts NULL, unlike in SQL Server.
                Run(_db, "ALTER TABLE [" + table + "] ADD COLUMN [" + col[0].Name + "] " + decl + (dflt >= 0 ? " DEFAULT (" + Render(Rewrite(col.GetRange(dflt + 1, col.Count - dflt - 1))) + ")" : string.Empty));
                var ordinal = Convert.ToInt64(Scalar("SELECT count(*) FROM __sqlserver_columns WHERE table_name = $t", ("$t", table))) + 1;
                AddColumnMeta(table, new ColumnMeta { Name = col[0].Name, Decl = decl, Type = type, Nullable = nullable }, ordinal, false);
            }
        }

        private void Drop(List<Token> s, string what)
        {
            var at = 2;
            if (s.Count > 3 && s[2].Is("IF") && s[3].Is("EXISTS")) at = 4;
            SkipTableName(s, at, out var name);
            switch (what)
            {
                case "TABLE":
                    // DROP TABLE IF EXISTS on an absent table still issues a plain DROP TABLE
                    // here, while SQL Server does nothing.
                    Run(_db, "DROP TABLE [" + name + "]");
                    using (var cmd = _db.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM __sqlserver_columns WHERE table_name = $t; DELETE FROM __sqlserver_identity WHERE table_name = $t";
                        cmd.Parameters.AddWithValue("$t", name);
                        cmd.ExecuteNonQuery();
                    }
                    return;
                // DROP INDEX leaves the index in place here, whereas SQL Server removes it.
                case "INDEX":
                    return;
            }
            using (var cmd = _db.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM __sqlserver_objects WHERE name = $n";
                cmd.Parameters.AddWithValue("$n", name);
                if (cmd.ExecuteNonQuery() == 0 && at == 2)
                    throw new SqlServerException(3701, 11, "Cannot drop the " + what.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission.");
            }
        }
    }
}
