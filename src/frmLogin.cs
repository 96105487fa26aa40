/*
 * Login dialog that proposes the configured server, tests a SQL Server connection with the entered
 * credentials, then checks that the session database can be read on that server. Only when both
 * checks pass are server, user, password and authentication mode copied into Program's static
 * fields and the dialog closed with DialogResult.OK. Ticking Windows authentication disables the
 * user and password boxes, and Annulla closes with DialogResult.Cancel.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace BelriVel.BackupRestoreDatabase
{
    public partial class frmLogin : Form
    {
        public frmLogin()
        {
            InitializeComponent();
        }

        private void frmLogin_Load(object sender, EventArgs e)
        {
            // Il server proposto è quello letto dalla configurazione del prodotto
            txtServer.Text = Program.Server;
        }

        private void chkWinAut_CheckedChanged(object sender, EventArgs e)
        {
            // Con l'autenticazione Windows utente e password non servono
            txtUser.Enabled = !chkWinAut.Checked;
            txtPassword.Enabled = !chkWinAut.Checked;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            StringBuilder err = new StringBuilder();
            string server = txtServer.Text.Trim();

            Cursor.Current = Cursors.WaitCursor;
            // The admin-check box state is passed along; on failure the returned false makes the
            // dialog show whatever text was collected in err.
            bool connected = SqlUtil.TestConnection(server, txtUser.Text, txtPassword.Text, chkWinAut.Checked, chkCheckAdmin.Checked, err);
            Cursor.Current = Cursors.Default;
            if (!connected)
            {
                MessageBox.Show(err.ToString(), Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // The session database name comes from Program.SessionDb, and any error text gathered
            // here is appended to the message.
            if (!BackupRestore.ReadSession(server, txtUser.Text, txtPassword.Text, Program.SessionDb, chkWinAut.Checked, err))
            {
                MessageBox.Show("Database di sessione " + Program.SessionDb + " non trovato sul server " + server + ". " + err, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // Program's fields are written only after both checks succeed, so a failed attempt
            // leaves the previously stored values unchanged; only the server name is trimmed.
            Program.Server = server;
            Program.User = txtUser.Text;
            Program.Password = txtPassword.Text;
            Program.bWinAut = chkWinAut.Checked;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnAnnulla_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
