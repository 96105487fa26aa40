/*
 * Dialog for picking a folder or backup file as seen by the SQL Server machine. InitTree opens the
 * shared connection with the Program credentials and lists drives under a server root node.
 * Expanding a node calls LoadChilds, which asks xp_dirtree for the path that GetPath builds from
 * the tree. Node tags track state: "0" is a placeholder child, "1" means loaded and "2" marks the
 * server root. InitTree must run before SelectTree or the net-path button, since root and the
 * connection are set there. The buttons report the outcome through OK and RetValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Data.OleDb;
using System.IO;

namespace BelriVel.BackupRestoreDatabase
{
    public partial class frmBrowseServerDir : Form
    {
        /// <summary>
        /// enListModeDir shows folders only, and any other mode also lists .BCK and .BAK files.
        /// enListModeFile also makes Ok accept only a backup file.
        /// </summary>
        public enum enListMode
        {
            enListModeDir = 1,
            enListModeFile,
            enListModeDirFile
        }
        public bool OK;
        public enListMode ListMode = enListMode.enListModeDir;
        public string RetValue = "";
        /// <summary>
        /// Opened by InitTree, reused by every LoadChilds query, and closed in FormClosed.
        /// </summary>
        private OleDbConnection con = new OleDbConnection();
        TreeNode root;

        public frmBrowseServerDir()
        {
            InitializeComponent();
        }
        private void frmBrowseServerDir_Load(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(btnAddNetPath, "Aggiungi un percorso di rete accessibile al server " + Program.Server);
        }
        public void InitTree()
        {
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader rs;
            string strsql = "exec master.dbo.xp_availablemedia 2";
            TreeNode n, n1;
            StringBuilder vMsg = new StringBuilder();

            Text = "Selezionare un percorso accessibile al server " + Program.Server;
            // Tag "2" makes GetPath stop below this node, LoadChilds skip it and Ok refuse it.
            root = tvServer.Nodes.Add("", Program.Server, "SERVER", "SERVER");
            root.Tag = "2";

            SqlUtil.ConnectSQLServer(ref con, Program.Server, Program.User, Program.Password, Program.bWinAut, vMsg);

            cmd.Connection = con;
            cmd.CommandTimeout = 0;
            cmd.CommandText = strsql;
            rs = cmd.ExecuteReader();
            if (rs.HasRows)
            {
                while (rs.Read())
                {
                    n = root.Nodes.Add("", rs["name"].ToString(), "DRIVE", "DRIVE");
                    // The empty placeholder gives the drive an expand button so AfterExpand fires;
                    // LoadChilds removes it on the first expand.
                    n1 = n.Nodes.Add("");
                    n1.Tag = "0";
                }
            }
            // Closed here: the folder queries run later on the same connection.
            rs.Close();
            root.Expand();
        }

        private void AddUserNetPath(string strNetPath)
        {
            TreeNode n, n1;

            strNetPath = strNetPath.Trim();
            if (strNetPath.Length == 0)
            {
                return;
            }
            // GetPath joins the top node's text to the rest with no separator, so it must end in a
            // backslash. For example, \\SRV\SHARE becomes \\SRV\SHARE\, and a folder Sub below it
            // yields \\SRV\SHARE\Sub.
            if (strNetPath.Substring(strNetPath.Length - 1) != "\\")
            {
                strNetPath += "\\";
            }
            n = root.Nodes.Add("", strNetPath, "DRIVENET", "DRIVENET");
            n1 = n.Nodes.Add("");
            n1.Tag = "0";
        }

        /// <summary>
        /// Fills a node once from xp_dirtree. It drops the placeholder, returns early for loaded or
        /// root nodes, then adds folders (each with its own placeholder) and, outside folder mode,
        /// backup files.
        /// </summary>
        private void LoadChilds(TreeNode node)
        {
            OleDbCommand cmd = new OleDbCommand();
            DataTable table = new DataTable();
            DataView view;
            TreeNode child;
            TreeNode topNode;
            string name;
            string ext;

            if (node.Nodes.Count > 0 && node.Nodes[0].Tag != null && node.Nodes[0].Tag.ToString() == "0")
            {
                node.Nodes[0].Remove();
            }
            if (node.Tag != null && (node.Tag.ToString() == "1" || node.Tag.ToString() == "2"))
            {
                return;
            }
            // The node is marked loaded before the query runs, so after an error it is not queried
            // again on later expands.
            node.Tag = "1";
            try
            {
                // Depth 1 and file flag 1 list files as well as folders, with a "file" column set
                // to 1 for files; in folder mode the loop below skips the files.
                cmd.CommandText = "exec master.dbo.xp_dirtree ?, 1, 1";
                cmd.Parameters.Add("@path", OleDbType.VarWChar).Value = GetPath(node);
                cmd.Connection = con;
                cmd.CommandTimeout = 0;
                table.Load(cmd.ExecuteReader());
                view = table.DefaultView;
                // Rows with file 0 sort before file 1, so folders are added first, each group in
                // name order.
                view.Sort = "file, subdirectory";
                tvServer.BeginUpdate();
                tvServer.SuspendLayout();
                // Adding nodes and sorting can scroll the tree, so the top visible node is saved
                // here and restored afterwards.
                topNode = tvServer.TopNode;
                for (int i = 0; i < view.Count; i++)
                {
                    name = view[i]["subdirectory"].ToString();
                    if (view[i]["file"].ToString() == "0")
                    {
                        child = node.Nodes.Add("", name, "FLDCLOSE", "FLDOPEN");
                        child = child.Nodes.Add("");
                        child.Tag = "0";
                    }
                    else if (ListMode != enListMode.enListModeDir && name.Length >= 4)
                    {
                        ext = Path.GetExtension(name).ToUpper();
                        if (ext == ".BCK" || ext == ".BAK")
                        {
                            node.Nodes.Add("", name, "BCK", "BCK");
                        }
                    }
                }
                if (ListMode == enListMode.enListModeDir)
                {
                    // Sorting is only needed in folder mode, where the tree holds folders alone.
                    tvServer.Sort();
                }
                tvServer.TopNode = topNode;
                tvServer.ResumeLayout();
                tvServer.EndUpdate();
            }
            catch (Exception ex)
            {
                tvServer.EndUpdate();
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Walks up to the child of the server node, joining the names with backslashes and then
        /// prefixing the top node's text. For example, B under A under C:\ gives C:\ + A\B =
        /// C:\A\B. A drive node returns its own text, and the root returns the server name.
        /// </summary>
        private string GetPath(TreeNode node)
        {
            TreeNode current = node;
            string path = "";

            while (current.Parent != null && (current.Parent.Tag == null || current.Parent.Tag.ToString() != "2"))
            {
                if (path.Length > 0)
                {
                    path = "\\" + path;
                }
                path = current.Text + path;
                current = current.Parent;
            }
            return current.Text + path;
        }

        /// <summary>
        /// Expands and selects the tree along a given path. A UNC path is only added as a network
        /// node for its folder part, so \\SRV\SHARE\db.bak adds \\SRV\SHARE\. Other paths are split
        /// on backslashes: each part is matched, ignoring case, against a node and its following
        /// siblings, the match is loaded and selected, and the search moves to its first child.
        /// </summary>
        public void SelectTree(string strPath)
        {
            string[] parts;
            string ext = "";
            TreeNode n = null;

            strPath = strPath.Trim();
            if (strPath.Length == 0)
            {
                return;
            }
            ext = Path.GetExtension(strPath).ToUpper();
            if (ext != ".BCK" && ext != ".BAK" && strPath.Substring(strPath.Length - 1) != "\\")
            {
                strPath += "\\";
            }
            if (strPath.Substring(0, 2) == "\\\\")
            {
                AddUserNetPath(Path.GetDirectoryName(strPath));
                return;
            }
            parts = strPath.Split('\\');
            if (parts.Length > 0 && tvServer.Nodes.Count > 0)
            {
                n = tvServer.Nodes[0].FirstNode;
                while (n != null)
                {
                    // Backslashes are removed from the node text so a drive node C:\ matches the
                    // first part C:.
                    if (n.Text.Replace("\\", "").ToUpper() == parts[0].ToUpper())
                    {
                        break;
                    }
                    n = n.NextNode;
                }
            }
            for (int i = 0; i < parts.Length; i++)
            {
                while (n != null)
                {
                    if (n.Text.Replace("\\", "").ToUpper() == parts[i].ToUpper())
                    {
                        LoadChilds(n);
                        tvServer.SelectedNode = n;
                        n.EnsureVisible();
                        if (n.Nodes.Count > 0)
                        {
                            n = n.Nodes[0];
                        }
                        break;
                    }
                    n = n.NextNode;
                }
            }
        }

        private void tvServer_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // LoadChilds queries the server synchronously, so the wait cursor covers that delay.
            Cursor.Current = Cursors.WaitCursor;
            LoadChilds(e.Node);
            Cursor.Current = Cursors.Default;
        }

        private void frmBrowseServerDir_FormClosed(object sender, FormClosedEventArgs e)
        {
            con.Close();
        }

        private void tvServer_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node != null)
            {
                lblPath.Text = GetPath(e.Node);
            }
        }

        private void btnAnnulla_Click(object sender, EventArgs e)
        {
            RetValue = "";
            OK = false;
            Close();
        }

        /// <summary>
        /// Refuses no selection or the server node, and in file mode anything that is not a backup
        /// file. A folder or drive path gets a trailing backslash, so C:\A becomes C:\A\. A backup
        /// file path is returned unchanged.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            string ext = "";

            if (tvServer.SelectedNode == null)
            {
                MessageBox.Show("Nessun elemento selezionato.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (tvServer.SelectedNode.Tag != null && tvServer.SelectedNode.Tag.ToString() == "2")
            {
                MessageBox.Show("Nessun elemento selezionato.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            ext = Path.GetExtension(tvServer.SelectedNode.Text).ToUpper();
            if (ListMode == enListMode.enListModeFile && ext != ".BCK" && ext != ".BAK")
            {
                MessageBox.Show("Selezionare un file di backup (*.BCK, *.BAK).", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (ext != ".BCK" && ext != ".BAK")
            {
                RetValue = GetPath(tvServer.SelectedNode);
                RetValue = RetValue.Trim();
                if (RetValue.Substring(RetValue.Length - 1) != "\\")
                {
                    RetValue += "\\";
                }
            }
            else
            {
                RetValue = GetPath(tvServer.SelectedNode);
            }
            OK = true;
            Close();
        }

        private void btnAddNetPath_Click(object sender, EventArgs e)
        {
            string netPath = "";
            frmBrowswServerDirAddPath frm = new frmBrowswServerDirAddPath();

            frm.ShowDialog();
            if (frm.DialogResult == DialogResult.OK)
            {
                netPath = frm.Serverpath;
                netPath = netPath.Trim();
                // The dialog's text box starts as a bare \\, so that value is treated as nothing
                // entered.
                if (netPath.Length > 0 && netPath != "\\\\")
                {
                    AddUserNetPath(netPath);
                }
            }
            // A form shown with ShowDialog is not disposed by Close.
            frm.Dispose();
        }
    }
}
