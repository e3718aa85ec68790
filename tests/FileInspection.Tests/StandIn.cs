/*
 * Starts a SQL Server compatible server process for each instance, with SqlServerStandIn.exe run
 * under mono. It stores its data in a file in a fresh temporary folder and loads Schema.sql, then
 * the given scripts. Dispose stops the process and deletes the folder. Exec and Query open a new
 * ODBC connection on the App.config string for each call, so they reach whichever server is
 * running at the time.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>
    /// A fresh SQL Server stand-in (stubs/SqlServer) with the schema and the given scripts loaded,
    /// on the port the test App.config names, and a fresh temporary folder, for each test that
    /// takes one.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Every instance starts its server on the port in this string, so only one can run at a
        /// time.
        /// </summary>
        public static readonly string ConString = ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;
        /// <summary>
        /// Unique per instance: "ifi" plus a GUID without dashes, under the temp path.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "ifi" + Guid.NewGuid().ToString("N"));
        readonly Process server;

        public StandIn(params string[] scripts)
        {
            // Pooled SqlClient connections still point at the previous test's server.
            SqlConnection.ClearAllPools();
            Directory.CreateDirectory(Dir);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // With a string like Server=host,1433;... the first ;-segment split at the comma gives
            // 1433.
            string port = ConString.Split(';')[0].Split(',')[1];
            // Schema.sql always comes first, so the given scripts run in order against the built
            // schema.
            string args = string.Format("\"{0}\" --port {1} --db \"{2}\" --script \"{3}\"",
                Path.Combine(bin, "SqlServerStandIn.exe"), port, Path.Combine(Dir, "ifi.db"), Path.Combine(bin, "Schema.sql"));
            foreach (string script in scripts) args += " --script \"" + script + "\"";
            var psi = new ProcessStartInfo("mono", args) { UseShellExecute = false, RedirectStandardOutput = true };
            server = Process.Start(psi);
            string line;
            // Reads lines until one contains ready; if the process exits first, ReadLine returns
            // null and the assertion fails instead of hanging.
            while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("ready")) { }
            Assert.NotNull(line);
        }

        public void Dispose()
        {
            // Stopping the process before the recursive delete releases the database file in Dir.
            server.Kill();
            server.WaitForExit();
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// Creates the subfolder if it is missing and returns its path either way.
        /// </summary>
        public string Folder(string name)
        {
            string path = Path.Combine(Dir, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public void Exec(string sql, params object[] values)
        {
            using (var c = new OdbcConnection(ConString))
            using (var cmd = new OdbcCommand(sql, c))
            {
                // ODBC binds by position, so every parameter can share the name p; values fill the
                // question marks in the order passed.
                foreach (object v in values) cmd.Parameters.AddWithValue("p", v);
                c.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public DataTable Query(string sql)
        {
            var dt = new DataTable();
            // The adapter opens and closes its own connection during Fill.
            using (var a = new OdbcDataAdapter(sql, ConString)) a.Fill(dt);
            return dt;
        }
    }
}
