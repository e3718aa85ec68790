// Stand-in for the Jet OLE DB text driver (Microsoft.Jet.OLEDB.4.0, Extended Properties "Text"),
// compiled into FileInspectionLibrary off Windows only, where Mono has no OleDb provider.
// Not part of the product. Only the members TextToDataTable calls are provided.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        internal readonly string Dir;
        internal readonly Dictionary<string, string> Ext = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string ConnectionString { get; }
        public ConnectionState State { get; private set; }

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
            var b = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Dir = b.TryGetValue("Data Source", out object d) ? d.ToString() : "";
            if (b.TryGetValue("Extended Properties", out object e))
                foreach (string p in e.ToString().Split(';'))
                {
                    int i = p.IndexOf('=');
                    if (i > 0) Ext[p.Substring(0, i).Trim()] = p.Substring(i + 1).Trim();
                }
        }

        public void Open()
        {
            if (!Directory.Exists(Dir)) throw new InvalidOperationException("'" + Dir + "' is not a valid path.");
            State = ConnectionState.Open;
        }

        public void Close() { State = ConnectionState.Closed; }
        public void Dispose() { Close(); }
    }

    public sealed class OleDbDataAdapter : IDisposable
    {
        readonly string sql;
        readonly OleDbConnection con;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            sql = selectCommandText;
            con = selectConnection;
        }

        /// <summary>Runs the SELECT and adds its rows (unchanged state) to the table. A repeated
        /// output name gets 1, 2, ... appended, as DbDataAdapter does.</summary>
        public int Fill(DataTable table)
        {
            var q = new JetQuery(sql, con);
            var cols = new DataColumn[q.Names.Count];
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < cols.Length; i++)
            {
                string n = q.Names[i];
                for (int k = 1; !seen.Add(n); k++) n = q.Names[i] + k;
                cols[i] = table.Columns[n] ?? table.Columns.Add(n, q.Types[i]);
            }
            foreach (object[] v in q.Rows)
            {
                DataRow r = table.NewRow();
                for (int i = 0; i < cols.Length; i++) r[cols[i]] = v[i];
                table.Rows.Add(r);
                r.AcceptChanges();
            }
            return q.Rows.Count;
        }

        public void Dispose() { }
    }
}
