/*
 * Main window for backup and restore on the server chosen at login, reading connection data from
 * Program's static fields. On load it fills the backup types, the licensors read from the session
 * database, the overwrite flag and the server's default data folder, and routes
 * BackupRestore.infoMsg to the status bar until the form closes. A backup uses the selected type
 * to decide whether a licensor and a company are required, builds the file and log names through
 * Program, asks BackupRestore for the database list and backs it up. For a restore, the sets in
 * the backup file are listed when the file is browsed or typed; each checked set is then restored
 * into the data folder over one connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Windows.Forms;

namespace BelriVel.BackupRestoreDatabase
{
    public partial class frmMain : Form
    {
        public frmMain()
        {
            InitializeComponent();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            StringBuilder err = new StringBuilder();

            Text = "Backup e Restore Archivi - Server: " + Program.Server + " - Database di sessione: " + Program.SessionDb;
            // Il messaggio informativo del backup aggiorna la barra di stato
            BackupRestore.infoMsg = ShowStatus;

            // NonImpostato is not offered; SelectedType returns it only when nothing is selected.
            foreach (BackupType type in new[] { BackupType.Completo, BackupType.Licenziatario, BackupType.Aziendale })
            {
                cmbTipo.Items.Add(type);
            }
            // The items stay BackupType values and only their displayed text is the enum
            // description, so SelectedItem can be cast straight back to BackupType.
            cmbTipo.Format += (s, ev) => ev.Value = Program.GetDescriptionFromEnumValue((BackupType)ev.ListItem);
            // Setting the index fires cmbTipo_SelectedIndexChanged, so Completo, the first entry,
            // starts with both the licensor and company combos disabled.
            cmbTipo.SelectedIndex = 0;

            // Licenziatari: Code, con il nome del rispettivo database di framework (DBSystemName)
            cmbLicenziatario.DisplayMember = "CodLic";
            // When null is returned the licensor combo stays empty and no companies are loaded.
            OleDbDataReader dr = BackupRestore.ReadLicensor(Program.Server, Program.User, Program.Password, Program.SessionDb, Program.bWinAut, err);
            if (dr != null)
            {
                while (dr.Read())
                {
                    cmbLicenziatario.Items.Add(new DatabaseInfo { CodLic = dr["Code"].ToString(), Dbsys = dr["DBSystemName"].ToString() });
                }
                dr.Close();
            }
            if (cmbLicenziatario.Items.Count > 0)
            {
                // Selecting the first licensor fires cmbLicenziatario_SelectedIndexChanged, which
                // loads that licensor's companies.
                cmbLicenziatario.SelectedIndex = 0;
            }

            chkSovrascrivi.Checked = Program.OverwriteBck;

            OleDbConnection con = new OleDbConnection();
            // If this connection fails the data folder stays empty, and a restore is refused until
            // a folder is chosen.
            if (SqlUtil.ConnectSQLServer(ref con, Program.Server, Program.User, Program.Password, Program.bWinAut, err))
            {
                txtCartellaDati.Text = BackupRestore.GetServerDefaultDataPath(con);
                con.Close();
            }
            ShowStatus("Pronto");
        }

        private void ShowStatus(string message)
        {
            lblStatus.Text = message;
            // Refresh repaints at once, so the text shows during the synchronous backup and
            // restore work that keeps the message loop busy.
            statusStrip1.Refresh();
        }

        private BackupType SelectedType
        {
            get { return cmbTipo.SelectedItem == null ? BackupType.NonImpostato : (BackupType)cmbTipo.SelectedItem; }
        }

        private void cmbTipo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Completo disables both combos, Licenziatario enables only the licensor, and
            // Aziendale enables both.
            cmbLicenziatario.Enabled = SelectedType != BackupType.Completo;
            cmbAzienda.Enabled = SelectedType == BackupType.Aziendale;
        }

        private void cmbLicenziatario_SelectedIndexChanged(object sender, EventArgs e)
        {
            StringBuilder err = new StringBuilder();
            DatabaseInfo licensor = cmbLicenziatario.SelectedItem as DatabaseInfo;

            // Unbinding first means a missing licensor or a failed read leaves the company list
            // empty instead of showing the previous licensor's companies.
            cmbAzienda.DataSource = null;
            if (licensor == null)
            {
                return;
            }
            // Aziende del licenziatario, lette dal suo database di framework
            DataTable companies = BackupRestore.ReadCompany(Program.Server, Program.User, Program.Password, Program.SessionDb, licensor.Dbsys, Program.bWinAut, err);
            // If either column is absent the combo stays unbound and empty.
            if (companies.Columns.Contains("DBName") && companies.Columns.Contains("CompanyDescription"))
            {
                // The computed column joins name and description, e.g. DBName "DB1" and
                // description "Main" display as "DB1 - Main", while SelectedValue stays "DB1" for
                // the backup.
                companies.Columns.Add("Display", typeof(string), "DBName + ' - ' + CompanyDescription");
                cmbAzienda.DisplayMember = "Display";
                cmbAzienda.ValueMember = "DBName";
                cmbAzienda.DataSource = companies;
            }
        }

        /// <summary>
        /// Shared by the three browse buttons; InitTree runs before SelectTree so the current path
        /// can be selected. The current value is returned unchanged unless the dialog ends with OK.
        /// </summary>
        private string BrowseServer(frmBrowseServerDir.enListMode mode, string current)
        {
            frmBrowseServerDir frm = new frmBrowseServerDir();
            frm.ListMode = mode;
            frm.InitTree();
            frm.SelectTree(current);
            frm.ShowDialog(this);
            string value = frm.OK ? frm.RetValue : current;
            frm.Dispose();
            return value;
        }

        private void btnSfogliaBackup_Click(object sender, EventArgs e)
        {
            txtCartellaBackup.Text = BrowseServer(frmBrowseServerDir.enListMode.enListModeDir, txtCartellaBackup.Text);
        }

        private void btnBackup_Click(object sender, EventArgs e)
        {
            StringBuilder err = new StringBuilder();
            BackupType type = SelectedType;
            DatabaseInfo licensor = cmbLicenziatario.SelectedItem as DatabaseInfo;
            string lic = null;
            string cDb = null;
            List<DatabaseInfo> dbList;

            // lic stays null for Completo and cDb stays null unless the type is Aziendale; these
            // nulls flow into the file name, the log name and the database list.
            if (type != BackupType.Completo)
            {
                if (licensor == null)
                {
                    MessageBox.Show("Selezionare il licenziatario.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                lic = licensor.CodLic;
            }
            if (type == BackupType.Aziendale)
            {
                if (cmbAzienda.SelectedValue == null)
                {
                    MessageBox.Show("Selezionare l'azienda.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                cDb = cmbAzienda.SelectedValue.ToString();
            }
            string folder = txtCartellaBackup.Text.Trim();
            // A trailing backslash is added, so "C:\Bck" plus the default name becomes "C:\Bck\"
            // plus that name; an empty folder leaves the bare file name.
            if (folder.Length > 0 && !folder.EndsWith("\\"))
            {
                folder += "\\";
            }
            Program.OverwriteBck = chkSovrascrivi.Checked;
            string file = folder + Program.GetDefBackupFileName(lic, cDb);
            string log = Program.GetLogFileNameFull(type, lic, cDb);

            Cursor.Current = Cursors.WaitCursor;
            // Only Backup's result decides the final message; any error text from the list call
            // collects in the same err builder.
            BackupRestore.GetAvailableDatabaseList(Program.Server, Program.User, Program.Password, Program.SessionDb, Program.bWinAut, type, lic, cDb, out dbList, err);
            bool done = BackupRestore.Backup(dbList, Program.User, Program.Password, Program.bWinAut, file, Program.OverwriteBck, Program.GetDescriptionFromEnumValue(type), log, err);
            Cursor.Current = Cursors.Default;
            if (done)
            {
                MessageBox.Show("Backup terminato con successo.\nFile: " + file + "\nLog: " + log, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(err.ToString(), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnSfogliaFile_Click(object sender, EventArgs e)
        {
            txtFileRipristino.Text = BrowseServer(frmBrowseServerDir.enListMode.enListModeFile, txtFileRipristino.Text);
            // Browsing reloads the sets here, while typing a path reloads them through the
            // Validated handler.
            LoadBackupSets();
        }

        private void txtFileRipristino_Validated(object sender, EventArgs e)
        {
            LoadBackupSets();
        }

        /// <summary>
        /// Elenca i set del file di backup, tutti spuntati
        /// </summary>
        private void LoadBackupSets()
        {
            StringBuilder err = new StringBuilder();
            OleDbConnection con = new OleDbConnection();

            lvSet.Items.Clear();
            // The list is cleared first, so a blank path or a failed connection leaves it empty
            // without any message.
            if (txtFileRipristino.Text.Trim().Length == 0 || !SqlUtil.ConnectSQLServer(ref con, Program.Server, Program.User, Program.Password, Program.bWinAut, err))
            {
                return;
            }
            DataTable sets = BackupRestore.ReadBackupSets(con, txtFileRipristino.Text.Trim(), err);
            con.Close();
            foreach (DataRow row in sets.Rows)
            {
                // The Position text put in the first column is later parsed back as the set number
                // when restoring.
                ListViewItem item = new ListViewItem(new[] { row["Position"].ToString(), row["DatabaseName"].ToString(), row["BackupDescription"].ToString() });
                item.Checked = true;
                lvSet.Items.Add(item);
            }
        }

        private void btnSfogliaDati_Click(object sender, EventArgs e)
        {
            txtCartellaDati.Text = BrowseServer(frmBrowseServerDir.enListMode.enListModeDir, txtCartellaDati.Text);
        }

        private void btnRipristina_Click(object sender, EventArgs e)
        {
            StringBuilder err = new StringBuilder();
            OleDbConnection con = new OleDbConnection();
            string file = txtFileRipristino.Text.Trim();
            string folder = txtCartellaDati.Text.Trim();
            List<string> restored = new List<string>();
            bool done = true;

            // The checks run in order, connection, backup file, then data folder, and each failure
            // closes the connection before its message.
            if (!SqlUtil.ConnectSQLServer(ref con, Program.Server, Program.User, Program.Password, Program.bWinAut, err))
            {
                MessageBox.Show(err.ToString(), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!BackupRestore.CheckServerFileExist(con, file, err))
            {
                con.Close();
                MessageBox.Show(err.ToString(), Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (folder.Length == 0 || !BackupRestore.ExistServerDir(con, folder))
            {
                con.Close();
                MessageBox.Show("Cartella dei dati non trovata sul server.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            // A failed set sets done to false but the loop goes on, so later sets are still tried
            // and err collects every failure; with no set checked, done stays true and an empty
            // list is reported.
            foreach (ListViewItem item in lvSet.CheckedItems)
            {
                string database = item.SubItems[1].Text;
                ShowStatus("Ripristino database " + database);
                // item.Text is the Position column and SubItems[1] the database name; int.Parse
                // relies on the position read from the backup file.
                if (BackupRestore.Restore(con, file, database, int.Parse(item.Text), folder, err))
                {
                    restored.Add(database);
                }
                else
                {
                    done = false;
                }
            }
            con.Close();
            Cursor.Current = Cursors.Default;
            ShowStatus(done ? "Ripristino terminato con successo" : "Ripristino terminato con errori");
            if (done)
            {
                MessageBox.Show("Database ripristinati: " + string.Join(", ", restored), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(err.ToString(), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Detaching stops BackupRestore from calling ShowStatus on a form that has closed.
            BackupRestore.infoMsg = null;
        }
    }
}
