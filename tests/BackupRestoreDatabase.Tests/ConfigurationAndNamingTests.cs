/*
 * Checks two parts of Program that need no database: how backup and log file names follow the
 * static backUpFileNameType setting, and how the session database and server are read from
 * configuration files under a product folder. Both tests change static Program state (the name
 * type, DBSessioni and Server), which every later test in the run also sees.
 */
using System;
using System.IO;
using BelriVel.BackupRestoreDatabase;
using Xunit;

namespace BackupRestoreDatabase.Tests
{
    public class ConfigurationAndNamingTests
    {
        [Fact]
        public void BackupAndLogNamesFollowTheFileNameType()
        {
            // backUpFileNameType is static and shared with every other test, so the finally block
            // puts Auto back even when an assertion fails part way.
            try
            {
                Program.backUpFileNameType = BackupNameType.Auto;
                // Auto adds two digit groups shaped like a date and a time between '#' marks, then
                // the licensee and the company. The regex checks only that shape, because the
                // values change with each run.
                Assert.Matches(@"^BackupAuto#\d{4}-\d\d-\d\d#\d\d-\d\d-\d\d#LIC#esa3\.bck$", Program.GetDefBackupFileName("LIC", "esa3"));

                Program.backUpFileNameType = BackupNameType.Week;
                // Week names the file after today's day of the week. A null company drops its '#'
                // part, which leaves only #LIC.
                Assert.Equal("Backup" + DateTime.Today.DayOfWeek + "#LIC.bck", Program.GetDefBackupFileName("LIC", null));

                Program.backUpFileNameType = BackupNameType.Daily;
                // With both names null, Daily gives the bare name with no '#' parts.
                Assert.Equal("BackupDaily.bck", Program.GetDefBackupFileName(null, null));
                // The log name carries the licensee and the company for Aziendale but not for
                // Completo, even though both calls pass LIC and esa3.
                Assert.Equal("BackupDaily#LIC#esa3.log", Program.GetLogFileName(BackupType.Aziendale, "LIC", "esa3"));
                Assert.Equal("BackupDaily.log", Program.GetLogFileName(BackupType.Completo, "LIC", "esa3"));
            }
            finally
            {
                Program.backUpFileNameType = BackupNameType.Auto;
            }
        }

        [Fact]
        public void ProductConfigurationGivesTheSessionDatabaseAndServer()
        {
            // The GUID gives each run a folder of its own. The bin subfolder is where the starter
            // configuration goes.
            string folder = Path.Combine(Path.GetTempPath(), "backend-product-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            try
            {
                // Before any configuration file exists, the lookup returns false.
                Assert.False(Program.GetESigipSession(folder));

                // eSigip: the starter's configuration names, in appSettings' file attribute, the
                // file that holds the connection.
                string exeConfig = Path.Combine(folder, "BelriVel.Configuration.config");
                File.WriteAllText(exeConfig, "<appSettings><add key=\"LoginSettings.DBSessione\" value=\"SigipSession\"/>"
                                             + "<add key=\"LoginSettings.DBServer\" value=\"SIGIPSRV\"/></appSettings>");
                // The starter holds only appSettings' file attribute, with the absolute path of
                // the file that has the two keys. The test therefore passes only if that
                // indirection is followed.
                string starter = "<configuration><appSettings file=\"" + exeConfig + "\"/></configuration>";
                File.WriteAllText(Path.Combine(folder, "bin", "BelriVel.eSigip.Starter.exe.config"), starter);
                // On a system whose separator is '/', this name builds one file whose name
                // contains backslashes, placed in the temp folder beside the product folder. This
                // way both spellings a lookup might use exist.
                File.WriteAllText(folder + "\\bin\\BelriVel.eSigip.Starter.exe.config", starter);

                Assert.True(Program.GetESigipSession(folder));
                // The lookup fills the static DBSessioni and Server fields from the two keys.
                Assert.Equal("SigipSession", Program.DBSessioni);
                Assert.Equal("SIGIPSRV", Program.Server);
            }
            finally
            {
                Directory.Delete(folder, true);
                // The backslash-named copy is a single file in the temp folder itself, so
                // Directory.Delete above does not reach it. Its name starts with the folder's
                // prefix, which this pattern matches.
                foreach (string file in Directory.GetFiles(Path.GetTempPath(), "backend-product-*"))
                {
                    File.Delete(file);
                }
            }
        }
    }
}
