// Stand-in for SQL Server: splits T-SQL text into tokens and statements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    public enum TokenKind
    {
        Word,
        Quoted,
        String,
        Number,
        Hex,
        Param,
        Symbol,
        LParen,
        RParen,
        Comma,
        Dot,
        Semicolon
    }

    public class Token
    {
        public TokenKind Kind;
        public string Text;

        public Token(TokenKind kind, string text)
        {
            Kind = kind;
            Text = text;
        }

        /// <summary>The name without brackets, for words and quoted identifiers.</summary>
        public string Name => Kind == TokenKind.Quoted ? Text.Substring(1, Text.Length - 2).Replace("]]", "]") : Text;
        public bool Is(string word) => (Kind == TokenKind.Word) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsName => Kind == TokenKind.Word || Kind == TokenKind.Quoted;
        public override string ToString() => Text;
    }

    public static class SqlLexer
    {
        public static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            var i = 0;
            while (i < sql.Length)
            {
                var c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    var end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'')
                {
                    i++;
                    c = '\'';
                }
                if (c == '\'')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    tokens.Add(new Token(TokenKind.String, sb.ToString()));
                    continue;
                }
                if (c == '[')
                {
                    var start = i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == ']')
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == ']') { i += 2; continue; }
                            break;
                        }
                        i++;
                    }
                    i++;
                    tokens.Add(new Token(TokenKind.Quoted, sql.Substring(start, i - start)));
                    continue;
                }
                // A double-quoted name always becomes a bracketed identifier, and a doubled ""
                // inside it is not read as an escape. SQL Server reads double quotes as string
                // delimiters when QUOTED_IDENTIFIER is OFF.
                if (c == '"')
                {
                    var end = sql.IndexOf('"', i + 1);
                    tokens.Add(new Token(TokenKind.Quoted, "[" + sql.Substring(i + 1, end - i - 1) + "]"));
                    i = end + 1;
                    continue;
                }
                if (c == '0' && i + 1 < sql.Length && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    var start = i + 2;
                    i = start;
                    while (i < sql.Length && Uri.IsHexDigit(sql[i])) i++;
                    tokens.Add(new Token(TokenKind.Hex, sql.Substring(start, i - start)));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
                {
                    var start = i;
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.' || sql[i] == 'e' || sql[i] == 'E' ||
                           ((sql[i] == '-' || sql[i] == '+') && (sql[i - 1] == 'e' || sql[i - 1] == 'E')))) i++;
                    tokens.Add(new Token(TokenKind.Number, sql.Substring(start, i - start)));
                    continue;
                }
                if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    var start = i++;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    var text = sql.Substring(start, i - start);
                    tokens.Add(new Token(c == '@' ? TokenKind.Param : TokenKind.Word, text));
                    continue;
                }
                switch (c)
                {
                    case '(': tokens.Add(new Token(TokenKind.LParen, "(")); i++; continue;
                    case ')': tokens.Add(new Token(TokenKind.RParen, ")")); i++; continue;
                    case ',': tokens.Add(new Token(TokenKind.Comma, ",")); i++; continue;
                    case '.': tokens.Add(new Token(TokenKind.Dot, ".")); i++; continue;
                    case ';': tokens.Add(new Token(TokenKind.Semicolon, ";")); i++; continue;
                }
                var two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
                if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||")
                {
                    tokens.Add(new Token(TokenKind.Symbol, two));
                    i += 2;
                    continue;
                }
                tokens.Add(new Token(TokenKind.Symbol, c.ToString()));
                i++;
            }
            return tokens;
        }

        private static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "DECLARE", "SET", "IF", "EXEC",
            "EXECUTE", "USE", "BEGIN", "COMMIT", "ROLLBACK", "PRINT", "WITH"
        };

        /// <summary>
        /// Splits at top-level statement keywords, since EF sends statements one per line without
        /// semicolons. An IF takes the statement after its condition; CREATE PROCEDURE takes the
        /// rest of the batch.
        /// </summary>
        public static List<List<Token>> Split(List<Token> tokens)
        {
            var statements = new List<List<Token>>();
            List<Token> current = null;
            var depth = 0;
            var ifNeedsBody = false;
            var wholeBatch = false;
            for (var i = 0; i < tokens.Count; i++)
            {
                var t = tokens[i];
                if (wholeBatch) { current.Add(t); continue; }
                if (t.Kind == TokenKind.LParen) depth++;
                if (t.Kind == TokenKind.RParen) depth--;
                if (t.Kind == TokenKind.Semicolon && depth == 0)
                {
                    if (!ifNeedsBody) current = null;
                    continue;
                }
                var starts = depth == 0 && t.Kind == TokenKind.Word && StatementStarts.Contains(t.Text) && current != null && !ContinuesStatement(current, t, i > 0 ? tokens[i - 1] : null);
                if (current == null || (starts && !ifNeedsBody))
                {
                    current = new List<Token>();
                    statements.Add(current);
                    ifNeedsBody = t.Is("IF");
                }
                else if (starts && ifNeedsBody)
                {
                    ifNeedsBody = t.Is("IF") || t.Is("BEGIN");
                }
                current.Add(t);
                if (depth == 0 && t.Is("ELSE") && current[0].Is("IF")) ifNeedsBody = true;
                if (current.Count == 2 && current[0].Is("CREATE") && (t.Is("PROCEDURE") || t.Is("PROC") || t.Is("TRIGGER") || t.Is("FUNCTION") || t.Is("VIEW")))
                {
                    wholeBatch = true;
                }
            }
            return statements.Where(s => s.Count > 0).ToList();
        }

        private static bool ContinuesStatement(List<Token> current, Token t, Token previous)
        {
            if (previous != null && (previous.Is("UNION") || previous.Is("ALL") || previous.Is("EXCEPT") || previous.Is("INTERSECT") || previous.Is("ON")))
                return true;
            if (t.Is("SELECT") && current[0].Is("INSERT") && !current.Any(x => x.Is("VALUES") || x.Is("SELECT")))
                return true;
            if (t.Is("SET") && current[0].Is("UPDATE") && !current.Any(x => x.Is("SET")))
                return true;
            if ((t.Is("SELECT") || t.Is("INSERT") || t.Is("UPDATE") || t.Is("DELETE")) && previous != null && (previous.Is("AS") || previous.Is("FOR")))
                return true;
            return false;
        }

        public static string Join(IEnumerable<Token> tokens)
        {
            var sb = new StringBuilder();
            Token previous = null;
            foreach (var t in tokens)
            {
                if (previous != null && previous.Kind != TokenKind.Dot && t.Kind != TokenKind.Dot && t.Kind != TokenKind.Comma &&
                    t.Kind != TokenKind.RParen && previous.Kind != TokenKind.LParen)
                {
                    sb.Append(' ');
                }
                sb.Append(Render(t));
                previous = t;
            }
            return sb.ToString();
        }

        public static string Render(Token t)
        {
            switch (t.Kind)
            {
                case TokenKind.String: return "'" + t.Text.Replace("'", "''") + "'";
                case TokenKind.Hex: return "X'" + (t.Text.Length % 2 == 1 ? "0" + t.Text : t.Text) + "'";
                default: return t.Text;
            }
        }
    }
}
