/*
 * Runs the built executable as a separate process with command-line options, against the shared
 * server fixture. Each test checks the backup file the program leaves in a server folder and the
 * text of its log. Backup builds the login options, adds -D with the Windows-style folder that
 * ServerFolder maps to a host folder, requires exactly one file there and reads its backup sets
 * back through the server. All tests share one server, so each uses a folder name of its own.
 * Errors are recognised by the ' ERRO ' marker in the log.
 */
using System.IO;
using System.Linq;
using BelriVel.BackupRestoreDatabase;
using Xunit;

namespace BackupRestoreDatabase.Tests
{
    /// <summary>BackupRestoreDatabase.exe run from the command line, as a scheduler runs it.</summary>
    [Collection("stand-in")]
    public class UnattendedBackupTests
    {
        /// <summary>
        /// One fixture instance serves every class in the collection, so any data changed on the
        /// server here is seen by the other tests.
        /// </summary>
        private readonly StandIn standIn;

        public UnattendedBackupTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Returns the backup file's name followed by 'position database' for each set in it, in
        /// the order the sets are read.
        /// </summary>
        private string[] Backup(string folderName, string options, out string log)
        {
            string hostFolder;
            string folder = standIn.ServerFolder(folderName, out hostFolder);
            // -S, -U and -P give the server and the login, options carries -B and -L, and -D names
            // the folder the server writes the file to.
            log = standIn.RunProgram("-S" + standIn.Server + " -Usa -P" + StandIn.Password + " " + options + " -D" + folder);
            Assert.DoesNotContain(" ERRO ", log);
            // Single fails if the program wrote no file or more than one. Each call therefore
            // needs a folder that no other call has used.
            string file = Directory.GetFiles(hostFolder).Single();
            // The path is rebuilt from the C:\name\ form because the server reads the sets and
            // does not see the host path.
            return new[] { Path.GetFileName(file) }.Concat(standIn.BackupSets(folder + Path.GetFileName(file))).ToArray();
        }

        [Fact]
        public void FullBackupSavesEveryDatabaseInTheProgramsOrder()
        {
            string log;
            // -BC asks for a complete backup.
            string[] result = Backup("Full", "-BC", out log);

            Assert.Matches(@"^BackupAuto#\d{4}-\d\d-\d\d#\d\d-\d\d-\d\d\.bck$", result[0]);
            // The expected list puts the session database first. Each licensee's framework
            // database is then followed by its company databases, and SIGIP_AZ02 by the three ORT_
            // databases.
            Assert.Equal(new[]
            {
                "1 ESASession", "2 ESAFramework_LICBASE", "3 esa3", "4 SIGIP_AZ02", "5 ORT_CONF", "6 ORT_DBUSR", "7 ORT_ENV",
                "8 ESAFramework_LICOLD", "9 esa_old",
            }, result.Skip(1));
            Assert.Contains("Inizio operazione di Backup Database esa_old", log);
            Assert.Contains("BACKUP DATABASE successfully processed", log);
        }

        [Fact]
        public void LicenseeBackupSavesOnlyThatLicenseesDatabases()
        {
            string log;
            // A dash inside a value belongs to it: -DC:\Licensee-Old\ is one folder.
            string[] result = Backup("Licensee-Old", "-BL -LLICOLD", out log);

            // With no company given, the licensee name ends the file name.
            Assert.EndsWith("#LICOLD.bck", result[0]);
            Assert.Equal(new[] { "1 ESAFramework_LICOLD", "2 esa_old" }, result.Skip(1));
        }

        [Fact]
        public void CompanyBackupSavesOnlyTheCompanyDatabaseAndItsOrtemsDatabases()
        {
            string log;
            // -BA takes a company database in -L. The file name also carries a licensee, matched
            // loosely as #LIC followed by word characters.
            string[] result = Backup("Company", "-BA -Lesa3", out log);
            Assert.Matches(@"#LIC\w+#esa3\.bck$", result[0]);
            Assert.Equal(new[] { "1 esa3" }, result.Skip(1));

            // SIGIP_AZ02 brings its three ORT_ databases with it, while esa3 above came alone.
            result = Backup("CompanyOrtems", "-BA -LSIGIP_AZ02", out log);
            Assert.Equal(new[] { "1 SIGIP_AZ02", "2 ORT_CONF", "3 ORT_DBUSR", "4 ORT_ENV" }, result.Skip(1));
        }

        [Fact]
        public void ErrorPathsAreWrittenToTheLog()
        {
            string login = "-S" + standIn.Server + " -Usa -P" + StandIn.Password + " ";
            // Each case pairs a command line with a message its log must contain. The cases are a
            // missing -B, an unknown option, the old -F, a missing or unknown -L for each type, an
            // unknown -N session, a bad -G log folder, a server folder that does not exist and a
            // wrong password.
            var cases = new[]
            {
                new[] { login + @"-DC:\Backup\", "Non è stato indicato il tipo di backup nel parametro -B." },
                new[] { login + @"-BC -X -DC:\Backup\", "Attenzione: opzioni inserite non riconosciute." },
                new[] { login + @"-BC -Fold -DC:\Backup\", "l'opzione inserita -F non è più supportata." },
                new[] { login + @"-BL -DC:\Backup\", "Non è stato indicato il licenziatario nel parametro -L." },
                new[] { login + @"-BA -DC:\Backup\", "Non è stato indicato il database aziendale nel parametro -L." },
                new[] { login + @"-BL -LNESSUNO -DC:\Backup\", "Licenziatario indicato nel parametro -L inesistente." },
                new[] { login + @"-BA -Lnessuna -DC:\Backup\", "Database aziendale indicato nel parametro -L inesistente." },
                new[] { login + @"-NNessunaSessione -BC -DC:\Backup\", "Database di sessione indicato nel parametro -N inesistente." },
                new[] { login + @"-BC -DC:\Backup\ -GC:\Nessuna", "La directory di LOG indicata non è valida/esistente." },
                new[] { login + @"-BL -LLICOLD -DC:\NessunaCartella\", "Cannot open backup device" },
                new[] { "-S" + standIn.Server + @" -Usa -Psbagliata -BC -DC:\Backup\", "Login failed for user 'sa'." },
            };
            // Each run is a separate process with its own log folder, so a message found cannot
            // come from an earlier case.
            foreach (string[] c in cases)
            {
                string log = standIn.RunProgram(c[0]);
                // The failure text carries the command line and the whole log, so a failing case
                // can be told apart.
                Assert.True(log.Contains(" ERRO ") && log.Contains(c[1]), c[0] + " should log: " + c[1] + "\n" + log);
            }
        }

        [Fact]
        public void HelpShowsTheCommandLineInsteadOfBackingUp()
        {
            // The help box waits for its OK; nothing is logged while it is shown.
            Assert.Null(standIn.RunProgram("-?", 4000));
            // The help text is built in this process, because the run above never writes it to a
            // log.
            string help = Program.ShowTextualHelp().ToString();
            Assert.Contains("-B<tipo backup: C per completo; L per licenziatario; A per aziendale; Obbligatorio.>", help);
            Assert.Contains("-O<se 1 sovrascrive, se 0 non sovrascrive il backup esistente; default=1>", help);
        }
    }
}
