/*
 * Calls the SqlUtil, BackupRestore and browse-window methods that the program's windows use, in
 * this process and against the shared server fixture. The tests cover a login check and session
 * lookup, a licensee backup followed by a restore that must undo a later change, a restore from a
 * missing file, and the folder tree of the browse window. LogIn fills Program's static login
 * fields first where a test reads them.
 */
extern alias systemdata;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BelriVel.BackupRestoreDatabase;
using Xunit;

namespace BackupRestoreDatabase.Tests
{
    /// <summary>The calls that the login, main and browse windows make.</summary>
    [Collection("stand-in")]
    public class WindowsTests
    {
        /// <summary>
        /// Shared with every class in the collection, so databases changed here stay changed for
        /// other tests.
        /// </summary>
        private readonly StandIn standIn;

        public WindowsTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void LoginRefusesAWrongPasswordAndFindsTheSessionDatabase()
        {
            var err = new StringBuilder();
            // A wrong password gives false and puts the server's error text into err instead of
            // throwing.
            Assert.False(SqlUtil.TestConnection(standIn.Server, "sa", "sbagliata", false, true, err));
            Assert.Contains("Login failed for user 'sa'.", err.ToString());

            Assert.True(SqlUtil.TestConnection(standIn.Server, "sa", StandIn.Password, false, true, new StringBuilder()));
            // ReadSession is true only when the named session database exists. ESASess, a prefix
            // of the real name, gives false.
            Assert.True(BackupRestore.ReadSession(standIn.Server, "sa", StandIn.Password, "ESASession", false, new StringBuilder()));
            Assert.False(BackupRestore.ReadSession(standIn.Server, "sa", StandIn.Password, "ESASess", false, new StringBuilder()));
        }

        [Fact]
        public void BackupThenRestoreBringsTheDatabasesBack()
        {
            // Sets Program's static Server, User, Password and SessionDb, which the calls below
            // pass on.
            standIn.LogIn();
            string hostFolder;
            // The full server path is the Windows folder name plus the default file name for
            // licensee LICOLD.
            string file = standIn.ServerFolder("Window", out hostFolder) + Program.GetDefBackupFileName("LICOLD", null);
            var err = new StringBuilder();
            System.Collections.Generic.List<DatabaseInfo> list;
            // Fills list with LICOLD's databases, which the backup then writes as one set each.
            BackupRestore.GetAvailableDatabaseList(Program.Server, Program.User, Program.Password, Program.SessionDb, false, BackupType.Licenziatario, "LICOLD", null, out list, err);
            // The log goes to a host path, while file is a server path that the server opens. The
            // err text is shown if the backup fails.
            Assert.True(BackupRestore.Backup(list, Program.User, Program.Password, false, file, true, "Licenziatario",
                Path.Combine(hostFolder, "backup.log"), err), err.ToString());

            using (var con = standIn.Connect())
            {
                // This table is added after the backup, so a working restore must remove it, as
                // the end of the test checks.
                con.ChangeDatabase("esa_old");
                var cmd = new System.Data.OleDb.OleDbCommand { Connection = con, CommandText = "create table Aggiunta (Numero int)" };
                cmd.ExecuteNonQuery();
                // Switches back to master so this connection is not using esa_old while it is
                // restored.
                con.ChangeDatabase("master");

                Assert.True(BackupRestore.CheckServerFileExist(con, file, err));
                // A name that does not exist on the server gives false.
                Assert.False(BackupRestore.CheckServerFileExist(con, file + ".old", new StringBuilder()));
                string dataFolder = BackupRestore.GetServerDefaultDataPath(con);
                // The default data folder comes back in Windows form with a trailing backslash.
                Assert.Equal(@"C:\Data\", dataFolder);
                Assert.True(BackupRestore.ExistServerDir(con, dataFolder));
                // ExistServerDir is false for a file path, so it tells folders apart from files.
                Assert.False(BackupRestore.ExistServerDir(con, file));

                var sets = BackupRestore.ReadBackupSets(con, file, err);
                // There are two sets, one for each LICOLD database: ESAFramework_LICOLD and
                // esa_old.
                Assert.Equal(2, sets.Rows.Count);
                foreach (var set in sets.Select())
                {
                    // Each set is restored by its database name and position into the default data
                    // folder.
                    Assert.True(BackupRestore.Restore(con, file, set["DatabaseName"].ToString(), (int)set["Position"], dataFolder, err), err.ToString());
                }
                // The data file path comes back with forward slashes, unlike the C:\Data\ folder
                // above.
                Assert.Equal("C:/Data/esa_old.mdf", BackupRestore.GetDBFileName(con, "esa_old"));

                con.ChangeDatabase("esa_old");
                cmd.CommandText = "select count(1) from Aggiunta";
                // The query on the added table now throws, which shows that esa_old came back as
                // it was at the backup.
                Assert.Throws<System.Data.OleDb.OleDbException>(() => cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void RestoreOfAMissingSetFails()
        {
            using (var con = standIn.Connect())
            {
                var err = new StringBuilder();
                // A folder that does not exist on the server makes Restore return false, with the
                // server's message in err.
                Assert.False(BackupRestore.Restore(con, @"C:\Nessuno\x.bck", "esa3", 1, @"C:\Data\", err));
                Assert.Contains("Cannot open backup device", err.ToString());
            }
        }

        [Fact]
        public void BrowseWindowListsServerFoldersAndBackupFiles()
        {
            standIn.LogIn();
            string hostFolder;
            string folder = standIn.ServerFolder("Sfoglia", out hostFolder);
            // Two folders, one .bck file and one .txt file are created, so the listings can show
            // what each mode keeps.
            Directory.CreateDirectory(Path.Combine(hostFolder, "Mensili"));
            Directory.CreateDirectory(Path.Combine(hostFolder, "Annuali"));
            File.WriteAllText(Path.Combine(hostFolder, "copia.bck"), "");
            File.WriteAllText(Path.Combine(hostFolder, "note.txt"), "");

            // Folder mode lists only the subfolders, in name order rather than the order they were
            // created.
            Assert.Equal(new[] { "Annuali", "Mensili" }, Browse(frmBrowseServerDir.enListMode.enListModeDir, folder));
            // File mode lists the folders and then the .bck file, and leaves out note.txt.
            Assert.Equal(new[] { "Annuali", "Mensili", "copia.bck" }, Browse(frmBrowseServerDir.enListMode.enListModeFile, folder));
        }

        private static string[] Browse(frmBrowseServerDir.enListMode mode, string folder)
        {
            // InitTree fills the tree before SelectTree moves to the folder, which is given in its
            // Windows form.
            using (var form = new frmBrowseServerDir { ListMode = mode })
            {
                form.InitTree();
                form.SelectTree(folder);
                // The tree control is found by its control name, tvServer.
                var tree = (TreeView)form.Controls.Find("tvServer", true).Single();
                Assert.Equal("Sfoglia", tree.SelectedNode.Text);
                // The selected node's children are what the window shows inside that folder.
                return tree.SelectedNode.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
            }
        }
    }
}
