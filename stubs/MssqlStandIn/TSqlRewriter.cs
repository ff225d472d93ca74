// Part of MssqlStandIn (a stand-in for MS SQL Server, see Program.cs): turns the T-SQL this project's MS SQL code
// sends into MariaDB SQL. It covers only those constructs, no general T-SQL:
//   [name] and "name" -> `name`; N'..' -> '..' (a backslash in a literal is doubled); the dbo. prefix goes;
//   SELECT TOP n -> LIMIT n; GETDATE() -> NOW(); ISNULL( -> IFNULL(; @@IDENTITY / SCOPE_IDENTITY() -> LAST_INSERT_ID()
//   (an INSERT followed by "SELECT @@IDENTITY AS id" without a semicolon is split in two); COUNT_BIG( -> COUNT(;
//   convert(datetime, '...', style) -> CAST('...' AS DATETIME); OBJECT_ID('t'[, 'U']) -> a look-up in the current
//   database; INFORMATION_SCHEMA.X -> only the current database's rows (as in MS SQL); dbo.sysobjects /
//   dbo.sysindexes -> the current database's tables / indexes; IF cond stmt [ELSE stmt] is split for TdsSession to
//   decide; in CREATE/ALTER TABLE the MS SQL types (n)varchar(max), varbinary(max), ntext, image, datetime2,
//   smalldatetime, uniqueidentifier, money, sql_variant, rowversion/timestamp and IDENTITY(s,i); ALTER TABLE t ADD a .., b ..
//   -> ADD a .., ADD b ..; MERGE t USING (SELECT ..) s ON <key> WHEN MATCHED THEN UPDATE .. WHEN NOT MATCHED THEN INSERT ..
//   -> INSERT .. SELECT .. ON DUPLICATE KEY UPDATE (the ON condition is the table's key, as where the project uses it).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace MssqlStandIn
{
    /// <summary>
    /// Translates this project's T-SQL into MariaDB SQL in two passes. Split cuts a batch into
    /// statements and makes the lexical changes: backtick quoting, N'' removal, doubled backslashes
    /// and dropped comments. TryParseIf and Rewrite work on its output, and Rewrite applies its
    /// function and name replacements only outside string literals (MapCode).
    /// </summary>
    public static class TSqlRewriter
    {
        private const RegexOptions RO = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        #region Splitting a batch
        /// <summary>
        /// Splits a T-SQL batch into statements at the top-level semicolons and does the lexical changes
        /// (identifier quotes, N'' literals, backslashes in literals, comments).
        /// </summary>
        public static List<string> Split(string tsql)
        {
            List<string> stmts = new List<string>();
            StringBuilder sb = new StringBuilder();
            int depth = 0;
            int i = 0;
            while (i < tsql.Length)
            {
                char c = tsql[i];
                char next = i + 1 < tsql.Length ? tsql[i + 1] : '\0';
                if (c == '\'')
                {
                    sb.Append('\'');
                    i++;
                    while (i < tsql.Length)
                    {
                        if (tsql[i] == '\'')
                        {
                            if (i + 1 < tsql.Length && tsql[i + 1] == '\'') { sb.Append("''"); i += 2; continue; }
                            break;
                        }
                        // MariaDB reads a backslash in a literal as an escape by default, whereas
                        // T-SQL keeps it as a plain character, so it is doubled here;
                        // TopLevelWords and MapCode then skip the character after each backslash.
                        sb.Append(tsql[i] == '\\' ? "\\\\" : tsql[i].ToString());
                        i++;
                    }
                    sb.Append('\'');
                    i++;
                }
                else if ((c == 'N' || c == 'n') && next == '\'' && (i == 0 || !IsIdentChar(tsql[i - 1])))
                {
                    i++; // N'..' -> '..'
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    StringBuilder name = new StringBuilder();
                    i++;
                    while (i < tsql.Length)
                    {
                        if (tsql[i] == close)
                        {
                            if (i + 1 < tsql.Length && tsql[i + 1] == close) { name.Append(close); i += 2; continue; }
                            break;
                        }
                        name.Append(tsql[i]);
                        i++;
                    }
                    i++;
                    sb.Append('`').Append(name.ToString().Replace("`", "``")).Append('`');
                }
                else if (c == '`')
                {
                    int end = tsql.IndexOf('`', i + 1);
                    if (end < 0) end = tsql.Length - 1;
                    sb.Append(tsql, i, end - i + 1);
                    i = end + 1;
                }
                else if (c == '-' && next == '-')
                {
                    while (i < tsql.Length && tsql[i] != '\n') i++;
                    sb.Append(' ');
                }
                else if (c == '/' && next == '*')
                {
                    int end = tsql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? tsql.Length : end + 2;
                    sb.Append(' ');
                }
                else if (c == ';' && depth == 0)
                {
                    // Only a top-level semicolon ends a statement here. MS SQL needs no separator
                    // between the statements of a batch; the identity tail split off by
                    // AddStatement is the one exception.
                    AddStatement(stmts, sb.ToString());
                    sb.Clear();
                    i++;
                }
                else
                {
                    if (c == '(') depth++;
                    else if (c == ')') depth--;
                    sb.Append(c);
                    i++;
                }
            }
            AddStatement(stmts, sb.ToString());
            return stmts;
        }

        // "INSERT ... SELECT @@IDENTITY AS id" (SWUtilDB.execInsertAndGetID): two statements in T-SQL
        private static readonly Regex IdentityTail = new Regex(@"^(.*\S)\s+(SELECT\s+(?:@@IDENTITY|SCOPE_IDENTITY\s*\(\s*\))(?:\W.*)?)$", RO | RegexOptions.Singleline);

        private static void AddStatement(List<string> stmts, string stmt)
        {
            stmt = stmt.Trim();
            if (stmt.Length == 0) return;
            Match m = IdentityTail.Match(stmt);
            // Example: "INSERT INTO t (a) VALUES (1) SELECT @@IDENTITY AS id" gives two
            // statements; a head ending in IF stays whole for TryParseIf.
            if (m.Success && !m.Groups[1].Value.EndsWith("IF", StringComparison.OrdinalIgnoreCase))
            {
                stmts.Add(m.Groups[1].Value);
                stmts.Add(m.Groups[2].Value);
            }
            else stmts.Add(stmt);
        }

        private static bool IsIdentChar(char c) { return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$'; }
        #endregion

        #region IF cond stmt ELSE stmt
        private static readonly HashSet<string> StatementWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "TRUNCATE", "IF", "EXEC", "EXECUTE", "SET", "PRINT", "RETURN", "USE", "WITH" };

        /// <summary>Splits a statement (after Split) of the form IF cond stmt [ELSE stmt].</summary>
        public static bool TryParseIf(string stmt, out string cond, out string thenPart, out string elsePart)
        {
            cond = thenPart = elsePart = null;
            List<KeyValuePair<int, string>> words = TopLevelWords(stmt);
            if (words.Count == 0 || !words[0].Value.Equals("IF", StringComparison.OrdinalIgnoreCase) || words[0].Key != 0) return false;
            int thenStart = -1, elseStart = -1, caseDepth = 0;
            for (int w = 1; w < words.Count; w++)
            {
                string word = words[w].Value;
                if (thenStart < 0)
                {
                    if (StatementWords.Contains(word)) thenStart = words[w].Key;
                    continue;
                }
                if (word.Equals("CASE", StringComparison.OrdinalIgnoreCase)) caseDepth++;
                else if (word.Equals("END", StringComparison.OrdinalIgnoreCase) && caseDepth > 0) caseDepth--;
                else if (word.Equals("ELSE", StringComparison.OrdinalIgnoreCase) && caseDepth == 0) { elseStart = words[w].Key; break; }
            }
            if (thenStart < 0) return false;
            cond = stmt.Substring(2, thenStart - 2).Trim();
            if (elseStart < 0) thenPart = stmt.Substring(thenStart).Trim();
            else
            {
                thenPart = stmt.Substring(thenStart, elseStart - thenStart).Trim();
                elsePart = stmt.Substring(elseStart + 4).Trim();
            }
            return true;
        }

        /// <summary>Words outside literals, quoted names and parentheses, with their positions.</summary>
        private static List<KeyValuePair<int, string>> TopLevelWords(string s)
        {
            List<KeyValuePair<int, string>> words = new List<KeyValuePair<int, string>>();
            int depth = 0;
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '\'' || c == '`')
                {
                    i++;
                    while (i < s.Length)
                    {
                        if (c == '\'' && s[i] == '\\') { i += 2; continue; }
                        if (s[i] == c)
                        {
                            if (i + 1 < s.Length && s[i + 1] == c) { i += 2; continue; }
                            break;
                        }
                        i++;
                    }
                    i++;
                }
                else if (c == '(') { depth++; i++; }
                else if (c == ')') { depth--; i++; }
                else if (IsIdentChar(c))
                {
                    int start = i;
                    while (i < s.Length && IsIdentChar(s[i])) i++;
                    if (depth == 0 && (start == 0 || s[start - 1] != '.')) words.Add(new KeyValuePair<int, string>(start, s.Substring(start, i - start)));
                }
                else i++;
            }
            return words;
        }
        #endregion

        #region Rewriting one statement
        private static readonly Regex DboPrefix = new Regex(@"(?<![\w`])`?dbo`?\s*\.\s*", RO);
        private static readonly Regex InfoSchema = new Regex(@"\bINFORMATION_SCHEMA\s*\.\s*`?(\w+)`?(\s+(?:AS\s+)?`?(\w+)`?)?", RO);
        private static readonly Regex SysObjects = new Regex(@"(?<![\w`.])`?(sysobjects|sysindexes)`?(\s+(?:AS\s+)?`?(\w+)`?)?", RO);
        private static readonly Regex GetDate = new Regex(@"\bGETDATE\s*\(\s*\)", RO);
        private static readonly Regex GetUtcDate = new Regex(@"\bGETUTCDATE\s*\(\s*\)", RO);
        private static readonly Regex IsNull = new Regex(@"\bISNULL\s*\(", RO);
        private static readonly Regex Identity = new Regex(@"@@IDENTITY\b|\bSCOPE_IDENTITY\s*\(\s*\)", RO);
        private static readonly Regex CountBig = new Regex(@"\bCOUNT_BIG\s*\(", RO);
        private static readonly Regex Count = new Regex(@"\bCOUNT\s*\(", RO);
        private static readonly Regex ObjectId = new Regex(@"\bOBJECT_ID\s*\(\s*'([^']*)'\s*(?:,\s*'(\w*)'\s*)?\)", RO);
        private static readonly Regex ConvertDate = new Regex(@"\bCONVERT\s*\(\s*datetime\s*,\s*('(?:[^']|'')*')\s*(?:,\s*\d+\s*)?\)", RO);
        private static readonly Regex Top = new Regex(@"^SELECT\s+(DISTINCT\s+)?TOP\s*(?:\(\s*(\d+)\s*\)|(\d+))\s+", RO);
        // MERGE t AS m USING (SELECT ...) AS s ON <pk match> WHEN MATCHED THEN UPDATE SET ... WHEN NOT MATCHED THEN INSERT (...) VALUES (...)
        private static readonly Regex Merge = new Regex(@"^MERGE\s+(?:INTO\s+)?(?<t>\S+)\s+(?:AS\s+)?(?<ta>\w+)\s+USING\s*\((?<src>.*)\)\s*(?:AS\s+)?(?<sa>\w+)\s+ON\s+(?<on>.*?)\s+" +
            @"WHEN\s+MATCHED\s+THEN\s+UPDATE\s+SET\s+(?<set>.*?)\s+WHEN\s+NOT\s+MATCHED(?:\s+BY\s+TARGET)?\s+THEN\s+INSERT\s*\((?<cols>.*?)\)\s*VALUES\s*\((?<vals>.*)\)\s*$", RO | RegexOptions.Singleline);
        // ALTER TABLE t ADD a int, b int -> ALTER TABLE t ADD a int, ADD b int
        private static readonly Regex AlterAdd = new Regex(@"^(ALTER\s+TABLE\s+\S+)\s+(?=ADD\s)", RO);
        private static readonly Regex Ddl = new Regex(@"^(CREATE|ALTER)\s+TABLE\b", RO);

        private static readonly string[,] DdlTypes =
        {
            { @"\bn?varchar\s*\(\s*max\s*\)", "LONGTEXT" },
            { @"\bvarbinary\s*\(\s*max\s*\)", "LONGBLOB" },
            { @"\bntext\b", "LONGTEXT" },
            { @"\bimage\b", "LONGBLOB" },
            { @"\bdatetime2\b(\s*\(\s*\d+\s*\))?", "DATETIME(6)" },
            { @"\bsmalldatetime\b", "DATETIME" },
            { @"\buniqueidentifier\b", "CHAR(36)" },
            { @"\bsmallmoney\b", "DECIMAL(10,4)" },
            { @"\bmoney\b", "DECIMAL(19,4)" },
            { @"\bsql_variant\b", "BLOB" },
            { @"\b(rowversion|timestamp)\b", "BINARY(8)" },
            { @"\bIDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "AUTO_INCREMENT" },
        };

        // the schema column of each INFORMATION_SCHEMA view (default TABLE_SCHEMA)
        private static readonly Dictionary<string, string> InfoSchemaOwner = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "REFERENTIAL_CONSTRAINTS", "CONSTRAINT_SCHEMA" }, { "ROUTINES", "ROUTINE_SCHEMA" }, { "SCHEMATA", "SCHEMA_NAME" }
        };

        private static readonly HashSet<string> NoAlias = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "WHERE", "ORDER", "GROUP", "INNER", "LEFT", "RIGHT", "OUTER", "CROSS", "JOIN", "ON", "UNION", "LIMIT", "HAVING", "SET", "ELSE" };

        /// <summary>
        /// Rewrites one statement (after Split) into MariaDB SQL. countIsInt: the statement uses COUNT (int in MS SQL).
        /// </summary>
        public static string Rewrite(string stmt, out bool countIsInt)
        {
            bool isDdl = Ddl.IsMatch(stmt);
            bool count = false;
            string sql = MapCode(stmt, code =>
            {
                code = DboPrefix.Replace(code, "");
                code = InfoSchema.Replace(code, m =>
                {
                    string view = m.Groups[1].Value.ToUpperInvariant();
                    string owner;
                    if (!InfoSchemaOwner.TryGetValue(view, out owner)) owner = "TABLE_SCHEMA";
                    return "(SELECT * FROM information_schema." + view + " WHERE " + owner + " = DATABASE())" + Alias(m, view);
                });
                code = SysObjects.Replace(code, m =>
                {
                    // Every table gets xtype 'U' and its name as id, unlike the int ids of MS SQL;
                    // views and other objects are not listed.
                    string from = m.Groups[1].Value.ToLowerInvariant() == "sysobjects"
                        ? "(SELECT TABLE_NAME AS name, TABLE_NAME AS id, 'U' AS xtype FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE())"
                        : "(SELECT DISTINCT INDEX_NAME AS name, TABLE_NAME AS id FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE())";
                    return from + Alias(m, m.Groups[1].Value.ToLowerInvariant());
                });
                code = GetDate.Replace(code, "NOW()");
                code = GetUtcDate.Replace(code, "UTC_TIMESTAMP()");
                code = IsNull.Replace(code, "IFNULL(");
                code = Identity.Replace(code, "LAST_INSERT_ID()");
                // MariaDB's COUNT yields BIGINT, MS SQL's COUNT yields int. COUNT_BIG( does not
                // match this pattern, so it keeps countIsInt false and stays bigint.
                if (Count.IsMatch(code)) count = true;
                code = CountBig.Replace(code, "COUNT(");
                if (isDdl)
                {
                    for (int i = 0; i < DdlTypes.GetLength(0); i++) code = Regex.Replace(code, "(?<!`)" + DdlTypes[i, 0] + "(?!`)", DdlTypes[i, 1], RO);
                }
                return code;
            });

            sql = ObjectId.Replace(sql, m =>
            {
                string name = m.Groups[1].Value;
                name = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']', '`');
                string type = m.Groups[2].Value.ToUpperInvariant();
                string cond = type == "U" ? " AND TABLE_TYPE = 'BASE TABLE'" : type == "V" ? " AND TABLE_TYPE = 'VIEW'" : "";
                // Unlike MS SQL's OBJECT_ID, which returns an int object id, this yields the table
                // name or NULL, so only null tests on the result behave alike.
                return "(SELECT MIN(TABLE_NAME) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '" + name + "'" + cond + ")";
            });
            sql = ConvertDate.Replace(sql, "CAST($1 AS DATETIME)");
            // MS SQL's MERGE matches on its ON condition; this ignores it and relies on the
            // target's primary or unique key for ON DUPLICATE KEY UPDATE.
            sql = Merge.Replace(sql, m =>
                "INSERT INTO " + m.Groups["t"].Value + " (" + m.Groups["cols"].Value + ") SELECT " + m.Groups["vals"].Value +
                " FROM (" + m.Groups["src"].Value + ") AS " + m.Groups["sa"].Value +
                " ON DUPLICATE KEY UPDATE " + Regex.Replace(m.Groups["set"].Value, @"(?<![\w`])" + m.Groups["ta"].Value + @"\s*\.", ""));
            Match add = AlterAdd.Match(sql);
            if (add.Success)
            {
                List<string> parts = TopLevelSplit(sql.Substring(add.Length), ',');
                for (int i = 0; i < parts.Count; i++)
                {
                    parts[i] = parts[i].Trim();
                    if (!parts[i].StartsWith("ADD ", StringComparison.OrdinalIgnoreCase)) parts[i] = "ADD " + parts[i];
                }
                sql = add.Groups[1].Value + " " + string.Join(", ", parts);
            }

            Match top = Top.Match(sql);
            if (top.Success)
            {
                string n = top.Groups[2].Success ? top.Groups[2].Value : top.Groups[3].Value;
                // Only a TOP right after the leading SELECT is rewritten, unlike MS SQL, which
                // also takes TOP in subqueries, UPDATE and DELETE. Example: "SELECT TOP (5) a FROM
                // t" becomes "SELECT a FROM t LIMIT 5".
                sql = "SELECT " + top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + n;
            }
            countIsInt = count;
            return sql;
        }

        private static string Alias(Match m, string defaultAlias)
        {
            string alias = m.Groups[3].Value;
            if (alias.Length > 0 && !NoAlias.Contains(alias)) return m.Groups[2].Value;
            return " AS " + defaultAlias + (m.Groups[2].Success ? " " + m.Groups[3].Value : "");
        }

        /// <summary>Splits at the separator outside literals, quoted names and parentheses.</summary>
        private static List<string> TopLevelSplit(string s, char separator)
        {
            List<string> parts = new List<string>();
            int depth = 0, start = 0;
            char quote = '\0';
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; continue; }
                if (c == '\'' || c == '`') quote = c;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == separator && depth == 0) { parts.Add(s.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(s.Substring(start));
            return parts;
        }

        /// <summary>Applies f to the parts of the statement outside string literals.</summary>
        private static string MapCode(string s, Func<string, string> f)
        {
            StringBuilder sb = new StringBuilder();
            int start = 0, i = 0;
            while (i < s.Length)
            {
                if (s[i] != '\'') { i++; continue; }
                sb.Append(f(s.Substring(start, i - start)));
                int lit = i;
                i++;
                while (i < s.Length)
                {
                    if (s[i] == '\\') { i += 2; continue; }
                    if (s[i] == '\'')
                    {
                        if (i + 1 < s.Length && s[i + 1] == '\'') { i += 2; continue; }
                        break;
                    }
                    i++;
                }
                i = Math.Min(i + 1, s.Length);
                sb.Append(s, lit, i - lit);
                start = i;
            }
            sb.Append(f(s.Substring(start)));
            return sb.ToString();
        }
        #endregion
    }
}
