using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BelriVel.BackupRestoreDatabase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackupRestoreDatabase.Tests
{
    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }

    /// <summary>
    /// The SQL Server stand-in of stubs/ on a free port with its sample seed, in a folder of its own,
    /// and the installed product (registry key and configuration file) pointing at it.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string Password = "Sa2026pwd";
        public readonly string Repository;
        public readonly string Root;
        public readonly string Server;
        private readonly Process server;

        public StandIn()
        {
            Repository = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Repository, "src", "BackupRestoreDatabase.csproj")))
            {
                Repository = Path.GetDirectoryName(Repository.TrimEnd('/'));
            }
            Root = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = "127.0.0.1," + port;

            server = Process.Start(new ProcessStartInfo("mono")
            {
                Arguments = Quote(Path.Combine(Repository, "stubs", "SqlServer", "bin", "Release", "SqlServerStandIn.exe")) + " " + port + " " + Password + " "
                            + Quote(Path.Combine(Root, "data")) + " " + Quote(Path.Combine(Repository, "stubs", "SqlServer", "seed.sql")),
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string line;
            while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("ready"))
            {
            }

            // Product stand-in: the registry value names the product folder; its configuration file
            // is found under the backslash name that File.Exists is asked for, and the plain one
            // that XmlDocument.Load reads.
            string product = Path.Combine(Root, "eFiscali");
            Directory.CreateDirectory(product);
            string config = "<configuration><appSettings><add key=\"LoginSettings.DBSessione\" value=\"ESASession\"/>"
                            + "<add key=\"LoginSettings.DBServer\" value=\"" + Server + "\"/></appSettings></configuration>";
            File.WriteAllText(Path.Combine(product, "eFiscali_3.exe.config"), config);
            File.WriteAllText(product + "\\eFiscali_3.exe.config", config);
            string key = Path.Combine(Root, "registry", "LocalMachine", "software", "belrivel", "e", "fiscali_3");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"Path\" type=\"string\">" + product + "</value></values>");
        }

        public void Dispose()
        {
            if (!server.HasExited)
            {
                server.Kill();
            }
            Directory.Delete(Root, true);
        }

        private static string Quote(string text)
        {
            return "\"" + text + "\"";
        }

        /// <summary>A folder on the server: its Windows name (C:\name\) and the folder that holds it.</summary>
        public string ServerFolder(string name, out string hostFolder)
        {
            hostFolder = Path.Combine(Root, "data", "C", name);
            Directory.CreateDirectory(hostFolder);
            return @"C:\" + name + @"\";
        }

        /// <summary>
        /// Runs BackupRestoreDatabase.exe as a scheduler would, with its temporary folder (where the
        /// log goes) of its own; returns the text of its log.
        /// </summary>
        public string RunProgram(string arguments, int waitMilliseconds = 60000)
        {
            string temp = Path.Combine(Root, "run-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            // Mono's process start reads a backslash as an escape, as a shell does: each is doubled.
            var info = new ProcessStartInfo("mono", Quote(Path.Combine(Repository, "src", "bin", "Release", "BackupRestoreDatabase.exe")) + " " + arguments.Replace("\\", "\\\\"))
            {
                UseShellExecute = false,
                WorkingDirectory = Root,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            info.EnvironmentVariables["TMPDIR"] = temp;
            using (Process program = Process.Start(info))
            {
                if (!program.WaitForExit(waitMilliseconds))
                {
                    program.Kill();
                    return null;
                }
            }
            string logs = Path.Combine(temp, "LogBackupRestoreDatabase");
            return Directory.Exists(logs) ? string.Concat(Directory.GetFiles(logs).Select(File.ReadAllText)) : "";
        }

        /// <summary>The program's login, as the login window sets it.</summary>
        public void LogIn()
        {
            Program.Server = Server;
            Program.User = "sa";
            Program.Password = Password;
            Program.bWinAut = false;
            Program.SessionDb = "ESASession";
        }

        public OleDbConnection Connect()
        {
            var con = new OleDbConnection();
            Assert.True(SqlUtil.ConnectSQLServer(ref con, Server, "sa", Password, false, new StringBuilder()));
            return con;
        }

        /// <summary>Position and database of each set of a backup file, read as the main window reads them.</summary>
        public List<string> BackupSets(string file)
        {
            using (OleDbConnection con = Connect())
            {
                var sets = BackupRestore.ReadBackupSets(con, file, new StringBuilder());
                return sets.Select().Select(r => r["Position"] + " " + r["DatabaseName"]).ToList();
            }
        }
    }
}
