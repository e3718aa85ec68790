// Stand-in for Microsoft SQL Server for local runs and tests; not part of the product.
// A TDS 7.x listener on 127.0.0.1 for System.Data.SqlClient and FreeTDS ODBC; work goes to Engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Imitates a SQL Server endpoint. Main reads its options and feeds each script file to a
    /// Session in batches split on lines holding only GO, stopping with exit code 1 at the first
    /// error. It then accepts loopback TCP connections and serves each with a Tds on its own
    /// background thread. Tds reads whole messages and hands SQL text or decoded RPC parameters to
    /// its own Session. It buffers the response tokens until Flush splits them into packets.
    /// </summary>
    public static class Program
    {
        public static bool Log;

        public static int Main(string[] a)
        {
            int port = 14330; string db = "standin.db"; var scripts = new List<string>();
            for (int i = 0; i < a.Length; i++)
                switch (a[i])
                {
                    case "--port": port = int.Parse(a[++i]); break;
                    case "--db": db = a[++i]; break;
                    case "--script": scripts.Add(a[++i]); break;
                    case "--log": Log = true; break;
                    default: Console.Error.WriteLine("usage: SqlServerStandIn.exe --port N --db FILE [--script FILE.sql ...] [--log]"); return 2;
                }
            Session.Init(Path.GetFullPath(db));
            foreach (var f in scripts)
                using (var s = new Session())
                    foreach (var batch in Regex.Split(File.ReadAllText(f), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                        if (batch.Trim().Length > 0)
                            foreach (var r in s.Run(batch, null))
                                if (r.Error != null) { Console.Error.WriteLine(f + ": " + r.Error + "\n" + batch.Trim()); return 1; }
            var l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            Console.WriteLine("SqlServerStandIn ready on 127.0.0.1," + port + " db=" + Path.GetFullPath(db));
            Console.Out.Flush();
            for (;;)
            {
                var c = l.AcceptTcpClient();
                new Thread(() => new Tds(c).Run()) { IsBackground = true }.Start();
            }
        }
    }

    // Reads values out of a request message.
    class R
    {
        public byte[] B; public int P;
        public R(byte[] b, int p) { B = b; P = p; }
        public byte U8() => B[P++];
        public int U16() { int v = B[P] | B[P + 1] << 8; P += 2; return v; }
        public int I32() { int v = BitConverter.ToInt32(B, P); P += 4; return v; }
        public long I64() { long v = BitConverter.ToInt64(B, P); P += 8; return v; }
        public byte[] Take(int n) { var r = new byte[n]; Buffer.BlockCopy(B, P, r, 0, n); P += n; return r; }
        public string BVar() { int n = U8(); var s = Encoding.Unicode.GetString(B, P, n * 2); P += n * 2; return s; }
        public long UN(int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)B[P + i] << (8 * i); P += n; return v; }
        public byte[] Plp()
        {
            if ((ulong)I64() == ulong.MaxValue) return null;
            var m = new MemoryStream();
            for (int n; (n = I32()) != 0;) m.Write(Take(n), 0, n);
            return m.ToArray();
        }
    }

    class Tds
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Encoding Ansi = GetAnsi();
        static Encoding GetAnsi() { try { return Encoding.GetEncoding(1252); } catch { return Encoding.GetEncoding(28591); } }
        readonly TcpClient client; readonly NetworkStream ns;
        readonly MemoryStream o = new MemoryStream();
        Session db; int pkt = 4096; uint ver = 0x74000004; long txId; byte packetId;

        public Tds(TcpClient c) { client = c; ns = c.GetStream(); }

        public void Run()
        {
            try
            {
                using (client) using (db = new Session())
                    for (;;)
                    {
                        var m = Read(out byte type, out byte status);
                        if (m == null) return;
                        // A reset flag only rolls back an open transaction here. SQL Server
                        // instead resets the whole session state, including SET options and
                        // temporary tables.
                        if ((status & 0x08) != 0 && db.InTran) db.Rollback();   // RESETCONNECTION from a pooled client
                        Handle(type, m);
                    }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine("stand-in connection error: " + e); }
        }

        bool Fill(byte[] b, int n)
        {
            for (int got = 0, k; got < n; got += k) if ((k = ns.Read(b, got, n - got)) <= 0) return false;
            return true;
        }

        byte[] Read(out byte type, out byte status)
        {
            var body = new MemoryStream(); var h = new byte[8]; type = 0; status = 0;
            do
            {
                if (!Fill(h, 8)) return null;
                type = h[0]; status |= h[1];
                var b = new byte[((h[2] << 8) | h[3]) - 8];
                if (!Fill(b, b.Length)) return null;
                body.Write(b, 0, b.Length);
            } while ((h[1] & 1) == 0);
            return body.ToArray();
        }

        void Handle(byte type, byte[] m)
        {
            switch (type)
            {
                case 0x12: Prelogin(); break;
                case 0x10: Login(m); break;
                case 0x01:
                    {
                        string sql = Encoding.Unicode.GetString(m, Hdr(m), m.Length - Hdr(m));
                        if (Program.Log) Console.Error.WriteLine("batch: " + sql);
                        Write(db.Run(sql, null), false, true);
                        break;
                    }
                case 0x03: Rpc(m); break;
                case 0x0E: Tm(m); break;
                // Every earlier request has already been answered in full, so this only
                // acknowledges. SQL Server would cancel a request that is still running.
                case 0x06: Done(0xFD, 0x0020, 0, 0); break;   // attention: acknowledge
                default: Error(50000, "Stand-in: unsupported TDS message type " + type); Done(0xFD, 0x0002, 0, 0); break;
            }
            Flush();
        }

        int Hdr(byte[] m) => ver >= 0x72000000 && m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;   // ALL_HEADERS length

        /// <summary>
        /// The client's prelogin options are ignored and encryption is always refused, whereas SQL
        /// Server negotiates encryption with the client.
        /// </summary>
        void Prelogin()
        {
            // VERSION, ENCRYPTION (ENCRYPT_NOT_SUP), INSTOPT, THREADID, MARS
            byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int off = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++) { U8((byte)i); U16BE(off); U16BE(data[i].Length); off += data[i].Length; }
            U8(0xFF);
            foreach (var d in data) o.Write(d, 0, d.Length);
        }

        /// <summary>
        /// No credentials are checked and any database name is accepted. SQL Server authenticates
        /// the login and fails it when the database cannot be opened.
        /// </summary>
        void Login(byte[] m)
        {
            ver = BitConverter.ToUInt32(m, 4);
            uint ps = BitConverter.ToUInt32(m, 8);
            if (ps >= 512 && ps <= 32767) pkt = (int)ps;
            int ib = BitConverter.ToUInt16(m, 68), cch = BitConverter.ToUInt16(m, 70);
            string dbName = cch > 0 ? Encoding.Unicode.GetString(m, ib, cch * 2) : "IFI";
            if (Program.Log) Console.Error.WriteLine("login: TDS 0x" + ver.ToString("X8") + ", packet size " + pkt + ", database " + dbName);
            Env(1, BV(dbName), BV("master"));
            Env(7, Prefixed(Collation), new byte[] { 0 });
            var ack = new MemoryStream();
            ack.WriteByte(1);
            ack.Write(new[] { (byte)(ver >> 24), (byte)(ver >> 16), (byte)(ver >> 8), (byte)ver }, 0, 4);
            var prog = BV("Microsoft SQL Server"); ack.Write(prog, 0, prog.Length);
            ack.Write(new byte[] { 15, 0, 0x07, 0xD0 }, 0, 4);
            U8(0xAD); U16((int)ack.Length); ack.WriteTo(o);
            Env(4, BV(pkt.ToString()), BV(pkt.ToString()));
            Done(0xFD, 0, 0, 0);
        }

        static byte[] BV(string s) { var b = Encoding.Unicode.GetBytes(s); var r = new byte[b.Length + 1]; r[0] = (byte)s.Length; b.CopyTo(r, 1); return r; }
        static byte[] Prefixed(byte[] b) { var r = new byte[b.Length + 1]; r[0] = (byte)b.Length; b.CopyTo(r, 1); return r; }

        void Env(byte type, byte[] nv, byte[] ov) { U8(0xE3); U16(1 + nv.Length + ov.Length); U8(type); o.Write(nv, 0, nv.Length); o.Write(ov, 0, ov.Length); }

        /// <summary>
        /// Only begin, commit and rollback requests are handled, whereas SQL Server also serves
        /// save point and distributed transaction requests.
        /// </summary>
        void Tm(byte[] m)
        {
            int req = BitConverter.ToUInt16(m, Hdr(m));
            try
            {
                var tx = BitConverter.GetBytes(txId);
                switch (req)
                {
                    case 5: db.Begin(); tx = BitConverter.GetBytes(++txId); Env(8, Prefixed(tx), new byte[] { 0 }); break;
                    case 7: db.Commit(); Env(9, new byte[] { 0 }, Prefixed(tx)); break;
                    case 8: db.Rollback(); Env(10, new byte[] { 0 }, Prefixed(tx)); break;
                    default: throw new SqlError("Stand-in: unsupported transaction manager request " + req);
                }
                Done(0xFD, 0, 0, 0);
            }
            catch (Exception e) { Error(e is SqlError se ? se.No : 50000, e.Message); Done(0xFD, 0x0002, 0, 0); }
        }

        void Rpc(byte[] m)
        {
            var r = new R(m, Hdr(m));
            while (r.P < m.Length)
            {
                int nl = r.U16();
                string proc = nl == 0xFFFF ? ProcName(r.U16()) : Encoding.Unicode.GetString(r.Take(nl * 2));
                r.U16();   // option flags
                var names = new List<string>(); var vals = new List<object>();
                while (r.P < m.Length && m[r.P] != 0xFF && m[r.P] != 0x80)
                {
                    names.Add(r.BVar()); r.U8();
                    vals.Add(Value(r));
                }
                if (r.P < m.Length) r.P++;
                string stmt = null, decl = ""; int first = 0, handle = 0;
                switch (proc.ToLowerInvariant())
                {
                    case "sp_executesql": stmt = Str(vals, 0); decl = Str(vals, 1); first = 2; break;
                    case "sp_prepexec": case "sp_prepare":
                        prepared[handle = prepared.Count + 1] = new[] { Str(vals, 2), Str(vals, 1) };
                        if (proc.EndsWith("prepexec")) { stmt = Str(vals, 2); decl = Str(vals, 1); first = 3; } else stmt = ""; break;
                    case "sp_execute":
                        // An unknown handle runs an empty statement instead of raising an error as
                        // SQL Server does, and sp_unprepare below leaves the handle stored.
                        if (!prepared.TryGetValue(Convert.ToInt32(vals[0]), out var pr)) pr = new[] { "", "" };
                        stmt = pr[0]; decl = pr[1]; first = 1; break;
                    case "sp_unprepare": stmt = ""; break;
                }
                var declNames = new List<string>();
                foreach (Match d in Regex.Matches(decl, @"@(\w+)")) declNames.Add(d.Groups[1].Value);
                var prm = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = first; i < names.Count; i++)
                    prm[names[i].Length > 0 ? names[i].TrimStart('@') : i - first < declNames.Count ? declNames[i - first] : "P" + (i - first + 1)] = vals[i];
                if (Program.Log) Console.Error.WriteLine("rpc " + proc + ": " + stmt + " " + string.Join(", ", prm));
                List<Result> res;
                if (stmt != null) res = db.Run(stmt, prm);
                else if (proc.StartsWith("#")) res = new List<Result> { new Result { Error = "Stand-in: unsupported system procedure " + proc, ErrNo = 2812 } };
                else res = db.Run(null, prm, Regex.Replace(proc, @"^(\[?dbo\]?\.)|[\[\]]", ""));
                Write(res, true, r.P >= m.Length, handle);
            }
        }

        readonly Dictionary<int, string[]> prepared = new Dictionary<int, string[]>();
        static string Str(List<object> v, int i) => i < v.Count ? Convert.ToString(v[i]) : "";
        static string ProcName(int id) => id == 10 ? "sp_executesql" : id == 11 ? "sp_prepare" : id == 12 ? "sp_execute" : id == 13 ? "sp_prepexec" : id == 15 ? "sp_unprepare" : "#" + id;

        object Value(R r)
        {
            byte t = r.U8();
            switch (t)
            {
                case 0x1F: return null;
                case 0x30: return (long)r.U8();
                case 0x32: return r.U8() != 0;
                case 0x34: return (long)(short)r.UN(2);
                case 0x38: return (long)r.I32();
                case 0x7F: return r.I64();
                case 0x3B: return (double)BitConverter.ToSingle(r.Take(4), 0);
                case 0x3E: return BitConverter.ToDouble(r.Take(8), 0);
                case 0x3D: return Dt(r, 8);
                case 0x3A: return Dt(r, 4);
                case 0x3C: return Money(r, 8);
                case 0x7A: return Money(r, 4);
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
                    {
                        r.U8(); int n = r.U8();
                        if (n == 0) return null;
                        switch (t)
                        {
                            case 0x26: return n == 1 ? r.U8() : n == 2 ? (short)r.UN(2) : n == 4 ? r.I32() : r.I64();
                            case 0x68: return r.U8() != 0;
                            case 0x6D: return n == 4 ? BitConverter.ToSingle(r.Take(4), 0) : BitConverter.ToDouble(r.Take(8), 0);
                            case 0x6E: return Money(r, n);
                            case 0x6F: return Dt(r, n);
                            default: return new Guid(r.Take(n));
                        }
                    }
                case 0x6A: case 0x6C:
                    {
                        r.U8(); r.U8(); byte sc = r.U8(); int n = r.U8();
                        if (n == 0) return null;
                        bool pos = r.U8() == 1; var mag = new byte[16]; Buffer.BlockCopy(r.Take(n - 1), 0, mag, 0, n - 1);
                        return new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !pos, sc);
                    }
                case 0x28: { int n = r.U8(); return n == 0 ? (object)null : new DateTime(1, 1, 1).AddDays(r.UN(3)); }
                case 0x29: case 0x2A: case 0x2B:
                    {
                        int sc = r.U8(), n = r.U8();
                        if (n == 0) return null;
                        int tl = sc <= 2 ? 3 : sc <= 4 ? 4 : 5;
                        var time = TimeSpan.FromTicks(r.UN(tl) * (long)Math.Pow(10, 7 - sc));
                        if (t == 0x29) return time;
                        var d = new DateTime(1, 1, 1).AddDays(r.UN(3)).Add(time);
                        if (t == 0x2B) d = d.AddMinutes((short)r.UN(2));
                        return d;
                    }
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                    {
                        int max = r.U16();
                        if (t != 0xA5 && t != 0xAD) r.Take(5);
                        byte[] b;
                        if (max == 0xFFFF) b = r.Plp();
                        else { int n = r.U16(); b = n == 0xFFFF ? null : r.Take(n); }
                        if (b == null) return null;
                        return t == 0xE7 || t == 0xEF ? Encoding.Unicode.GetString(b) : t == 0xA7 || t == 0xAF ? (object)Ansi.GetString(b) : b;
                    }
                case 0x23: case 0x63: case 0x22:
                    {
                        r.I32(); if (t != 0x22) r.Take(5);
                        int n = r.I32();
                        if (n < 0) return null;
                        var b = r.Take(n);
                        return t == 0x63 ? Encoding.Unicode.GetString(b) : t == 0x23 ? (object)Ansi.GetString(b) : b;
                    }
            }
            throw new NotSupportedException("Stand-in: unsupported parameter type 0x" + t.ToString("X2"));
        }

        static DateTime Dt(R r, int n) => n == 4
            ? new DateTime(1900, 1, 1).AddDays(r.UN(2)).AddMinutes(r.UN(2))
            : new DateTime(1900, 1, 1).AddDays(r.I32()).AddMilliseconds(Math.Round((uint)r.I32() * 10 / 3.0));
        static decimal Money(R r, int n) => n == 4 ? r.I32() / 10000m : (((long)r.I32() << 32) | (uint)r.I32()) / 10000m;

        // ---- responses ----
        void Write(List<Result> res, bool rpc, bool lastRpc, int handle = 0)
        {
            bool err = false;
            for (int i = 0; i < res.Count; i++)
            {
                var r = res[i];
                bool last = i == res.Count - 1 && !rpc;
                if (r.Error != null) { err = true; Error(r.ErrNo, r.Error); if (Program.Log) Console.Error.WriteLine("error: " + r.Error); }
                if (r.Cols != null)
                {
                    ColMeta(r.Cols);
                    foreach (var row in r.Rows) { U8(0xD1); for (int c = 0; c < r.Cols.Length; c++) Val(r.Cols[c], row[c]); }
                }
                int st = (last ? 0 : 1) | (r.Count >= 0 ? 0x10 : 0) | (r.Error != null ? 2 : 0);
                Done(rpc ? (byte)0xFF : (byte)0xFD, st, r.Cmd, r.Count < 0 ? 0 : r.Count);
            }
            if (handle > 0) { U8(0xAC); U16(0); o.Write(BV("@handle"), 0, 15); U8(1); I32(0); U16(0); U8(0x26); U8(4); U8(4); I32(handle); }
            if (rpc) { U8(0x79); I32(err ? 1 : 0); Done(0xFE, (lastRpc ? 0 : 1) | (err ? 2 : 0), 0xE0, 0); }
            else if (res.Count == 0) Done(0xFD, 0, 0, 0);
        }

        void ColMeta(Column[] cols)
        {
            U8(0x81); U16(cols.Length);
            foreach (var c in cols)
            {
                // Every column is reported as nullable with user type zero, and every text column
                // as nvarchar, whatever SQL Server would report for the underlying column.
                I32(0); U16(0x0001);
                switch (c.Kind)
                {
                    case Kind.Int: U8(0x26); U8(4); break;
                    case Kind.BigInt: U8(0x26); U8(8); break;
                    case Kind.Bit: U8(0x68); U8(1); break;
                    case Kind.Float: U8(0x6D); U8(8); break;
                    case Kind.DateTime: U8(0x6F); U8(8); break;
                    case Kind.Decimal: U8(0x6A); U8(DecLen(c.Prec)); U8(c.Prec); U8(c.Scale); break;
                    default: U8(0xE7); U16(c.Max ? 0xFFFF : 8000); o.Write(Collation, 0, 5); break;
                }
                string n = c.Name.Length > 128 ? c.Name.Substring(0, 128) : c.Name;
                var b = BV(n); o.Write(b, 0, b.Length);
            }
        }

        static byte DecLen(int p) => (byte)(p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17);

        void Val(Column c, object v)
        {
            if (v == null)
            {
                if (c.Kind != Kind.Text) U8(0);
                else if (c.Max) I64(-1);
                else U16(0xFFFF);
                return;
            }
            switch (c.Kind)
            {
                case Kind.Int: U8(4); I32((int)v); break;
                case Kind.BigInt: U8(8); I64((long)v); break;
                case Kind.Bit: U8(1); U8((bool)v ? (byte)1 : (byte)0); break;
                case Kind.Float: U8(8); o.Write(BitConverter.GetBytes((double)v), 0, 8); break;
                case Kind.DateTime:
                    {
                        var d = (DateTime)v; var base0 = new DateTime(1900, 1, 1);
                        long ticks = (long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                        int days = (int)(d.Date - base0).TotalDays;
                        if (ticks >= 25920000) { ticks = 0; days++; }
                        U8(8); I32(days); I32((int)ticks); break;
                    }
                case Kind.Decimal:
                    {
                        decimal d = (decimal)v; int len = DecLen(c.Prec);
                        decimal scaled = decimal.Truncate(Math.Abs(d) * (decimal)Math.Pow(10, c.Scale));
                        int[] bits = decimal.GetBits(scaled);
                        var mag = new byte[16];
                        for (int i = 0; i < 3; i++) BitConverter.GetBytes(bits[i]).CopyTo(mag, i * 4);
                        U8((byte)len); U8(d < 0 ? (byte)0 : (byte)1); o.Write(mag, 0, len - 1); break;
                    }
                default:
                    {
                        var b = Encoding.Unicode.GetBytes((string)v);
                        if (c.Max) { I64(b.Length); if (b.Length > 0) { I32(b.Length); o.Write(b, 0, b.Length); } I32(0); }
                        else { U16(b.Length); o.Write(b, 0, b.Length); }
                        break;
                    }
            }
        }

        void Error(int no, string msg)
        {
            var b = new MemoryStream();
            void W(byte[] x) => b.Write(x, 0, x.Length);
            W(BitConverter.GetBytes(no)); b.WriteByte(1); b.WriteByte(16);
            W(BitConverter.GetBytes((ushort)msg.Length)); W(Encoding.Unicode.GetBytes(msg));
            W(BV("STANDIN")); W(BV("")); W(BitConverter.GetBytes(1));
            U8(0xAA); U16((int)b.Length); b.WriteTo(o);
        }

        void Done(byte token, int status, int cmd, long count) { U8(token); U16(status); U16(cmd); I64(count); }

        void U8(byte v) => o.WriteByte(v);
        void U16(int v) { o.WriteByte((byte)v); o.WriteByte((byte)(v >> 8)); }
        void U16BE(int v) { o.WriteByte((byte)(v >> 8)); o.WriteByte((byte)v); }
        void I32(int v) => o.Write(BitConverter.GetBytes(v), 0, 4);
        void I64(long v) => o.Write(BitConverter.GetBytes(v), 0, 8);

        // Sends the pending output as tabular-result packets of the negotiated size.
        void Flush()
        {
            var data = o.ToArray(); o.SetLength(0);
            int max = pkt - 8, pos = 0;
            do
            {
                int n = Math.Min(max, data.Length - pos);
                // The session id field is the same constant for all connections, whereas SQL
                // Server gives each session its own.
                var h = new byte[] { 0x04, (byte)(pos + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, ++packetId, 0 };
                ns.Write(h, 0, 8); ns.Write(data, pos, n); pos += n;
            } while (pos < data.Length);
            ns.Flush();
        }
    }
}
