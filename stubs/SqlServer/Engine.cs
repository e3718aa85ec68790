// Stand-in for Microsoft SQL Server for local runs and tests; not part of the product.
// Engine: runs the T-SQL the project sends on one SQLite database file. Only the constructs the
// project uses are translated (TOP, getdate(), CONVERT/CAST, exec, CREATE PROCEDURE, catalog views).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public enum Kind { Int, BigInt, Bit, DateTime, Decimal, Float, Text }

    public class Column { public string Name; public Kind Kind; public byte Prec = 18, Scale; public bool Max; }

    public class Result
    {
        public Column[] Cols;            // null when the statement returns no rows
        public List<object[]> Rows;
        public long Count = -1;          // rows affected; -1 = no count
        public byte Cmd = 0xC1;
        public string Error; public int ErrNo;
    }

    public class SqlError : Exception { public int No; public SqlError(string m, int no = 50000) : base(m) { No = no; } }

    public class Session : IDisposable
    {
        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        const RegexOptions IC = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static string dbPath;
        readonly SqliteConnection db;
        int tranCount; long lastCount;

        // Datetimes are stored as text; bits as text (true/false/1/0). The collations SSDT and SSBIT
        // make comparisons with any accepted spelling work like SQL Server's implicit conversions.
        public static void Init(string path)
        {
            dbPath = path;
            foreach (var t in new[] { typeof(SsDt), typeof(SsBit), typeof(FNow), typeof(FDateAdd), typeof(FDt), typeof(FNum), typeof(FConvert), typeof(FObjectId) })
                SqliteFunction.RegisterFunction(t);
            using (var s = new Session())
                s.Raw("PRAGMA journal_mode=WAL; CREATE TABLE IF NOT EXISTS ss_procs(name TEXT COLLATE NOCASE PRIMARY KEY, params TEXT, body TEXT);" +
                      "DROP VIEW IF EXISTS ss_objects; DROP VIEW IF EXISTS ss_procedures; DROP VIEW IF EXISTS ss_tables;" +
                      @"CREATE VIEW ss_tables AS SELECT 'IFI' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'ss\_%' ESCAPE '\' AND name NOT LIKE 'sqlite\_%' ESCAPE '\';" +
                      "CREATE VIEW ss_procedures AS SELECT name COLLATE NOCASE AS name, lower(name) AS object_id, 'P' AS type, 'SQL_STORED_PROCEDURE' AS type_desc FROM ss_procs;" +
                      "CREATE VIEW ss_objects AS SELECT name, object_id, type, type_desc FROM ss_procedures UNION ALL SELECT TABLE_NAME, lower(TABLE_NAME), CASE TABLE_TYPE WHEN 'VIEW' THEN 'V' ELSE 'U' END, TABLE_TYPE FROM ss_tables;");
        }

        public Session() { db = new SqliteConnection("Data Source=" + dbPath); db.Open(); Raw("PRAGMA busy_timeout=30000"); }
        public void Dispose() { db.Dispose(); }
        void Raw(string sql) { using (var c = db.CreateCommand()) { c.CommandText = sql; c.ExecuteNonQuery(); } }

        public bool InTran => tranCount > 0;
        public void Begin() { if (tranCount++ == 0) Raw("BEGIN IMMEDIATE"); }
        public void Commit()
        {
            if (tranCount == 0) throw new SqlError("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
            if (--tranCount == 0) Raw("COMMIT");
        }
        public void Rollback()
        {
            if (tranCount == 0) throw new SqlError("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
            tranCount = 0; Raw("ROLLBACK");
        }

        // Runs a batch (or a procedure call when proc != null); an error ends the batch as its last result.
        public List<Result> Run(string sql, IDictionary<string, object> prm, string proc = null)
        {
            var res = new List<Result>();
            prm = prm ?? new Dictionary<string, object>();
            try
            {
                if (proc != null) CallProc(proc, prm.Select(kv => new KeyValuePair<string, object>(kv.Key, kv.Value)).ToList(), res);
                else RunBatch(sql, prm, res);
            }
            catch (SqlError e) { res.Add(new Result { Error = e.Message, ErrNo = e.No }); }
            catch (SqliteException e) { res.Add(Fail(e.Message)); }
            catch (Exception e) { res.Add(new Result { Error = e.Message, ErrNo = 50000 }); }
            return res;
        }

        static Result Fail(string m)
        {
            m = m.Split('\n').Last().Trim();
            // The duplicate-key message always names a constraint PK_<table>, whereas SQL Server
            // names the actual constraint. A violated unique index there raises 2601, not 2627.
            var map = new[] {
                new[] { @"no such table: (?:\w+\.)?(\S+)", "208", "Invalid object name '$1'." },
                new[] { @"no such column: (\S+)", "207", "Invalid column name '$1'." },
                new[] { @"UNIQUE constraint failed: (\w+)\.", "2627", "Violation of PRIMARY KEY constraint 'PK_$1'. Cannot insert duplicate key in object 'dbo.$1'." },
                new[] { @"NOT NULL constraint failed: (\w+)\.(\w+)", "515", "Cannot insert the value NULL into column '$2', table 'dbo.$1'; column does not allow nulls. INSERT fails." },
                new[] { @"has \d+ columns but \d+ values", "213", "Column name or number of supplied values does not match table definition." },
                new[] { @"near ""(.*)"": syntax error", "102", "Incorrect syntax near '$1'." } };
            foreach (var x in map)
            {
                var t = Regex.Match(m, x[0]);
                if (t.Success) return new Result { Error = t.Result(x[2]), ErrNo = int.Parse(x[1]) };
            }
            return new Result { Error = m, ErrNo = 50000 };
        }

        void RunBatch(string sql, IDictionary<string, object> prm, List<Result> res)
        {
            var lits = new List<string>();
            string m = Mask(sql, lits);
            if (Regex.IsMatch(m, @"^\s*(create|alter)\s+proc(edure)?\b", IC)) { DefineProc(m, lits); res.Add(new Result()); return; }
            // Statements are split only at semicolons. Two statements separated only by
            // whitespace, which SQL Server runs separately, reach SQLite as one.
            foreach (var st in SplitTop(m, ';'))
                if (st.Trim().Length > 0) Stmt(st.Trim(), lits, prm, res);
        }

        void Stmt(string s, List<string> lits, IDictionary<string, object> prm, List<Result> res)
        {
            var r = new Result();
            switch (Regex.Match(s, @"^\w+").Value.ToLowerInvariant())
            {
                case "set": case "print": case "use": break;   // session options: no effect here
                case "begin":
                    if (!Regex.IsMatch(s, @"^begin\s+tran(saction)?\b", IC)) throw new SqlError("Stand-in: BEGIN...END blocks are not supported.", 156);
                    Begin(); break;
                case "commit": Commit(); break;
                case "rollback": Rollback(); break;
                // SAVE TRANSACTION records no savepoint, unlike SQL Server. A later ROLLBACK to
                // that savepoint name therefore undoes the whole transaction, because the rollback
                // case ignores the name.
                case "save": break;
                case "exec": case "execute": Exec(s, lits, prm, res); return;
                case "drop" when Regex.IsMatch(s, @"^drop\s+proc", IC):
                    var d = Regex.Match(s, @"^drop\s+proc(?:edure)?\s+(?:if\s+exists\s+)?(?:\[?dbo\]?\.)?\[?(\w+)", IC);
                    // Dropping a procedure that does not exist deletes no row and raises nothing,
                    // unlike SQL Server, which raises error 3701 unless IF EXISTS is given.
                    Exec1("DELETE FROM ss_procs WHERE name = @n", d.Groups[1].Value); break;
                case "truncate": Query(Regex.Replace(s, @"^truncate\s+table", "DELETE FROM", IC), lits, prm, r); r.Count = -1; break;
                default: Query(Translate(s), lits, prm, r); break;
            }
            res.Add(r);
        }

        void Exec1(string sql, string n) { using (var c = db.CreateCommand()) { c.CommandText = sql; c.Parameters.Add(new SqliteParameter("@n", n)); c.ExecuteNonQuery(); } }

        // ---- T-SQL -> SQLite rewriting (on text whose string literals are masked) ----
        string Translate(string s)
        {
            s = Regex.Replace(s, @"(?<![\w@#$])[Nn](?=\u0001)", "");
            s = Regex.Replace(s, @"\[dbo\]\.|\bdbo\.", "", IC);
            s = Regex.Replace(s, @"\binformation_schema\.tables\b", "ss_tables", IC);
            s = Regex.Replace(s, @"\bsys\.(objects|procedures)\b", "ss_$1", IC);
            s = Regex.Replace(s, @"\bobject_id\s*\(", "ss_object_id(", IC);
            s = Regex.Replace(s, @"\bgetdate\s*\(\s*\)(\s*([-+])\s*(\d+(?:\.\d+)?))?", m => m.Groups[1].Success ? "ss_dateadd(ss_now()," + m.Groups[2] + m.Groups[3] + ")" : "ss_now()", IC);
            s = Regex.Replace(s, @"\bcurrent_timestamp\b", "ss_now()", IC);
            s = Regex.Replace(s, @"\bisnull\s*\(", "ifnull(", IC);
            s = Regex.Replace(s, @"@@(\w+)", m =>
            {
                switch (m.Groups[1].Value.ToLowerInvariant())
                {
                    case "trancount": return tranCount.ToString(Inv);
                    case "rowcount": return lastCount.ToString(Inv);
                    case "identity": return "last_insert_rowid()";
                    // @@SPID is fixed at 51, whereas SQL Server returns the current session's id.
                    // Any other @@ name, such as @@VERSION, becomes the string 'SqlServerStandIn'
                    // instead of its value.
                    case "spid": return "51";
                    default: return "'SqlServerStandIn'";
                }
            });
            s = Calls(s, "convert", a => a.Count < 2 ? null : "ss_convert('" + a[0].Trim() + "'," + a[1] + "," + (a.Count > 2 ? a[2] : "NULL") + ")");
            s = Calls(s, "cast", a =>
            {
                if (a.Count != 1) return null;
                int at = LastTopAs(a[0]);
                return at < 0 ? null : CastTo(a[0].Substring(0, at), a[0].Substring(at + 2).Trim());
            });
            s = Top(s);
            if (Regex.IsMatch(s, @"^create\s+table\b", IC)) s = CreateTable(s);
            else if (Regex.IsMatch(s, @"^create\s+(unique\s+)?(non)?clustered\b", IC)) s = Regex.Replace(s, @"\b(non)?clustered\s+", "", IC);
            return s;
        }

        static string CastTo(string e, string type)
        {
            var t = Regex.Match(type, @"^\[?(\w+)\]?\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?$");
            switch (t.Groups[1].Value.ToLowerInvariant())
            {
                case "numeric": case "decimal": return "ss_num(" + e + "," + (t.Groups[3].Success ? t.Groups[3].Value : "0") + ")";
                case "money": return "ss_num(" + e + ",4)";
                // Any length on the character type is dropped, so nothing is truncated. SQL Server
                // truncates to the given length, or to 30 characters when CAST gives none.
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": return "CAST(" + e + " AS TEXT)";
                case "datetime": case "date": case "smalldatetime": case "datetime2": return "ss_dt(" + e + ")";
                // A bit target becomes an integer cast, so CAST(5 AS bit) yields 5, while SQL
                // Server turns any nonzero value into 1. Overflow past the int, smallint or
                // tinyint range is not checked either.
                case "int": case "bigint": case "smallint": case "tinyint": case "bit": return "CAST(" + e + " AS INTEGER)";
                case "float": case "real": return "CAST(" + e + " AS REAL)";
            }
            return null;
        }

        static int LastTopAs(string s)
        {
            int depth = 0, found = -1;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')') depth--;
                else if (depth == 0 && i > 0 && (s[i] == 'a' || s[i] == 'A') && i + 2 < s.Length && (s[i + 1] == 's' || s[i + 1] == 'S')
                         && !char.IsLetterOrDigit(s[i - 1]) && s[i - 1] != '_' && !char.IsLetterOrDigit(s[i + 2])) found = i;
            }
            return found;
        }

        // Rewrites every call fn(...) innermost-last-first; f gets the top-level arguments.
        static string Calls(string s, string fn, Func<List<string>, string> f)
        {
            var at = Regex.Matches(s, @"(?<![\w.])" + fn + @"\s*\(", IC).Cast<Match>().Select(m => m.Index).Reverse().ToList();
            foreach (int i in at)
            {
                int open = s.IndexOf('(', i), depth = 0, close = -1;
                for (int j = open; j < s.Length && close < 0; j++)
                    if (s[j] == '(') depth++; else if (s[j] == ')' && --depth == 0) close = j;
                if (close < 0) continue;
                string rep = f(SplitTop(s.Substring(open + 1, close - open - 1), ','));
                if (rep != null) s = s.Substring(0, i) + rep + s.Substring(close + 1);
            }
            return s;
        }

        // SELECT TOP n ... -> SELECT ... LIMIT n (at the end of the enclosing parentheses or statement).
        static string Top(string s)
        {
            for (;;)
            {
                var m = Regex.Match(s, @"\b(select\s+(?:distinct\s+)?)top\s*(?:\(\s*(\d+)\s*\)|(\d+))\s*", IC);
                if (!m.Success) return s;
                string n = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                int start = m.Index + m.Length, depth = 0, end = s.Length;
                for (int i = start; i < s.Length; i++)
                    if (s[i] == '(') depth++; else if (s[i] == ')') { if (depth == 0) { end = i; break; } depth--; }
                s = s.Substring(0, m.Index) + m.Groups[1].Value + s.Substring(start, end - start).TrimEnd() + " LIMIT " + n + " " + s.Substring(end);
            }
        }

        // Column types keep their SQL Server meaning in the declared type name (read back for COLMETADATA).
        static string CreateTable(string s)
        {
            var m = Regex.Match(s, @"^create\s+table\s+([\[\]""\w.#]+)\s*\((.*)\)[^)]*$", IC);
            if (!m.Success) throw new SqlError("Stand-in: cannot parse CREATE TABLE.", 102);
            var cols = new List<string>();
            foreach (var raw in SplitTop(m.Groups[2].Value, ','))
            {
                string c = Regex.Replace(raw.Trim(), @"\b(non)?clustered\b|\bwith\s*\([^)]*\)|\bon\s+\[?primary\]?|\bidentity\s*(\(\s*\d+\s*,\s*\d+\s*\))?", "", IC);
                var cm = Regex.Match(c, @"^([\[""]?\w+[\]""]?)\s+\[?(\w+)\]?\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?(.*)$", IC);
                if (!cm.Success || Regex.IsMatch(c, @"^(constraint|primary|unique|foreign|check)\b", IC)) { cols.Add(c); continue; }
                string rest = Regex.Replace(cm.Groups[5].Value, @"\bcollate\s+\w+", "", IC);
                string p = cm.Groups[3].Value, sc = cm.Groups[4].Success ? cm.Groups[4].Value : "0", t;
                switch (cm.Groups[2].Value.ToLowerInvariant())
                {
                    case "bit": t = "BIT_TEXT COLLATE SSBIT"; break;
                    case "datetime": case "smalldatetime": case "date": case "datetime2": case "datetimeoffset": t = "DATETIME_TEXT COLLATE SSDT"; break;
                    case "decimal": case "numeric": t = "DECIMAL_REAL(" + (p == "" ? "18" : p) + "," + sc + ")"; break;
                    case "money": t = "DECIMAL_REAL(19,4)"; break;
                    case "smallmoney": t = "DECIMAL_REAL(10,4)"; break;
                    case "float": case "real": t = "FLOAT"; break;
                    case "bigint": t = "BIGINT"; break;
                    case "int": case "smallint": case "tinyint": t = "INT"; break;
                    case "binary": case "varbinary": case "image": t = "BLOB"; break;
                    default: t = "NVARCHAR COLLATE NOCASE"; break;
                }
                cols.Add(cm.Groups[1].Value + " " + t + " " + rest.Trim());
            }
            // IF NOT EXISTS makes creating an existing table a silent no-op, unlike SQL Server,
            // which raises error 2714.
            return "CREATE TABLE IF NOT EXISTS " + Regex.Replace(m.Groups[1].Value, @"^(\[?dbo\]?\.)", "", IC) + " (" + string.Join(", ", cols) + ")";
        }

        // ---- execution ----
        void Query(string s, List<string> lits, IDictionary<string, object> prm, Result r)
        {
            using (var cmd = db.CreateCommand())
            {
                var seen = new HashSet<string>();
                foreach (Match m in Regex.Matches(s, @"(?<![@\w])@(\w+)"))
                {
                    if (!seen.Add(m.Groups[1].Value)) continue;
                    var kv = prm.FirstOrDefault(p => string.Equals(p.Key.TrimStart('@'), m.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                    if (kv.Key == null) throw new SqlError("Must declare the scalar variable \"@" + m.Groups[1].Value + "\".", 137);
                    cmd.Parameters.Add(new SqliteParameter("@" + m.Groups[1].Value, Bind(kv.Value)));
                }
                cmd.CommandText = Unmask(s, lits);
                string w = Regex.Match(s, @"^\w+").Value.ToLowerInvariant();
                r.Cmd = w == "insert" ? (byte)0xC3 : w == "delete" ? (byte)0xC4 : w == "update" ? (byte)0xC5 : (byte)0xC1;
                using (var rd = cmd.ExecuteReader())
                {
                    if (rd.FieldCount == 0) { r.Count = w == "insert" || w == "update" || w == "delete" ? rd.RecordsAffected : -1; if (r.Count >= 0) lastCount = r.Count; return; }
                    int n = rd.FieldCount;
                    var decl = new string[n];
                    r.Cols = new Column[n];
                    for (int i = 0; i < n; i++) { r.Cols[i] = new Column { Name = rd.GetName(i) }; decl[i] = (rd.GetDataTypeName(i) ?? "").ToUpperInvariant(); }
                    var rows = new List<object[]>();
                    while (rd.Read())
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++) { try { row[i] = rd.IsDBNull(i) ? null : rd.GetValue(i); } catch { row[i] = rd.GetString(i); } }
                        rows.Add(row);
                    }
                    for (int i = 0; i < n; i++) Shape(r.Cols[i], decl[i], rows, i);
                    r.Rows = rows; r.Count = lastCount = rows.Count;
                }
            }
        }

        // Picks the SQL Server type of a result column and converts its values to it.
        static void Shape(Column c, string d, List<object[]> rows, int i)
        {
            var pm = Regex.Match(d, @"^DECIMAL_REAL\((\d+),(\d+)\)");
            if (d.StartsWith("BIT_TEXT")) c.Kind = Kind.Bit;
            else if (d.StartsWith("DATETIME_TEXT")) c.Kind = Kind.DateTime;
            else if (pm.Success) { c.Kind = Kind.Decimal; c.Prec = byte.Parse(pm.Groups[1].Value); c.Scale = byte.Parse(pm.Groups[2].Value); }
            else if (d.Contains("BIGINT")) c.Kind = Kind.BigInt;
            else if (d.Contains("INT")) c.Kind = Kind.Int;
            else if (d.Contains("FLOA") || d.Contains("REAL") || d.Contains("DOUB")) c.Kind = Kind.Float;
            else if (d != "") c.Kind = Kind.Text;
            else
            {
                var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
                if (vals.Count > 0 && vals.All(v => v is long || v is int)) c.Kind = vals.All(v => Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue) ? Kind.Int : Kind.BigInt;
                else if (vals.Count > 0 && vals.All(v => v is long || v is int || v is double)) c.Kind = Kind.Float;
                else c.Kind = Kind.Text;
            }
            foreach (var r in rows)
            {
                object v = r[i];
                if (v == null) continue;
                switch (c.Kind)
                {
                    case Kind.Bit: r[i] = ToBool(v); break;
                    case Kind.DateTime: r[i] = ParseDt(v); break;
                    case Kind.Decimal: r[i] = Math.Round(Convert.ToDecimal(v, Inv), c.Scale, MidpointRounding.AwayFromZero); break;
                    case Kind.Int: r[i] = Convert.ToInt32(v, Inv); break;
                    case Kind.BigInt: r[i] = Convert.ToInt64(v, Inv); break;
                    case Kind.Float: r[i] = Convert.ToDouble(v, Inv); break;
                    default: var s = v is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(v, Inv); r[i] = s; if (s.Length > 4000) c.Max = true; break;
                }
            }
        }

        static object Bind(object v)
        {
            if (v is DateTime d) return Canon(d);
            if (v is bool b) return b ? 1L : 0L;
            if (v is decimal m) return (double)m;
            if (v is Guid || v is TimeSpan) return v.ToString();
            return v;
        }

        // ---- procedures: the body is stored; exec substitutes the arguments as literals ----
        void DefineProc(string m, List<string> lits)
        {
            var p = Regex.Match(m, @"^\s*(?:create|alter)\s+proc(?:edure)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bas\b(.*)$", IC);
            if (!p.Success) throw new SqlError("Stand-in: cannot parse CREATE PROCEDURE.", 102);
            string prm = p.Groups[2].Value.Trim(), body = p.Groups[3].Value.Trim();
            if (prm.StartsWith("(") && prm.EndsWith(")")) prm = prm.Substring(1, prm.Length - 2);
            var be = Regex.Match(body, @"^begin\b(?!\s+tran)(.*)\bend\s*;?\s*$", IC);
            if (be.Success) body = be.Groups[1].Value;
            using (var c = db.CreateCommand())
            {
                // INSERT OR REPLACE lets CREATE PROCEDURE overwrite an existing procedure and lets
                // ALTER PROCEDURE create a missing one. SQL Server raises an error in both cases.
                c.CommandText = "INSERT OR REPLACE INTO ss_procs(name, params, body) VALUES (@n, @p, @b)";
                c.Parameters.Add(new SqliteParameter("@n", p.Groups[1].Value));
                c.Parameters.Add(new SqliteParameter("@p", Unmask(prm, lits)));
                c.Parameters.Add(new SqliteParameter("@b", Unmask(body, lits)));
                c.ExecuteNonQuery();
            }
        }

        static readonly object DefaultArg = new object();

        void Exec(string s, List<string> lits, IDictionary<string, object> prm, List<Result> res)
        {
            var m = Regex.Match(s, @"^exec(?:ute)?\s+(?:@\w+\s*=\s*)?(?:\[?dbo\]?\.)?\[?(\w+)\]?\s*(.*)$", IC);
            if (!m.Success) throw new SqlError("Stand-in: cannot parse EXEC.", 102);
            var args = new List<KeyValuePair<string, object>>();
            if (m.Groups[2].Value.Trim().Length > 0)
                foreach (var a in SplitTop(m.Groups[2].Value, ','))
                {
                    var nm = Regex.Match(a.Trim(), @"^@(\w+)\s*=\s*(.*)$", IC);
                    args.Add(nm.Success ? new KeyValuePair<string, object>(nm.Groups[1].Value, Arg(nm.Groups[2].Value, lits, prm))
                                        : new KeyValuePair<string, object>(null, Arg(a, lits, prm)));
                }
            CallProc(m.Groups[1].Value, args, res);
        }

        static object Arg(string a, List<string> lits, IDictionary<string, object> prm)
        {
            a = a.Trim();
            var m = Regex.Match(a, @"^[Nn]?\u0001(\d+)\u0002$");
            if (m.Success) return lits[int.Parse(m.Groups[1].Value)];
            if (Regex.IsMatch(a, @"^null$", IC)) return null;
            if (Regex.IsMatch(a, @"^default$", IC)) return DefaultArg;
            if (Regex.IsMatch(a, @"^[-+]?\d+$")) return long.Parse(a, Inv);
            if (Regex.IsMatch(a, @"^[-+]?\d*\.\d+$")) return decimal.Parse(a, Inv);
            if (a.StartsWith("@"))
            {
                var kv = prm.FirstOrDefault(p => string.Equals(p.Key.TrimStart('@'), a.Substring(1), StringComparison.OrdinalIgnoreCase));
                if (kv.Key == null) throw new SqlError("Must declare the scalar variable \"" + a + "\".", 137);
                return kv.Value;
            }
            throw new SqlError("Stand-in: unsupported procedure argument " + a, 102);
        }

        void CallProc(string name, List<KeyValuePair<string, object>> args, List<Result> res)
        {
            string prms = null, body = null;
            using (var c = db.CreateCommand())
            {
                c.CommandText = "SELECT params, body FROM ss_procs WHERE name = @n";
                c.Parameters.Add(new SqliteParameter("@n", name));
                using (var rd = c.ExecuteReader()) if (rd.Read()) { prms = rd.GetString(0); body = rd.GetString(1); }
            }
            if (body == null) throw new SqlError("Could not find stored procedure '" + name + "'.", 2812);
            var plits = new List<string>();
            string pm = Mask(prms, plits);
            var vals = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var defs = pm.Trim().Length == 0 ? new List<string>() : SplitTop(pm, ',');
            for (int i = 0; i < defs.Count; i++)
            {
                // OUTPUT is matched and discarded: the body sees the value only as a literal and
                // nothing is written back to the caller, unlike SQL Server, which returns OUTPUT
                // parameter values.
                var d = Regex.Match(defs[i].Trim(), @"^@(\w+)\s+[^=]*?(?:=\s*(.+?))?(?:\s+out(?:put)?)?\s*$", IC);
                string pn = d.Groups[1].Value;
                object v = DefaultArg;
                var named = args.FirstOrDefault(a => string.Equals(a.Key?.TrimStart('@'), pn, StringComparison.OrdinalIgnoreCase));
                if (named.Key != null) v = named.Value;
                else if (i < args.Count && args[i].Key == null) v = args[i].Value;
                if (v == DefaultArg)
                {
                    if (!d.Groups[2].Success) throw new SqlError("Procedure or function '" + name + "' expects parameter '@" + pn + "', which was not supplied.", 201);
                    v = Arg(d.Groups[2].Value, plits, new Dictionary<string, object>());
                }
                vals[pn] = v;
            }
            if (args.Count(a => a.Key == null) > defs.Count) throw new SqlError("Procedure or function " + name + " has too many arguments specified.", 8144);
            var blits = new List<string>();
            string bm = Regex.Replace(Mask(body, blits), @"(?<![@\w])@(\w+)", x => vals.TryGetValue(x.Groups[1].Value, out var v) ? Lit(v) : x.Value);
            RunBatch(Unmask(bm, blits), new Dictionary<string, object>(), res);
        }

        static string Lit(object v)
        {
            if (v == null) return "NULL";
            if (v is bool b) return b ? "1" : "0";
            if (v is DateTime d) return "'" + Canon(d) + "'";
            if (v is string s) return "'" + s.Replace("'", "''") + "'";
            if (v is IFormattable f) return f.ToString(null, Inv);
            return "'" + v.ToString().Replace("'", "''") + "'";
        }

        // ---- lexing helpers ----
        // Replaces each string literal by \u0001n\u0002 (n = index in lits) and drops comments.
        public static string Mask(string sql, List<string> lits)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i], n = i + 1 < sql.Length ? sql[i + 1] : '\0';
                if (c == '\'')
                {
                    var v = new StringBuilder(); int j = i + 1;
                    for (; j < sql.Length; j++)
                    {
                        if (sql[j] != '\'') { v.Append(sql[j]); continue; }
                        if (j + 1 < sql.Length && sql[j + 1] == '\'') { v.Append('\''); j++; continue; }
                        break;
                    }
                    lits.Add(v.ToString()); sb.Append('\u0001').Append(lits.Count - 1).Append('\u0002'); i = j;
                }
                else if (c == '-' && n == '-') { while (i < sql.Length && sql[i] != '\n') i++; sb.Append('\n'); }
                else if (c == '/' && n == '*') { int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? sql.Length : e + 1; sb.Append(' '); }
                else if (c == '[' || c == '"')
                {
                    int e = sql.IndexOf(c == '[' ? ']' : '"', i + 1);
                    if (e < 0) e = sql.Length - 1;
                    sb.Append(sql, i, e - i + 1); i = e;
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        static string Unmask(string s, List<string> lits) =>
            Regex.Replace(s, "\u0001(\\d+)\u0002", m => "'" + lits[int.Parse(m.Groups[1].Value)].Replace("'", "''") + "'");

        static List<string> SplitTop(string s, char sep)
        {
            var parts = new List<string>(); int depth = 0, last = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')') depth--;
                else if (s[i] == sep && depth == 0) { parts.Add(s.Substring(last, i - last)); last = i + 1; }
            }
            parts.Add(s.Substring(last));
            return parts;
        }

        // ---- value conversions shared with the SQLite functions ----
        static readonly string[] DtFormats = {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss",
            "yyyyMMdd", "yyyyMMdd HH:mm:ss", "dd/MMM/yyyy", "d/MMM/yyyy", "dd/MMM/yyyy HH:mm:ss", "dd-MMM-yyyy", "d-MMM-yyyy", "dd MMM yyyy", "d MMM yyyy",
            "dd MMM yyyy HH:mm:ss", "yyyy-MMM-dd", "yyyy/MM/dd", "MMM d yyyy", "MMM d yyyy h:mmtt", "M/d/yyyy", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt", "M-d-yyyy" };

        public static DateTime? ParseDt(object o)
        {
            if (o == null) return null;
            if (o is DateTime dt) return dt;
            string s = Convert.ToString(o, Inv).Trim();
            if (s == "") return new DateTime(1900, 1, 1);
            // A string in none of these formats gives NULL, while SQL Server raises a conversion
            // error.
            return DateTime.TryParseExact(s, DtFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out var d) ? d : (DateTime?)null;
        }

        /// <summary>
        /// Milliseconds are kept exactly, whereas SQL Server's datetime rounds them to increments
        /// of .000, .003 or .007 seconds.
        /// </summary>
        public static string Canon(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

        public static bool ToBool(object v)
        {
            string s = Convert.ToString(v, Inv).Trim().ToLowerInvariant();
            return s == "true" || (double.TryParse(s, NumberStyles.Float, Inv, out var d) && d != 0);
        }

        public static string Num(object v, int scale)
        {
            if (v == null) return null;
            if (!decimal.TryParse(Convert.ToString(v, Inv), NumberStyles.Float, Inv, out var d)) throw new SqlError("Error converting data type varchar to numeric.", 8114);
            return Math.Round(d, scale, MidpointRounding.AwayFromZero).ToString("F" + scale, Inv);
        }

        static readonly Dictionary<int, string> Styles = new Dictionary<int, string> {
            { 0, "MMM d yyyy h:mmtt" }, { 100, "MMM d yyyy h:mmtt" }, { 101, "MM/dd/yyyy" }, { 103, "dd/MM/yyyy" }, { 105, "dd-MM-yyyy" },
            { 106, "dd MMM yyyy" }, { 108, "HH:mm:ss" }, { 111, "yyyy/MM/dd" }, { 112, "yyyyMMdd" }, { 113, "dd MMM yyyy HH:mm:ss:fff" },
            { 120, "yyyy-MM-dd HH:mm:ss" }, { 121, "yyyy-MM-dd HH:mm:ss.fff" }, { 23, "yyyy-MM-dd" }, { 126, "yyyy-MM-ddTHH:mm:ss.fff" } };

        // CONVERT(type, v, style). Note: CHAR(n) results are not blank-padded.
        public static object ConvertTo(string type, object v, object style)
        {
            if (v == null || v is DBNull) return null;
            var t = Regex.Match(type.ToLowerInvariant(), @"^\[?(\w+)\]?\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?");
            string b = t.Groups[1].Value;
            int st = style == null || style is DBNull ? -1 : Convert.ToInt32(style, Inv);
            if (b.Contains("char") || b.Contains("text"))
            {
                string s = Convert.ToString(v, Inv);
                DateTime? d;
                if (st >= 0 && Styles.ContainsKey(st) && (d = ParseDt(v)) != null) s = d.Value.ToString(Styles[st], Inv);
                int n = !t.Groups[2].Success ? 30 : t.Groups[2].Value == "max" ? int.MaxValue : int.Parse(t.Groups[2].Value, Inv);
                return s.Length > n ? s.Substring(0, n) : s;
            }
            if (b.StartsWith("date") || b == "smalldatetime")
            {
                DateTime? d = (st == 103 || st == 105) && DateTime.TryParseExact(Convert.ToString(v, Inv).Trim(), new[] { "dd/MM/yyyy", "dd-MM-yyyy", "d/M/yyyy" }, Inv, DateTimeStyles.None, out var x) ? x : ParseDt(v);
                return d == null ? null : Canon(d.Value);
            }
            if (b == "numeric" || b == "decimal") return Num(v, t.Groups[3].Success ? int.Parse(t.Groups[3].Value) : 0);
            // A string such as '1.5' converts to 1 here, while SQL Server's CONVERT to int raises
            // a conversion error. For bit, values other than 0 and 1 pass through unchanged.
            if (b.Contains("int") || b == "bit") return (long)Convert.ToDouble(v, Inv);
            if (b == "float" || b == "real") return Convert.ToDouble(v, Inv);
            return v;
        }
    }

    // ---- SQLite collations and functions ----
    [SqliteFunction(Name = "SSDT", FuncType = FunctionType.Collation)]
    public class SsDt : SqliteFunction
    {
        public override int Compare(string a, string b)
        {
            var x = Session.ParseDt(a); var y = Session.ParseDt(b);
            return x != null && y != null ? x.Value.CompareTo(y.Value) : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    [SqliteFunction(Name = "SSBIT", FuncType = FunctionType.Collation)]
    public class SsBit : SqliteFunction
    {
        static string N(string s)
        {
            s = s.Trim().ToLowerInvariant();
            return s == "true" ? "1" : s == "false" ? "0" : double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (d != 0 ? "1" : "0") : s;
        }
        public override int Compare(string a, string b) => string.CompareOrdinal(N(a), N(b));
    }

    [SqliteFunction(Name = "ss_now", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class FNow : SqliteFunction { public override object Invoke(object[] a) => Session.Canon(DateTime.Now); }

    [SqliteFunction(Name = "ss_dateadd", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class FDateAdd : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            var d = Session.ParseDt(a[0] is DBNull ? null : a[0]);
            return d == null ? null : Session.Canon(d.Value.AddDays(Convert.ToDouble(a[1], Session.Inv)));
        }
    }

    [SqliteFunction(Name = "ss_dt", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class FDt : SqliteFunction
    {
        public override object Invoke(object[] a) { var d = Session.ParseDt(a[0] is DBNull ? null : a[0]); return d == null ? null : Session.Canon(d.Value); }
    }

    [SqliteFunction(Name = "ss_num", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class FNum : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            // Any failure, such as a non-numeric string, yields NULL instead of SQL Server's error
            // 8114. The declared precision never reaches this function, so no overflow error is
            // raised.
            try { return a[0] is DBNull ? null : Session.Num(a[0], Convert.ToInt32(a[1])); } catch { return null; }
        }
    }

    [SqliteFunction(Name = "ss_convert", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class FConvert : SqliteFunction
    {
        /// <summary>
        /// A conversion failure yields NULL rather than the error SQL Server's CONVERT raises.
        /// </summary>
        public override object Invoke(object[] a) { try { return Session.ConvertTo(Convert.ToString(a[0]), a[1], a[2]); } catch { return null; } }
    }

    [SqliteFunction(Name = "ss_object_id", Arguments = -1, FuncType = FunctionType.Scalar)]
    public class FObjectId : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            // The lower-cased last part of the name comes back as text even for objects that do
            // not exist, whereas SQL Server's OBJECT_ID returns an integer id, or NULL for an
            // unknown name.
            if (a.Length == 0 || a[0] is DBNull) return null;
            var parts = Convert.ToString(a[0]).Replace("[", "").Replace("]", "").Split('.');
            return parts[parts.Length - 1].Trim().ToLowerInvariant();
        }
    }
}
