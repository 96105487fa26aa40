/*
 * Dialog for typing a UNC path, prefilled with \\. Ok trims the text and stores it in Serverpath
 * with DialogResult OK, unless it is empty or a bare \\, which gives Cancel.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace BelriVel.BackupRestoreDatabase
{
    public partial class frmBrowswServerDirAddPath : Form
    {
        private string serverpath = "";
        public string Serverpath {
            get { return serverpath; }
            set { serverpath = value;}
        }
        public frmBrowswServerDirAddPath()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            txtServerPath.Text = txtServerPath.Text.Trim();
            // A doubled prefix is cut to two backslashes, so \\\\SRV becomes \\SRV.
            if (txtServerPath.Text.Length >= 4 && txtServerPath.Text.Substring(0,4)=="\\\\\\\\")
            {
                txtServerPath.Text = txtServerPath.Text.Substring(2);
            }
            if (txtServerPath.Text.Length > 0 && txtServerPath.Text != "\\\\" )
            {
                serverpath = txtServerPath.Text;
                DialogResult = DialogResult.OK;
                return;
            }
            DialogResult = DialogResult.Cancel;  
        }

        private void frmBrowswServerDirAddPath_Load(object sender, EventArgs e)
        {
            // Places the caret after the prefilled \\ so typing continues the path.
            txtServerPath.Select(txtServerPath.Text.Length,0);
        }
    }
}
