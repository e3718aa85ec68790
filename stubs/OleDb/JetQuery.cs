// Stand-in for the Jet OLE DB text driver used off Windows (see OleDb.cs); not part of the product.
// Reads one text table as its schema.ini section describes (Format, ColNameHeader, ColN=name type
// [Width n], MaxScanRows, CharacterSet, DateTimeFormat; no section: CSV, header row, guessed types)
// and runs the Jet SQL subset TextToDataTable sends: SELECT expr [AS name], ... | * FROM [file]
// [WHERE cond]; ltrim rtrim trim iif format date now, 'text', numbers, + - &, = <> < > <= >=,
// IS [NOT] NULL, AND OR NOT, parentheses.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace System.Data.OleDb
{
    /// <summary>
    /// Evaluates the query in a fixed order. It finds the FROM table first and loads it into column
    /// names, column types and converted rows. It then parses the SELECT list and the optional
    /// WHERE condition by recursive descent into closures over one row array. Last, it runs the
    /// condition on each row and fills Names, Types and Rows with the converted values of the rows
    /// that pass.
    /// </summary>
    internal sealed class JetQuery
    {
        public readonly List<string> Names = new List<string>();
        public readonly List<Type> Types = new List<Type>();
        public readonly List<object[]> Rows = new List<object[]>();

        sealed class Node { public Func<object[], object> Ev; public Type T; public string Col; }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture, Cur = CultureInfo.CurrentCulture;
        static readonly string[] DateFormats = { "dd/MM/yyyy", "d/M/yyyy", "dd/MMM/yyyy", "d/MMM/yyyy", "dd-MM-yyyy",
            "dd-MMM-yyyy", "d-MMM-yyyy", "yyyy-MM-dd", "yyyy/MM/dd", "dd/MM/yy", "dd-MMM-yy", "dd/MM/yyyy HH:mm:ss",
            "dd/MM/yyyy H:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss" };
        string[] cn; Type[] ct; List<object[]> data; string dateFmt;
        readonly List<string> tk; int p;

        public JetQuery(string sql, OleDbConnection con)
        {
            tk = Tokenize(sql);
            int f = tk.FindIndex(t => Is(t, "FROM"));
            if (f < 0 || f + 1 >= tk.Count) throw Err("Syntax error in FROM clause.");
            Load(con.Dir, Name(tk[f + 1]), con.Ext);
            Expect("SELECT");
            var items = new List<Node>();
            void Add(Node n, string name) { items.Add(n); Names.Add(name); Types.Add(n.T); }
            do
            {
                if (p < tk.Count && tk[p] == "*")
                {
                    p++;
                    for (int i = 0; i < cn.Length; i++) { int k = i; Add(new Node { T = ct[k], Col = cn[k], Ev = r => r[k] }, cn[k]); }
                    continue;
                }
                Node n = Expr();
                Add(n, Kw("AS") ? Name(tk[p++]) : n.Col ?? "Expr" + (1000 + Names.Count));
            } while (Kw(","));
            Expect("FROM"); p++;
            Node w = Kw("WHERE") ? Expr() : null;
            // Any clause after WHERE, such as ORDER BY or GROUP BY, throws a syntax error here,
            // unlike Jet, which accepts them.
            if (p < tk.Count) throw Err("Syntax error in query near '" + tk[p] + "'.");
            foreach (object[] r in data)
                if (w == null || Truth(w.Ev(r))) Rows.Add(items.Select((n, i) => Fit(n.Ev(r), Types[i])).ToArray());
        }

        static Exception Err(string m) => new InvalidOperationException(m);
        static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        static bool IsNull(object v) => v == null || v is DBNull;
        static string Name(string t) => t.StartsWith("[") ? t.Substring(1, t.Length - 2) : t;
        bool Kw(string k) { if (p < tk.Count && Is(tk[p], k)) { p++; return true; } return false; }
        void Expect(string k) { if (!Kw(k)) throw Err("Syntax error: expected " + k + (p < tk.Count ? " near '" + tk[p] + "'." : " at end.")); }

        static List<string> Tokenize(string s)
        {
            var r = new List<string>();
            for (int i = 0, j; i < s.Length; i = j)
            {
                char c = s[i];
                j = i + 1;
                if (char.IsWhiteSpace(c)) continue;
                if (c == '\'')
                {
                    var sb = new StringBuilder("'");
                    for (; ; j++)
                    {
                        if (j >= s.Length) throw Err("Syntax error in string in query expression.");
                        if (s[j] != '\'') sb.Append(s[j]);
                        else if (j + 1 < s.Length && s[j + 1] == '\'') sb.Append(s[j++]);
                        else { j++; break; }
                    }
                    r.Add(sb.ToString()); continue;
                }
                if (c == '[') { j = s.IndexOf(']', i) + 1; if (j == 0) throw Err("Missing ] in query."); }
                else if (char.IsLetterOrDigit(c) || c == '_')
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || "_.#".IndexOf(s[j]) >= 0)) j++;
                else if ((c == '<' || c == '>') && j < s.Length && (s[j] == '=' || s[j] == '>')) j++;
                r.Add(s.Substring(i, j - i));
            }
            return r;
        }

        static Node Bool(Func<object[], object> e) => new Node { T = typeof(bool), Ev = e };
        static Node Text(Func<object[], object> e) => new Node { T = typeof(string), Ev = e };

        Node Expr(bool or = true)
        {
            Node a = or ? Expr(false) : NotX();
            while (Kw(or ? "OR" : "AND"))
            {
                Node x = a, y = or ? Expr(false) : NotX();
                a = Bool(r => or ? Truth(x.Ev(r)) || Truth(y.Ev(r)) : Truth(x.Ev(r)) && Truth(y.Ev(r)));
            }
            return a;
        }

        Node NotX()
        {
            if (!Kw("NOT")) return Cmp();
            Node x = NotX();
            return Bool(r => !Truth(x.Ev(r)));
        }

        Node Cmp()
        {
            Node a = Sum();
            if (Kw("IS")) { bool not = Kw("NOT"); Expect("NULL"); return Bool(r => IsNull(a.Ev(r)) != not); }
            string op = p < tk.Count ? tk[p] : "";
            if (Array.IndexOf(new[] { "=", "<>", "<", ">", "<=", ">=" }, op) < 0) return a;
            p++;
            Node b = Sum();
            return Bool(r =>
            {
                object u = a.Ev(r), v = b.Ev(r);
                if (IsNull(u) || IsNull(v)) return DBNull.Value;
                int c = u is string || v is string ? string.Compare(Str(u), Str(v), Inv, CompareOptions.IgnoreCase) : ToD(u).CompareTo(ToD(v));
                return op == "=" ? c == 0 : op == "<>" ? c != 0 : op == "<" ? c < 0 : op == ">" ? c > 0 : op == "<=" ? c <= 0 : c >= 0;
            });
        }

        Node Sum()
        {
            Node a = Prim();
            // Only + - & are binary operators here. Jet also has * / \ and Mod; here they end the
            // expression and the query then fails as a syntax error.
            while (p < tk.Count && (tk[p] == "+" || tk[p] == "-" || tk[p] == "&"))
            {
                string op = tk[p++];
                Node x = a, y = Prim();
                bool str = op == "&" || op == "+" && (x.T == typeof(string) || y.T == typeof(string));
                a = new Node
                {
                    T = str ? typeof(string) : typeof(double),
                    Ev = r =>
                    {
                        object u = x.Ev(r), v = y.Ev(r);
                        if (op == "&") return Str(u) + Str(v);
                        if (IsNull(u) || IsNull(v)) return DBNull.Value;
                        if (op == "+" && (u is string || v is string)) return Str(u) + Str(v);
                        return op == "+" ? ToD(u) + ToD(v) : ToD(u) - ToD(v);
                    }
                };
            }
            return a;
        }

        Node Prim()
        {
            if (p >= tk.Count) throw Err("Syntax error: incomplete query expression.");
            string t = tk[p++];
            if (t == "(") { Node e = Expr(); Expect(")"); return e; }
            if (t[0] == '\'') { object s = t.Substring(1); return Text(r => s); }
            if (char.IsDigit(t[0])) { object d = double.Parse(t, Inv); return new Node { T = typeof(double), Ev = r => d }; }
            if (Is(t, "NULL")) return Text(r => DBNull.Value);
            if (t[0] != '[' && p < tk.Count && tk[p] == "(")
            {
                p++;
                var a = new List<Node>();
                if (!Kw(")")) { do a.Add(Expr()); while (Kw(",")); Expect(")"); }
                return Fn(t, a);
            }
            string n = Name(t);
            int i = Array.FindIndex(cn, c => Is(c, n));
            if (i < 0) throw Err("No value given for one or more required parameters.");
            return new Node { T = ct[i], Col = cn[i], Ev = r => r[i] };
        }

        Node Fn(string f, List<Node> a)
        {
            Func<object[], object> A(int k) => k < a.Count ? a[k].Ev : throw Err("Wrong number of arguments used with function '" + f + "' in query expression.");
            switch (f.ToLowerInvariant())
            {
                case "ltrim": { var x = A(0); return Text(r => Map(x(r), s => s.TrimStart(' '))); }
                case "rtrim": { var x = A(0); return Text(r => Map(x(r), s => s.TrimEnd(' '))); }
                case "trim": { var x = A(0); return Text(r => Map(x(r), s => s.Trim(' '))); }
                case "format": { var x = A(0); var g = A(1); return Text(r => Format(x(r), Str(g(r)))); }
                case "iif": { var c = A(0); var y = A(1); var n = A(2); return new Node { T = a[1].T, Ev = r => Truth(c(r)) ? y(r) : n(r) }; }
                case "date": return new Node { T = typeof(DateTime), Ev = r => DateTime.Today };
                case "now": return new Node { T = typeof(DateTime), Ev = r => DateTime.Now };
            }
            // Functions other than the seven in the switch throw here, unlike Jet, which also
            // evaluates functions such as Left, Mid, UCase and Val.
            throw Err("Undefined function '" + f + "' in expression.");
        }

        static object Map(object v, Func<string, string> f) => IsNull(v) ? DBNull.Value : (object)f(Str(v));
        static bool Truth(object v) => v is bool b ? b : !IsNull(v) && !(v is string) && ToD(v) != 0;
        static double ToD(object v) => v is DateTime d ? d.ToOADate() : v is bool b ? (b ? -1 : 0) : Convert.ToDouble(v, Cur);

        static string Str(object v) =>
            IsNull(v) ? "" : v is DateTime d ? (d.TimeOfDay == TimeSpan.Zero ? d.ToShortDateString() : d.ToString()) : Convert.ToString(v, Cur);

        static object Fit(object v, Type t)
        {
            if (IsNull(v)) return DBNull.Value;
            if (t == typeof(string)) return Str(v);
            try { return Convert.ChangeType(v, t, Inv); } catch { return DBNull.Value; }
        }

        /// <summary>VBA Format: a text argument that reads as a date or number is converted first.</summary>
        object Format(object v, string f)
        {
            if (IsNull(v)) return DBNull.Value;
            bool datePattern = f.IndexOfAny("dDmMyYhHnNsS".ToCharArray()) >= 0;
            if (v is string s)
            {
                if (ParseDate(s, dateFmt, out DateTime d)) v = d;
                else if (double.TryParse(s, NumberStyles.Float, Cur, out double n)) v = n;
                else return s;
            }
            if (v is DateTime dt) return datePattern ? dt.ToString(NetFmt(f), Inv) : Str(dt);
            if (v is bool) return Str(v);
            double x = ToD(v);
            return datePattern ? DateTime.FromOADate(x).ToString(NetFmt(f), Inv) : x.ToString(f, Cur);
        }

        /// <summary>VBA/Jet date pattern to .NET: m is month unless it follows h; n is minute.</summary>
        static string NetFmt(string f)
        {
            var sb = new StringBuilder();
            bool hour = false;
            for (int i = 0, n; i < f.Length; i += n)
            {
                char c = f[i], l = char.ToLowerInvariant(c);
                for (n = 1; i + n < f.Length && char.ToLowerInvariant(f[i + n]) == l;) n++;
                if (l == 'y') sb.Append(n > 2 ? "yyyy" : "yy");
                else if (l == 'm' && !(hour && n < 3)) sb.Append('M', Math.Min(n, 4));
                else if ("dmnhs".IndexOf(l) >= 0) sb.Append(l == 'n' ? 'm' : l == 'h' ? 'H' : l, Math.Min(n, l == 'd' ? 4 : 2));
                else for (int k = 0; k < n; k++) sb.Append('\\').Append(c);
                if (l == 'h') hour = true; else if (char.IsLetter(c)) hour = false;
            }
            return sb.Length == 1 ? "%" + sb : sb.ToString();
        }

        static bool ParseDate(string s, string fmt, out DateTime d) => DateTime.TryParseExact(s.Trim(),
            fmt == null ? DateFormats : new[] { fmt }.Concat(DateFormats).ToArray(), Inv, DateTimeStyles.AllowWhiteSpaces, out d);

        // ---- the text table ----

        void Load(string dir, string file, Dictionary<string, string> ext)
        {
            string path = Path.Combine(dir, file);
            if (!File.Exists(path)) throw Err("The Microsoft Jet database engine could not find the object '" + file + "'.");
            var s = Section(dir, file);
            string G(string k, string xk, string d) => s.TryGetValue(k, out string v) || ext.TryGetValue(xk, out v) ? v.Trim() : d;
            string fmt = G("Format", "FMT", "CSVDelimited"), h;
            bool hdr = Is(G("ColNameHeader", "HDR", "Yes"), "True") || Is(G("ColNameHeader", "HDR", "Yes"), "Yes");
            int scan = int.TryParse(G("MaxScanRows", "MaxScanRows", "25"), out int m) ? m : 25;
            dateFmt = s.TryGetValue("DateTimeFormat", out h) ? NetFmt(h.Trim()) : null;
            bool fixedLen = Is(fmt, "FixedLength");
            char sep = Is(fmt, "TabDelimited") ? '\t' : fmt.StartsWith("Delimited(", StringComparison.OrdinalIgnoreCase) && fmt.Length > 11 ? fmt[10] : ',';

            var names = new List<string>();
            var types = new List<Type>();
            var widths = new List<int>();
            for (int i = 1; s.TryGetValue("Col" + i, out h); i++)
            {
                string v = h.Trim(), nm = null;
                if (v.StartsWith("\"") || v.StartsWith("["))
                {
                    int e = v.IndexOf(v[0] == '"' ? '"' : ']', 1);
                    nm = v.Substring(1, e - 1); v = v.Substring(e + 1);
                }
                var w = v.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (nm == null) { nm = w[0]; w.RemoveAt(0); }
                int wi = w.FindIndex(x => Is(x, "Width"));
                names.Add(nm);
                types.Add(w.Count > 0 ? MapType(w[0]) : typeof(string));
                widths.Add(wi >= 0 && wi + 1 < w.Count ? int.Parse(w[wi + 1]) : 255);
            }

            var raw = new List<List<string>>();
            using (var rd = new StreamReader(path, Enc(G("CharacterSet", "CharacterSet", "ANSI")), true))
                for (string l; (l = rd.ReadLine()) != null;)
                    if (l.Length > 0) raw.Add(fixedLen ? Cut(l, widths) : Split(l, sep));
            if (hdr && raw.Count > 0)
            {
                if (names.Count == 0) names.AddRange(raw[0]);
                raw.RemoveAt(0);
            }
            if (types.Count == 0)
            {
                int n = Math.Max(names.Count, raw.Count == 0 ? 0 : raw.Max(r => r.Count));
                var sample = raw.Take(scan <= 0 ? int.MaxValue : scan).ToList();
                for (int i = 0; i < n; i++)
                {
                    if (i >= names.Count) names.Add(null);
                    if (string.IsNullOrWhiteSpace(names[i])) names[i] = "F" + (i + 1);
                    types.Add(Guess(sample.Select(r => i < r.Count ? r[i] : null).Where(x => !string.IsNullOrEmpty(x)).ToList()));
                }
            }
            cn = names.ToArray();
            ct = types.ToArray();
            data = raw.Select(r => cn.Select((c, i) => Conv(i < r.Count ? r[i] : null, ct[i])).ToArray()).ToList();
        }

        /// <summary>The [file] section of schema.ini. The project writes dir + "\schema.ini", which
        /// without MONO_IOMAP is a file of that literal name beside the folder.</summary>
        static Dictionary<string, string> Section(string dir, string file)
        {
            var s = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string ini = new[] { Path.Combine(dir, "schema.ini"), dir + "\\schema.ini" }.FirstOrDefault(File.Exists);
            bool mine = false;
            foreach (string raw in ini == null ? new string[0] : File.ReadAllLines(ini))
            {
                string l = raw.Trim();
                int i = l.IndexOf('=');
                if (l.StartsWith("[")) { if (mine) break; mine = Is(l.Substring(1, Math.Max(0, l.IndexOf(']') - 1)), file); }
                else if (mine && i > 0) s[l.Substring(0, i).Trim()] = l.Substring(i + 1).Trim();
            }
            return s;
        }

        static Encoding Enc(string c)
        {
            try { return Is(c, "UNICODE") ? Encoding.Unicode : Is(c, "OEM") ? Encoding.GetEncoding(437) : int.TryParse(c, out int cp) ? Encoding.GetEncoding(cp) : Encoding.Default; }
            catch { return Encoding.Default; }
        }

        static Type MapType(string t)
        {
            switch (t.ToLowerInvariant())
            {
                case "bit": return typeof(bool);
                case "byte": return typeof(byte);
                case "short": return typeof(short);
                case "long": case "integer": return typeof(int);
                case "currency": case "decimal": return typeof(decimal);
                case "single": return typeof(float);
                case "double": case "float": return typeof(double);
                case "datetime": case "date": return typeof(DateTime);
                default: return typeof(string);
            }
        }

        Type Guess(List<string> v) =>
            v.Count == 0 ? typeof(string)
            : v.All(x => int.TryParse(x, NumberStyles.Integer, Inv, out _)) ? typeof(int)
            : v.All(x => double.TryParse(x, NumberStyles.Float, Inv, out _)) ? typeof(double)
            : v.All(x => ParseDate(x, dateFmt, out _)) ? typeof(DateTime) : typeof(string);

        /// <summary>Empty or unreadable values are Null, as Jet gives them.</summary>
        object Conv(string s, Type t)
        {
            if (string.IsNullOrEmpty(s)) return DBNull.Value;
            if (t == typeof(string)) return s;
            if (t == typeof(DateTime)) return ParseDate(s, dateFmt, out DateTime d) ? d : (object)DBNull.Value;
            s = s.Trim();
            if (t == typeof(bool)) return Is(s, "True") || Is(s, "Yes") || s == "1" || s == "-1";
            if (!double.TryParse(s, NumberStyles.Any, Inv, out double x)) return DBNull.Value;
            try { return Convert.ChangeType(x, t, Inv); } catch { return DBNull.Value; }
        }

        /// <summary>Fixed-width fields; a field of spaces only is Null.</summary>
        static List<string> Cut(string l, List<int> widths)
        {
            var r = new List<string>();
            int o = 0;
            foreach (int w in widths) { r.Add(o < l.Length ? l.Substring(o, Math.Min(w, l.Length - o)).Trim(' ') : null); o += w; }
            return r;
        }

        /// <summary>Delimited fields: "..." quoted ("" inside is a quote) kept as is; unquoted ones
        /// lose surrounding spaces.</summary>
        static List<string> Split(string l, char sep)
        {
            var r = new List<string>();
            for (int i = 0; ; i++)
            {
                var sb = new StringBuilder();
                int j = i;
                while (j < l.Length && l[j] == ' ' && sep != ' ') j++;
                if (j < l.Length && l[j] == '"')
                {
                    for (i = j + 1; i < l.Length; i++)
                    {
                        if (l[i] != '"') sb.Append(l[i]);
                        else if (i + 1 < l.Length && l[i + 1] == '"') sb.Append(l[i++]);
                        else { i++; break; }
                    }
                    while (i < l.Length && l[i] != sep) i++;
                    r.Add(sb.ToString());
                }
                else
                {
                    while (i < l.Length && l[i] != sep) sb.Append(l[i++]);
                    r.Add(sb.ToString().Trim(' '));
                }
                if (i >= l.Length) return r;
            }
        }
    }
}
