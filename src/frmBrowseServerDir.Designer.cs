namespace BelriVel.BackupRestoreDatabase
{
    partial class frmBrowseServerDir
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBrowseServerDir));
            this.tvServer = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnAddNetPath = new System.Windows.Forms.Button();
            this.lblPath = new System.Windows.Forms.Label();
            this.btnAnnulla = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvServer
            // 
            this.tvServer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tvServer.Cursor = System.Windows.Forms.Cursors.Hand;
            this.tvServer.HotTracking = true;
            this.tvServer.ImageIndex = 0;
            this.tvServer.ImageList = this.imageList1;
            this.tvServer.Location = new System.Drawing.Point(0, 0);
            this.tvServer.Name = "tvServer";
            this.tvServer.SelectedImageIndex = 1;
            this.tvServer.Size = new System.Drawing.Size(508, 343);
            this.tvServer.TabIndex = 1;
            this.tvServer.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvServer_AfterSelect);
            this.tvServer.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvServer_AfterExpand);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "SERVER");
            this.imageList1.Images.SetKeyName(1, "DRIVE");
            this.imageList1.Images.SetKeyName(2, "FLDOPEN");
            this.imageList1.Images.SetKeyName(3, "FLDCLOSE");
            this.imageList1.Images.SetKeyName(4, "BCK");
            this.imageList1.Images.SetKeyName(5, "DRIVENET");
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnAddNetPath);
            this.panel1.Controls.Add(this.lblPath);
            this.panel1.Controls.Add(this.btnAnnulla);
            this.panel1.Controls.Add(this.btnOk);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 344);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(509, 31);
            this.panel1.TabIndex = 2;
            // 
            // btnAddNetPath
            // 
            this.btnAddNetPath.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnAddNetPath.Image = global::BelriVel.BackupRestoreDatabase.Properties.Resources.DRIVENET;
            this.btnAddNetPath.Location = new System.Drawing.Point(306, 4);
            this.btnAddNetPath.Name = "btnAddNetPath";
            this.btnAddNetPath.Size = new System.Drawing.Size(32, 23);
            this.btnAddNetPath.TabIndex = 3;
            this.btnAddNetPath.UseVisualStyleBackColor = true;
            this.btnAddNetPath.Click += new System.EventHandler(this.btnAddNetPath_Click);
            // 
            // lblPath
            // 
            this.lblPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPath.AutoEllipsis = true;
            this.lblPath.Location = new System.Drawing.Point(4, 8);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(296, 15);
            this.lblPath.TabIndex = 2;
            this.lblPath.Text = "label1";
            // 
            // btnAnnulla
            // 
            this.btnAnnulla.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnAnnulla.Location = new System.Drawing.Point(428, 4);
            this.btnAnnulla.Name = "btnAnnulla";
            this.btnAnnulla.Size = new System.Drawing.Size(76, 23);
            this.btnAnnulla.TabIndex = 1;
            this.btnAnnulla.Text = "Annulla";
            this.btnAnnulla.UseVisualStyleBackColor = true;
            this.btnAnnulla.Click += new System.EventHandler(this.btnAnnulla_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnOk.Location = new System.Drawing.Point(347, 4);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(76, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTip1.ToolTipTitle = "Informazioni";
            // 
            // frmBrowseServerDir
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(509, 375);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tvServer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmBrowseServerDir";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Seleziona percorso server";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmBrowseServerDir_FormClosed);
            this.Load += new System.EventHandler(this.frmBrowseServerDir_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TreeView tvServer;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnAnnulla;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Label lblPath;
        private System.Windows.Forms.Button btnAddNetPath;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
