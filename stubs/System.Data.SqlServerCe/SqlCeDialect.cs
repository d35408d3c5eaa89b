// Part of the replacement for SQL Server Compact 4.0 (System.Data.SqlServerCe), which no package
// registry serves: turns the SQL CE dialect the program writes into SQLite's. TOP (n) → LIMIT n,
// GETDATE() → local time, @@IDENTITY → last_insert_rowid(), N'…' → '…', + next to a string → ||,
// INFORMATION_SCHEMA views → sqlite_master/pragma look-ups, IDENTITY columns → INTEGER PRIMARY KEY
// AUTOINCREMENT, identity reseed → sqlite_sequence, text columns COLLATE NOCASE (SQL CE compares
// text case-insensitively), SET IDENTITY_INSERT dropped (SQLite takes explicit ids as they are),
// keywords after "alias." bracketed, '' for a DATETIME (CASE … THEN '' ELSE <column>, UPDATE … <column> = '') → 1900-01-01.
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        private static readonly Regex Literals = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|""[^""]*""|--[^\n]*|/\*.*?\*/", RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>The SQL with string literals, quoted names and comments blanked (for parameter look-up).</summary>
        internal static string StripLiterals(string sql) => Literals.Replace(sql, " ");

        private enum TokenKind { Ws, Str, Id, Word, Punct }

        private sealed class Token
        {
            public TokenKind Kind;
            public string Text;
            public Token(TokenKind kind, string text) { Kind = kind; Text = text; }
            public bool Is(string word) => Kind == TokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        private static readonly Regex Lexer = new Regex(
            @"(?<ws>\s+|--[^\n]*|/\*.*?\*/)|[Nn]?(?<str>'(?:[^']|'')*')|(?<id>\[[^\]]*\]|""[^""]*"")|(?<word>@@?\w+|[\w#$.]+)|(?<p>.)",
            RegexOptions.Singleline | RegexOptions.Compiled);

        private static List<Token> Lex(string sql)
        {
            var list = new List<Token>();
            foreach (Match m in Lexer.Matches(sql))
            {
                if (m.Groups["ws"].Success) list.Add(new Token(TokenKind.Ws, m.Value));
                else if (m.Groups["str"].Success) list.Add(new Token(TokenKind.Str, m.Groups["str"].Value)); // N'…' loses its N
                else if (m.Groups["id"].Success) list.Add(new Token(TokenKind.Id, m.Value));
                else if (m.Groups["word"].Success) list.Add(new Token(TokenKind.Word, m.Value));
                else list.Add(new Token(TokenKind.Punct, m.Value));
            }
            return list;
        }

        private static int Next(List<Token> t, int i)
        {
            for (i++; i < t.Count && t[i].Kind == TokenKind.Ws; i++) { }
            return i;
        }

        private static int Prev(List<Token> t, int i)
        {
            for (i--; i >= 0 && t[i].Kind == TokenKind.Ws; i--) { }
            return i;
        }

        internal static string Translate(string sql, SQLiteConnection con)
        {
            if (sql.IndexOf("IDENTITY_INSERT", StringComparison.OrdinalIgnoreCase) >= 0 &&
                Regex.IsMatch(sql, @"^\s*SET\s+IDENTITY_INSERT\b", RegexOptions.IgnoreCase))
                return NoOp;
            var t = Lex(sql);
            var sb = new StringBuilder(sql.Length + 16);
            var limits = new Dictionary<int, string>();  // paren depth → LIMIT of the SELECT TOP open there
            int depth = 0;
            for (int i = 0; i < t.Count; i++)
            {
                Token tok = t[i];
                string limit;
                if (tok.Kind == TokenKind.Punct && tok.Text == "(") depth++;
                else if ((tok.Kind == TokenKind.Punct && (tok.Text == ")" || tok.Text == ";")) || tok.Is("UNION") || tok.Is("EXCEPT") || tok.Is("INTERSECT"))
                {
                    if (limits.TryGetValue(depth, out limit)) { sb.Append(" LIMIT ").Append(limit).Append(' '); limits.Remove(depth); }
                    if (tok.Text == ")") depth--;
                }

                // Of the rewrites below, + becomes || only when a string literal stands next to
                // it; two text columns or parameters joined with + are still summed as numbers by
                // SQLite, where SQL CE concatenates them.
                if (tok.Is("GETDATE") && Next(t, i) < t.Count && t[Next(t, i)].Text == "(" && Next(t, Next(t, i)) < t.Count && t[Next(t, Next(t, i))].Text == ")")
                {
                    // This gives whole seconds only, where SQL CE's GETDATE also carries
                    // milliseconds.
                    sb.Append("datetime('now','localtime')");
                    i = Next(t, Next(t, i));
                }
                else if (tok.Is("@@IDENTITY"))
                    sb.Append("last_insert_rowid()");
                else if (tok.Kind == TokenKind.Punct && tok.Text == "+" && ((Prev(t, i) >= 0 && t[Prev(t, i)].Kind == TokenKind.Str) || (Next(t, i) < t.Count && t[Next(t, i)].Kind == TokenKind.Str)))
                    sb.Append("||");
                else if (tok.Kind == TokenKind.Word && tok.Text.StartsWith("INFORMATION_SCHEMA.", StringComparison.OrdinalIgnoreCase))
                    sb.Append(InformationSchema(tok.Text.Substring(19).ToUpperInvariant(), con) ?? tok.Text);
                else if (tok.Is("SELECT"))
                {
                    sb.Append(tok.Text);
                    int j = Next(t, i), top = j;
                    if (j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) top = Next(t, j);
                    if (top < t.Count && t[top].Is("TOP"))
                    {
                        if (top != j) sb.Append(' ').Append(t[j].Text);
                        int k = Next(t, top);
                        if (k < t.Count && t[k].Text == "(")
                        {
                            int close = k, d = 0;
                            do { if (t[close].Text == "(") d++; else if (t[close].Text == ")") d--; close++; } while (d > 0 && close < t.Count);
                            limits[depth] = string.Concat(t.Skip(k + 1).Take(close - k - 2).Select(x => x.Text));
                            i = close - 1;
                        }
                        else { limits[depth] = t[k].Text; i = k; }
                        sb.Append(' ');
                    }
                }
                else if (tok.Kind == TokenKind.Word && tok.Text.IndexOf('.') > 0 && !char.IsDigit(tok.Text[0]))
                    sb.Append(string.Join(".", tok.Text.Split('.').Select((p, n) => n > 0 && Keywords.Contains(p) ? "[" + p + "]" : p)));  // A.LIMIT → A.[LIMIT]
                else sb.Append(tok.Text);
            }
            if (limits.TryGetValue(0, out string last)) sb.Append(" LIMIT ").Append(last);
            return Ddl(EmptyDates(sb.ToString(), con));
        }

        /// <summary>SQLite keywords: SQL CE takes them as column names after "alias.", SQLite only when quoted.</summary>
        private static readonly HashSet<string> Keywords = new HashSet<string>((
            "ABORT ACTION ADD AFTER ALL ALTER ALWAYS ANALYZE AND AS ASC ATTACH AUTOINCREMENT BEFORE BEGIN BETWEEN BY CASCADE CASE CAST CHECK COLLATE COLUMN COMMIT " +
            "CONFLICT CONSTRAINT CREATE CROSS CURRENT CURRENT_DATE CURRENT_TIME CURRENT_TIMESTAMP DATABASE DEFAULT DEFERRABLE DEFERRED DELETE DESC DETACH DISTINCT DO DROP " +
            "EACH ELSE END ESCAPE EXCEPT EXCLUDE EXCLUSIVE EXISTS EXPLAIN FAIL FILTER FIRST FOLLOWING FOR FOREIGN FROM FULL GENERATED GLOB GROUP GROUPS HAVING IF IGNORE " +
            "IMMEDIATE IN INDEX INDEXED INITIALLY INNER INSERT INSTEAD INTERSECT INTO IS ISNULL JOIN KEY LAST LEFT LIKE LIMIT MATCH MATERIALIZED NATURAL NO NOT NOTHING " +
            "NOTNULL NULL NULLS OF OFFSET ON OR ORDER OTHERS OUTER OVER PARTITION PLAN PRAGMA PRECEDING PRIMARY QUERY RAISE RANGE RECURSIVE REFERENCES REGEXP REINDEX " +
            "RELEASE RENAME REPLACE RESTRICT RETURNING RIGHT ROLLBACK ROW ROWS SAVEPOINT SELECT SET TABLE TEMP TEMPORARY THEN TIES TO TRANSACTION TRIGGER UNBOUNDED " +
            "UNION UNIQUE UPDATE USING VACUUM VALUES VIEW VIRTUAL WHEN WHERE WINDOW WITH WITHOUT").Split(' '), StringComparer.OrdinalIgnoreCase);

        private static readonly Regex EmptyThen = new Regex(@"\bTHEN\s+''\s+ELSE\s+(?:(\w+)\.)?(\w+)\s+END\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex UpdateOf = new Regex(@"^\s*UPDATE\s+\[?(\w+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex EmptyIs = new Regex(@"\[?(\w+)\]?\s*=\s*''", RegexOptions.Compiled);

        /// <summary>
        /// SQL CE turns '' into the DATETIME 1900-01-01: a CASE that mixes '' with a DATETIME column reads
        /// back that date, and UPDATE … SET/WHERE &lt;DATETIME column&gt; = '' stores or compares it; here the '' becomes that date.
        /// </summary>
        private static string EmptyDates(string sql, SQLiteConnection con)
        {
            if (sql.IndexOf("''", StringComparison.Ordinal) < 0) return sql;
            sql = EmptyThen.Replace(sql, m =>
            {
                string alias = m.Groups[1].Value;
                Match from = Regex.Match(sql, alias.Length > 0 ? @"\b(?:FROM|JOIN)\s+\[?(\w+)\]?\s+(?:AS\s+)?" + alias + @"\b" : @"\bFROM\s+\[?(\w+)", RegexOptions.IgnoreCase);
                return IsDate(con, from.Success ? from.Groups[1].Value : alias, m.Groups[2].Value) ? m.Value.Replace("''", "'1900-01-01 00:00:00'") : m.Value;
            });
            Match update = UpdateOf.Match(sql);
            return !update.Success ? sql : EmptyIs.Replace(sql, m => IsDate(con, update.Groups[1].Value, m.Groups[1].Value) ? m.Value.Replace("''", "'1900-01-01 00:00:00'") : m.Value);
        }

        private static bool IsDate(SQLiteConnection con, string table, string column)
        {
            using (var c = new SQLiteCommand("SELECT type FROM pragma_table_info(@t) WHERE name = @c COLLATE NOCASE", con))
            {
                c.Parameters.AddWithValue("@t", table);
                c.Parameters.AddWithValue("@c", column);
                return c.ExecuteScalar() is string type && type.StartsWith("DATETIME", StringComparison.OrdinalIgnoreCase);
            }
        }

        private const string NoOp = "SELECT 0 WHERE 0";

        private const string Name = @"(\[[^\]]+\]|""[^""]+""|[\w.#$]+)";

        /// <summary>Turns the DDL forms SQLite lacks: CREATE TABLE with IDENTITY, ALTER TABLE variants, [NON]CLUSTERED.</summary>
        private static string Ddl(string sql)
        {
            if (!Regex.IsMatch(sql, @"^\s*(CREATE|ALTER)\b", RegexOptions.IgnoreCase)) return sql;
            Match m = Regex.Match(sql, @"^\s*CREATE\s+TABLE\s+" + Name + @"\s*\((.*)\)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success) return CreateTable(m.Groups[1].Value, m.Groups[2].Value);

            m = Regex.Match(sql, @"^\s*ALTER\s+TABLE\s+" + Name + @"\s+ALTER\s+COLUMN\s+" + Name + @"\s+IDENTITY\s*\(\s*(-?\d+)\s*,\s*-?\d+\s*\)\s*;?\s*$", RegexOptions.IgnoreCase);
            if (m.Success) return Reseed(m.Groups[1].Value, long.Parse(m.Groups[3].Value));

            m = Regex.Match(sql, @"^\s*ALTER\s+TABLE\s+" + Name + @"\s+DROP\s+CONSTRAINT\s+" + Name + @"\s*;?\s*$", RegexOptions.IgnoreCase);
            // A primary or foreign key written inside CREATE TABLE is not a named index, so this
            // DROP INDEX IF EXISTS does nothing to it, where SQL CE removes the constraint.
            if (m.Success) return "DROP INDEX IF EXISTS " + m.Groups[2].Value;  // foreign keys are not enforced; keys are indexes here

            m = Regex.Match(sql, @"^\s*ALTER\s+TABLE\s+" + Name + @"\s+ADD\s+CONSTRAINT\s+" + Name + @"\s+(PRIMARY\s+KEY|UNIQUE|FOREIGN\s+KEY)\s*(?:NONCLUSTERED|CLUSTERED)?\s*(\([^)]*\))", RegexOptions.IgnoreCase);
            if (m.Success)
                return m.Groups[3].Value.StartsWith("F", StringComparison.OrdinalIgnoreCase) ? NoOp
                    : "CREATE UNIQUE INDEX " + m.Groups[2].Value + " ON " + m.Groups[1].Value + " " + m.Groups[4].Value;

            m = Regex.Match(sql, @"^(\s*ALTER\s+TABLE\s+" + Name + @"\s+ADD\s+)(?!COLUMN\b|CONSTRAINT\b)(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success) return m.Groups[1].Value + "COLUMN " + Column(m.Groups[3].Value, out _, out _);

            return Regex.Replace(sql, @"^(\s*CREATE\s+(?:UNIQUE\s+)?)(?:NONCLUSTERED|CLUSTERED)\s+", "$1", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The increment of IDENTITY (seed, increment) is matched but dropped, here and in the
        /// ALTER COLUMN form, since SQLite always counts up by one; an increment other than 1,
        /// which SQL CE honours, is lost.
        /// </summary>
        private static readonly Regex Identity = new Regex(@"\bIDENTITY\b(\s*\(\s*(-?\d+)\s*,\s*-?\d+\s*\))?", RegexOptions.IgnoreCase);
        private static readonly Regex InlinePk = new Regex(@"\bPRIMARY\s+KEY\b(\s+(NONCLUSTERED|CLUSTERED)\b)?", RegexOptions.IgnoreCase);

        /// <summary>One column definition: text types get COLLATE NOCASE; IDENTITY is taken out and reported.</summary>
        private static string Column(string def, out long? identitySeed, out bool inlinePk)
        {
            identitySeed = null;
            Match id = Identity.Match(def);
            if (id.Success)
            {
                identitySeed = id.Groups[2].Success ? long.Parse(id.Groups[2].Value) : 1;
                def = def.Remove(id.Index, id.Length);
            }
            inlinePk = InlinePk.IsMatch(def);
            def = Regex.Replace(def, @"\b(NONCLUSTERED|CLUSTERED|ROWGUIDCOL)\b", "", RegexOptions.IgnoreCase);
            Match ty = Regex.Match(def, @"^\s*" + Name + @"\s+(N?VARCHAR|N?CHAR|NTEXT|TEXT)\b(\s*\([^)]*\))?", RegexOptions.IgnoreCase);
            // NOCASE folds only ASCII letters, so text such as 'É' and 'é' still compares unequal
            // here, where SQL CE's case-insensitive collation treats them as equal.
            if (ty.Success && def.IndexOf("COLLATE", StringComparison.OrdinalIgnoreCase) < 0)
                def = def.Insert(ty.Index + ty.Length, " COLLATE NOCASE");
            return def.Trim();
        }

        private static string CreateTable(string table, string body)
        {
            var parts = SplitTopLevel(body);
            var cols = new List<string>();
            var constraints = new List<string>();
            string identityCol = null, identityName = null;
            long seed = 1;
            bool identityInlinePk = false;
            foreach (string p in parts)
            {
                if (Regex.IsMatch(p, @"^\s*(CONSTRAINT|PRIMARY\s+KEY|UNIQUE|FOREIGN\s+KEY|CHECK)\b", RegexOptions.IgnoreCase))
                {
                    constraints.Add(Regex.Replace(p, @"\b(NONCLUSTERED|CLUSTERED)\b", "", RegexOptions.IgnoreCase).Trim());
                    continue;
                }
                string c = Column(p, out long? s, out bool pk);
                if (s.HasValue && identityCol == null)
                {
                    identityName = Regex.Match(c, "^" + Name).Value;
                    identityCol = c;
                    seed = s.Value;
                    identityInlinePk = pk;
                }
                cols.Add(c);
            }
            if (identityCol != null)
            {
                // The identity column becomes SQLite's AUTOINCREMENT rowid when it is the key (or the table has none yet).
                string bare = identityName.Trim('[', ']', '"');
                int pkIdx = constraints.FindIndex(x => Regex.IsMatch(x, @"PRIMARY\s+KEY\s*\(\s*(\[" + Regex.Escape(bare) + @"\]|""" + Regex.Escape(bare) + @"""|" + Regex.Escape(bare) + @")\s*(ASC|DESC)?\s*\)", RegexOptions.IgnoreCase));
                bool otherPk = constraints.Any(x => Regex.IsMatch(x, @"PRIMARY\s+KEY", RegexOptions.IgnoreCase)) && pkIdx < 0
                               || cols.Any(x => x != identityCol && InlinePk.IsMatch(x));
                // When the table already has another primary key, the IDENTITY column is left a
                // plain column and receives no generated values, where SQL CE still numbers it.
                if (!otherPk)
                {
                    if (pkIdx >= 0) constraints.RemoveAt(pkIdx);
                    string rest = InlinePk.Replace(identityCol.Substring(identityName.Length), "");
                    rest = Regex.Replace(rest, @"^\s*\w+(\s*\([^)]*\))?", "");  // drops INT / BIGINT
                    cols[cols.IndexOf(identityCol)] = identityName + " INTEGER PRIMARY KEY AUTOINCREMENT" + rest;
                }
            }
            string ddl = "CREATE TABLE " + table + " (" + string.Join(", ", cols.Concat(constraints)) + ")";
            if (identityCol != null && seed != 1)
                ddl += ";\n" + Reseed(table, seed);
            return ddl;
        }

        private static List<string> SplitTopLevel(string body)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool inStr = false;
            for (int i = 0; i < body.Length; i++)
            {
                char ch = body[i];
                if (ch == '\'') inStr = !inStr;
                else if (inStr) continue;
                else if (ch == '(') depth++;
                else if (ch == ')') depth--;
                else if (ch == ',' && depth == 0) { parts.Add(body.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(body.Substring(start));
            return parts.Where(p => p.Trim().Length > 0).ToList();
        }

        /// <summary>ALTER COLUMN … IDENTITY (n, 1): the next id becomes n.</summary>
        private static string Reseed(string table, long next)
        {
            string name = "'" + table.Trim('[', ']', '"').Replace("'", "''") + "'";
            return "UPDATE sqlite_sequence SET seq = " + (next - 1) + " WHERE name = " + name + " COLLATE NOCASE;\n" +
                   "INSERT INTO sqlite_sequence (name, seq) SELECT m.name, " + (next - 1) + " FROM sqlite_master m WHERE m.type = 'table' AND m.name = " + name +
                   " COLLATE NOCASE AND NOT EXISTS (SELECT 1 FROM sqlite_sequence s WHERE s.name = m.name)";
        }

        private const string UserTables = "FROM sqlite_master m WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%'";

        /// <summary>The INFORMATION_SCHEMA views SQL CE offers, as sub-queries over sqlite_master and the pragmas.</summary>
        private static string InformationSchema(string view, SQLiteConnection con)
        {
            switch (view)
            {
                case "TABLES":
                    return "(SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, 'TABLE' AS TABLE_TYPE " + UserTables + ")";
                case "COLUMNS":
                    bool seq;
                    using (var c = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE name = 'sqlite_sequence'", con))
                        seq = Convert.ToInt64(c.ExecuteScalar()) > 0;
                    string autoinc = "CASE WHEN p.pk = 1 AND upper(p.type) = 'INTEGER' AND m.sql LIKE '%AUTOINCREMENT%' THEN " +
                                     (seq ? "COALESCE((SELECT s.seq FROM sqlite_sequence s WHERE s.name = m.name), 0) + 1" : "1") + " END";
                    // AUTOINC_SEED and AUTOINC_INCREMENT are always 1 for an AUTOINCREMENT key,
                    // even when the table was created with another seed, which SQL CE would report
                    // as given.
                    return "(SELECT m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, " +
                           "CASE WHEN p.\"notnull\" = 0 AND p.pk = 0 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, " +
                           "CASE WHEN upper(p.type) = 'INTEGER' THEN 'int' ELSE lower(trim(substr(p.type, 1, instr(p.type || '(', '(') - 1))) END AS DATA_TYPE, " +
                           "CASE WHEN instr(p.type, '(') > 0 AND p.type NOT LIKE 'numeric%' AND p.type NOT LIKE 'decimal%' THEN CAST(substr(p.type, instr(p.type, '(') + 1) AS INTEGER) END AS CHARACTER_MAXIMUM_LENGTH, " +
                           "CASE WHEN p.type LIKE 'numeric(%' OR p.type LIKE 'decimal(%' THEN CAST(substr(p.type, instr(p.type, '(') + 1) AS INTEGER) END AS NUMERIC_PRECISION, " +
                           "CASE WHEN p.type LIKE 'numeric(%,%' OR p.type LIKE 'decimal(%,%' THEN CAST(substr(p.type, instr(p.type, ',') + 1) AS INTEGER) END AS NUMERIC_SCALE, " +
                           "p.dflt_value AS COLUMN_DEFAULT, " + autoinc + " AS AUTOINC_NEXT, CASE WHEN (" + autoinc + ") IS NOT NULL THEN 1 END AS AUTOINC_SEED, " +
                           "CASE WHEN (" + autoinc + ") IS NOT NULL THEN 1 END AS AUTOINC_INCREMENT " +
                           "FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%')";
                case "INDEXES":
                    // The key index is always named PK_ plus the table name, whatever name the
                    // constraint was given, where SQL CE reports the constraint's own name.
                    return "(SELECT m.name COLLATE NOCASE AS TABLE_NAME, 'PK_' || m.name AS INDEX_NAME, 1 AS PRIMARY_KEY, 1 AS \"UNIQUE\", p.name COLLATE NOCASE AS COLUMN_NAME, p.pk AS ORDINAL_POSITION " +
                           "FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%' AND p.pk > 0 " +
                           "UNION ALL SELECT m.name COLLATE NOCASE, il.name, 0, il.\"unique\", ii.name COLLATE NOCASE, ii.seqno + 1 " +
                           "FROM sqlite_master m JOIN pragma_index_list(m.name) il JOIN pragma_index_info(il.name) ii WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%' AND il.origin <> 'pk')";
                // Other SQL CE views, such as TABLE_CONSTRAINTS, KEY_COLUMN_USAGE and
                // REFERENTIAL_CONSTRAINTS, give null here, so the name is left as written and the
                // query fails in SQLite, which knows no schema of that name.
                default:
                    return null;
            }
        }
    }
}
