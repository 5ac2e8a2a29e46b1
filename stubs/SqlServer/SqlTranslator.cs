// Stand-in for SQL Server: turns the T-SQL of one statement into SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    public partial class SqlEngine
    {
        public static int Match(List<Token> t, int open)
        {
            var depth = 0;
            for (var i = open; i < t.Count; i++)
            {
                if (t[i].Kind == TokenKind.LParen) depth++;
                if (t[i].Kind == TokenKind.RParen && --depth == 0) return i;
            }
            throw new SqlServerException(102, 15, "Incorrect syntax: unbalanced parentheses.");
        }

        public static (string decl, SqlType type) MapType(string sqlType)
        {
            switch (sqlType.ToLowerInvariant())
            {
                // smallint and tinyint are reported as int here, whereas SQL Server keeps them as
                // separate types with narrower ranges.
                case "int": case "smallint": case "tinyint": return ("int", SqlType.Int);
                case "bigint": return ("bigint", SqlType.BigInt);
                case "bit": return ("bit", SqlType.Bit);
                // decimal, numeric, money and smallmoney become float, so values lose the exact
                // fixed-point precision that SQL Server keeps for them.
                case "float": case "real": case "decimal": case "numeric": case "money": case "smallmoney": return ("float", SqlType.Float);
                case "uniqueidentifier": return ("uniqueidentifier", SqlType.Guid);
                // date, time and datetimeoffset all come back as datetime, unlike SQL Server,
                // where date has no time part, time has no date and datetimeoffset keeps its
                // offset.
                case "datetime": case "datetime2": case "date": case "smalldatetime": case "datetimeoffset": case "time": return ("datetime", SqlType.DateTime);
                case "varbinary": case "binary": case "image": return ("varbinary", SqlType.VarBinary);
                case "rowversion": case "timestamp": return ("rowversion", SqlType.RowVersion);
                // Any other name, even one that is not a type, becomes nvarchar, whereas SQL
                // Server rejects an undefined type name.
                default: return ("nvarchar", SqlType.NVarChar);
            }
        }

        private static string StorageClass(SqlType type)
        {
            switch (type)
            {
                case SqlType.Int: case SqlType.BigInt: case SqlType.Bit: return "INTEGER";
                case SqlType.Float: return "REAL";
                case SqlType.VarBinary: case SqlType.RowVersion: return "BLOB";
                default: return "TEXT";
            }
        }

        /// <summary>The types that CAST gives to result aliases, for result columns SQLite cannot type.</summary>
        private static Dictionary<string, SqlType> AliasTypes(List<Token> t)
        {
            var map = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i + 1 < t.Count; i++)
            {
                if (!t[i].Is("CAST") || t[i + 1].Kind != TokenKind.LParen) continue;
                var close = Match(t, i + 1);
                var asAt = LastTopLevel(t, i + 2, close, "AS");
                if (asAt < 0) continue;
                var type = MapType(t[asAt + 1].Name).type;
                var depth = 0;
                for (var j = close + 1; j < t.Count; j++)
                {
                    if (t[j].Kind == TokenKind.LParen) depth++;
                    if (t[j].Kind == TokenKind.RParen && --depth < 0) break;
                    if (depth != 0) continue;
                    if (t[j].Kind == TokenKind.Comma || t[j].Is("FROM")) break;
                    if (t[j].Is("AS") && j + 1 < t.Count && t[j + 1].IsName)
                    {
                        if (!map.ContainsKey(t[j + 1].Name)) map[t[j + 1].Name] = type;
                        break;
                    }
                }
            }
            return map;
        }

        private static int LastTopLevel(List<Token> t, int from, int to, string word)
        {
            var depth = 0;
            var found = -1;
            for (var i = from; i < to; i++)
            {
                if (t[i].Kind == TokenKind.LParen) depth++;
                if (t[i].Kind == TokenKind.RParen) depth--;
                if (depth == 0 && t[i].Is(word)) found = i;
            }
            return found;
        }

        /// <summary>Rewrites names, literals and functions; TOP is left for Render.</summary>
        private List<Token> Rewrite(List<Token> src)
        {
            var t = new List<Token>();
            for (var i = 0; i < src.Count; i++)
            {
                var k = src[i];
                Token Next(int n) => i + n < src.Count ? src[i + n] : null;
                if (k.IsName && Next(1)?.Kind == TokenKind.Dot && (k.Name.Equals("master", StringComparison.OrdinalIgnoreCase)) && Next(2) != null && Next(2).IsName)
                {
                    i++;
                    continue;
                }
                if (k.IsName && k.Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && Next(1)?.Kind == TokenKind.Dot)
                {
                    i++;
                    if (Next(1) != null && Next(1).Kind == TokenKind.Dot) i++; // master..sysdatabases
                    continue;
                }
                if (k.IsName && k.Name.Equals("sys", StringComparison.OrdinalIgnoreCase) && Next(1)?.Kind == TokenKind.Dot && Next(2) != null)
                {
                    var view = Next(2).Name.ToLowerInvariant();
                    if (view == "databases") { t.Add(new Token(TokenKind.Word, "temp.__databases")); i += 2; continue; }
                }
                if (k.IsName && k.Name.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase))
                {
                    t.Add(new Token(TokenKind.Word, "temp.__databases"));
                    continue;
                }
                if (k.IsName && k.Name.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase) && Next(1)?.Kind == TokenKind.Dot && Next(2) != null)
                {
                    var view = Next(2).Name.ToUpperInvariant();
                    t.Add(new Token(TokenKind.Word, view == "COLUMNS" ? "temp.__columns" : view == "KEY_COLUMN_USAGE" ? "temp.__key_columns" : "temp.__tables"));
                    i += 2;
                    continue;
                }
                // @@ROWCOUNT here, and SCOPE_IDENTITY() below, are replaced by fixed numbers when
                // the statement is rewritten, rather than being evaluated as the statement runs,
                // as SQL Server does.
                if (k.Kind == TokenKind.Param && k.Text.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase))
                {
                    t.Add(new Token(TokenKind.Number, _lastRowCount.ToString()));
                    continue;
                }
                if (k.Is("scope_identity") && Next(1)?.Kind == TokenKind.LParen && Next(2)?.Kind == TokenKind.RParen)
                {
                    t.Add(new Token(TokenKind.Number, _lastIdentity.ToString()));
                    i += 2;
                    continue;
                }
                if (k.Is("CAST") && Next(1)?.Kind == TokenKind.LParen)
                {
                    var close = Match(src, i + 1);
                    var asAt = LastTopLevel(src, i + 2, close, "AS");
                    if (asAt > 0 && src[asAt + 1].Name.Equals("date", StringComparison.OrdinalIgnoreCase))
                    {
                        // A date keeps the datetime text form, at midnight.
                        t.Add(new Token(TokenKind.Word, "strftime('%Y-%m-%d 00:00:00.000', " + Render(Rewrite(src.GetRange(i + 2, asAt - i - 2))) + ")"));
                        i = close;
                        continue;
                    }
                    if (asAt > 0)
                    {
                        var inner = Rewrite(src.GetRange(i + 2, asAt - i - 2));
                        t.Add(new Token(TokenKind.Word, "CAST"));
                        t.Add(new Token(TokenKind.LParen, "("));
                        t.AddRange(inner);
                        t.Add(new Token(TokenKind.Word, "AS"));
                        t.Add(new Token(TokenKind.Word, StorageClass(MapType(src[asAt + 1].Name).type)));
                        t.Add(new Token(TokenKind.RParen, ")"));
                        i = close;
                        continue;
                    }
                }
                // + turns into concatenation only beside a string literal; SQL Server chooses by
                // the operand types, so two string columns joined with + are not rewritten here.
                if (k.Kind == TokenKind.Symbol && k.Text == "+" && ((t.Count > 0 && t[t.Count - 1].Kind == TokenKind.String) || Next(1)?.Kind == TokenKind.String))
                {
                    t.Add(new Token(TokenKind.Symbol, "||"));
                    continue;
                }
                t.Add(k);
            }
            return t;
        }

        private static List<(int start, int end)> Arguments(List<Token> t, int open, int close)
        {
            var args = new List<(int, int)>();
            var depth = 0;
            var start = open + 1;
            for (var i = open + 1; i < close; i++)
            {
                if (t[i].Kind == TokenKind.LParen) depth++;
                if (t[i].Kind == TokenKind.RParen) depth--;
                if (depth == 0 && t[i].Kind == TokenKind.Comma)
                {
                    args.Add((start, i));
                    start = i + 1;
                }
            }
            args.Add((start, close));
            return args;
        }

        /// <summary>Joins tokens into SQLite text, moving each SELECT's TOP to a LIMIT at its end.</summary>
        public static string Render(List<Token> t)
        {
            var output = new List<Token>();
            var limits = new Dictionary<int, string>();
            var depth = 0;
            for (var i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (k.Kind == TokenKind.LParen) depth++;
                if (k.Kind == TokenKind.RParen)
                {
                    if (limits.TryGetValue(depth, out var limit))
                    {
                        output.Add(new Token(TokenKind.Word, "LIMIT " + limit));
                        limits.Remove(depth);
                    }
                    depth--;
                }
                output.Add(k);
                if (k.Is("SELECT"))
                {
                    var j = i + 1;
                    if (j < t.Count && t[j].Is("DISTINCT")) output.Add(t[j++]);
                    if (j < t.Count && t[j].Is("TOP"))
                    {
                        if (t[j + 1].Kind == TokenKind.LParen)
                        {
                            var close = Match(t, j + 1);
                            limits[depth] = Render(t.GetRange(j + 2, close - j - 2));
                            j = close + 1;
                        }
                        else
                        {
                            limits[depth] = t[j + 1].Text;
                            j += 2;
                        }
                        // PERCENT is skipped, so TOP n PERCENT limits the result to n rows, not to
                        // n percent of the rows as in SQL Server.
                        if (j < t.Count && t[j].Is("PERCENT")) j++;
                    }
                    i = j - 1;
                }
            }
            if (limits.TryGetValue(0, out var last)) output.Add(new Token(TokenKind.Word, "LIMIT " + last));
            return SqlLexer.Join(output);
        }
    }
}
