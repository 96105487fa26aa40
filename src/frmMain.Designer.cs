namespace BelriVel.BackupRestoreDatabase
{
    partial class frmMain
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
            this.grpBackup = new System.Windows.Forms.GroupBox();
            this.grpRipristino = new System.Windows.Forms.GroupBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblTipo = new System.Windows.Forms.Label();
            this.cmbTipo = new System.Windows.Forms.ComboBox();
            this.lblLicenziatario = new System.Windows.Forms.Label();
            this.cmbLicenziatario = new System.Windows.Forms.ComboBox();
            this.lblAzienda = new System.Windows.Forms.Label();
            this.cmbAzienda = new System.Windows.Forms.ComboBox();
            this.lblCartellaBackup = new System.Windows.Forms.Label();
            this.txtCartellaBackup = new System.Windows.Forms.TextBox();
            this.btnSfogliaBackup = new System.Windows.Forms.Button();
            this.chkSovrascrivi = new System.Windows.Forms.CheckBox();
            this.btnBackup = new System.Windows.Forms.Button();
            this.lblFileRipristino = new System.Windows.Forms.Label();
            this.txtFileRipristino = new System.Windows.Forms.TextBox();
            this.btnSfogliaFile = new System.Windows.Forms.Button();
            this.lvSet = new System.Windows.Forms.ListView();
            this.lblCartellaDati = new System.Windows.Forms.Label();
            this.txtCartellaDati = new System.Windows.Forms.TextBox();
            this.btnSfogliaDati = new System.Windows.Forms.Button();
            this.btnRipristina = new System.Windows.Forms.Button();
            this.colPosizione = new System.Windows.Forms.ColumnHeader();
            this.colDatabase = new System.Windows.Forms.ColumnHeader();
            this.colDescrizione = new System.Windows.Forms.ColumnHeader();
            this.grpBackup.SuspendLayout();
            this.grpRipristino.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpBackup
            // 
            this.grpBackup.Controls.Add(this.lblTipo);
            this.grpBackup.Controls.Add(this.cmbTipo);
            this.grpBackup.Controls.Add(this.lblLicenziatario);
            this.grpBackup.Controls.Add(this.cmbLicenziatario);
            this.grpBackup.Controls.Add(this.lblAzienda);
            this.grpBackup.Controls.Add(this.cmbAzienda);
            this.grpBackup.Controls.Add(this.lblCartellaBackup);
            this.grpBackup.Controls.Add(this.txtCartellaBackup);
            this.grpBackup.Controls.Add(this.btnSfogliaBackup);
            this.grpBackup.Controls.Add(this.chkSovrascrivi);
            this.grpBackup.Controls.Add(this.btnBackup);
            this.grpBackup.Location = new System.Drawing.Point(8, 8);
            this.grpBackup.Name = "grpBackup";
            this.grpBackup.Size = new System.Drawing.Size(600, 160);
            this.grpBackup.TabIndex = 0;
            this.grpBackup.TabStop = false;
            this.grpBackup.Text = "Backup";
            // 
            // grpRipristino
            // 
            this.grpRipristino.Controls.Add(this.lblFileRipristino);
            this.grpRipristino.Controls.Add(this.txtFileRipristino);
            this.grpRipristino.Controls.Add(this.btnSfogliaFile);
            this.grpRipristino.Controls.Add(this.lvSet);
            this.grpRipristino.Controls.Add(this.lblCartellaDati);
            this.grpRipristino.Controls.Add(this.txtCartellaDati);
            this.grpRipristino.Controls.Add(this.btnSfogliaDati);
            this.grpRipristino.Controls.Add(this.btnRipristina);
            this.grpRipristino.Location = new System.Drawing.Point(8, 176);
            this.grpRipristino.Name = "grpRipristino";
            this.grpRipristino.Size = new System.Drawing.Size(600, 250);
            this.grpRipristino.TabIndex = 1;
            this.grpRipristino.TabStop = false;
            this.grpRipristino.Text = "Ripristino";
            // 
            // lblTipo
            // 
            this.lblTipo.AutoSize = true;
            this.lblTipo.Location = new System.Drawing.Point(10, 25);
            this.lblTipo.Name = "lblTipo";
            this.lblTipo.TabIndex = 0;
            this.lblTipo.Text = "Tipo backup:";
            // 
            // cmbTipo
            // 
            this.cmbTipo.Location = new System.Drawing.Point(130, 22);
            this.cmbTipo.Size = new System.Drawing.Size(200, 21);
            this.cmbTipo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTipo.Name = "cmbTipo";
            this.cmbTipo.TabIndex = 1;
            this.cmbTipo.SelectedIndexChanged += new System.EventHandler(this.cmbTipo_SelectedIndexChanged);
            // 
            // lblLicenziatario
            // 
            this.lblLicenziatario.AutoSize = true;
            this.lblLicenziatario.Location = new System.Drawing.Point(10, 52);
            this.lblLicenziatario.Name = "lblLicenziatario";
            this.lblLicenziatario.TabIndex = 2;
            this.lblLicenziatario.Text = "Licenziatario:";
            // 
            // cmbLicenziatario
            // 
            this.cmbLicenziatario.Location = new System.Drawing.Point(130, 49);
            this.cmbLicenziatario.Size = new System.Drawing.Size(200, 21);
            this.cmbLicenziatario.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLicenziatario.Name = "cmbLicenziatario";
            this.cmbLicenziatario.TabIndex = 3;
            this.cmbLicenziatario.SelectedIndexChanged += new System.EventHandler(this.cmbLicenziatario_SelectedIndexChanged);
            // 
            // lblAzienda
            // 
            this.lblAzienda.AutoSize = true;
            this.lblAzienda.Location = new System.Drawing.Point(10, 79);
            this.lblAzienda.Name = "lblAzienda";
            this.lblAzienda.TabIndex = 4;
            this.lblAzienda.Text = "Azienda:";
            // 
            // cmbAzienda
            // 
            this.cmbAzienda.Location = new System.Drawing.Point(130, 76);
            this.cmbAzienda.Size = new System.Drawing.Size(460, 21);
            this.cmbAzienda.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAzienda.Name = "cmbAzienda";
            this.cmbAzienda.TabIndex = 5;
            // 
            // lblCartellaBackup
            // 
            this.lblCartellaBackup.AutoSize = true;
            this.lblCartellaBackup.Location = new System.Drawing.Point(10, 106);
            this.lblCartellaBackup.Name = "lblCartellaBackup";
            this.lblCartellaBackup.TabIndex = 6;
            this.lblCartellaBackup.Text = "Cartella sul server:";
            // 
            // txtCartellaBackup
            // 
            this.txtCartellaBackup.Location = new System.Drawing.Point(130, 103);
            this.txtCartellaBackup.Size = new System.Drawing.Size(420, 20);
            this.txtCartellaBackup.Name = "txtCartellaBackup";
            this.txtCartellaBackup.TabIndex = 7;
            // 
            // btnSfogliaBackup
            // 
            this.btnSfogliaBackup.Location = new System.Drawing.Point(556, 101);
            this.btnSfogliaBackup.Size = new System.Drawing.Size(34, 23);
            this.btnSfogliaBackup.UseVisualStyleBackColor = true;
            this.btnSfogliaBackup.Name = "btnSfogliaBackup";
            this.btnSfogliaBackup.TabIndex = 8;
            this.btnSfogliaBackup.Text = "...";
            this.btnSfogliaBackup.Click += new System.EventHandler(this.btnSfogliaBackup_Click);
            // 
            // chkSovrascrivi
            // 
            this.chkSovrascrivi.Location = new System.Drawing.Point(130, 130);
            this.chkSovrascrivi.Size = new System.Drawing.Size(250, 17);
            this.chkSovrascrivi.UseVisualStyleBackColor = true;
            this.chkSovrascrivi.Name = "chkSovrascrivi";
            this.chkSovrascrivi.TabIndex = 9;
            this.chkSovrascrivi.Text = "Sovrascrivi il file di backup esistente";
            // 
            // btnBackup
            // 
            this.btnBackup.Location = new System.Drawing.Point(490, 128);
            this.btnBackup.Size = new System.Drawing.Size(100, 23);
            this.btnBackup.UseVisualStyleBackColor = true;
            this.btnBackup.Name = "btnBackup";
            this.btnBackup.TabIndex = 10;
            this.btnBackup.Text = "Backup";
            this.btnBackup.Click += new System.EventHandler(this.btnBackup_Click);
            // 
            // lblFileRipristino
            // 
            this.lblFileRipristino.AutoSize = true;
            this.lblFileRipristino.Location = new System.Drawing.Point(10, 25);
            this.lblFileRipristino.Name = "lblFileRipristino";
            this.lblFileRipristino.TabIndex = 0;
            this.lblFileRipristino.Text = "File di backup:";
            // 
            // txtFileRipristino
            // 
            this.txtFileRipristino.Location = new System.Drawing.Point(130, 22);
            this.txtFileRipristino.Size = new System.Drawing.Size(420, 20);
            this.txtFileRipristino.Name = "txtFileRipristino";
            this.txtFileRipristino.TabIndex = 1;
            this.txtFileRipristino.Validated += new System.EventHandler(this.txtFileRipristino_Validated);
            // 
            // btnSfogliaFile
            // 
            this.btnSfogliaFile.Location = new System.Drawing.Point(556, 20);
            this.btnSfogliaFile.Size = new System.Drawing.Size(34, 23);
            this.btnSfogliaFile.UseVisualStyleBackColor = true;
            this.btnSfogliaFile.Name = "btnSfogliaFile";
            this.btnSfogliaFile.TabIndex = 2;
            this.btnSfogliaFile.Text = "...";
            this.btnSfogliaFile.Click += new System.EventHandler(this.btnSfogliaFile_Click);
            // 
            // lvSet
            // 
            this.lvSet.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colPosizione,
            this.colDatabase,
            this.colDescrizione});
            this.lvSet.Location = new System.Drawing.Point(10, 50);
            this.lvSet.Size = new System.Drawing.Size(580, 130);
            this.lvSet.CheckBoxes = true;
            this.lvSet.FullRowSelect = true;
            this.lvSet.View = System.Windows.Forms.View.Details;
            this.lvSet.Name = "lvSet";
            this.lvSet.TabIndex = 3;
            // 
            // lblCartellaDati
            // 
            this.lblCartellaDati.AutoSize = true;
            this.lblCartellaDati.Location = new System.Drawing.Point(10, 192);
            this.lblCartellaDati.Name = "lblCartellaDati";
            this.lblCartellaDati.TabIndex = 4;
            this.lblCartellaDati.Text = "Cartella dei dati:";
            // 
            // txtCartellaDati
            // 
            this.txtCartellaDati.Location = new System.Drawing.Point(130, 189);
            this.txtCartellaDati.Size = new System.Drawing.Size(420, 20);
            this.txtCartellaDati.Name = "txtCartellaDati";
            this.txtCartellaDati.TabIndex = 5;
            // 
            // btnSfogliaDati
            // 
            this.btnSfogliaDati.Location = new System.Drawing.Point(556, 187);
            this.btnSfogliaDati.Size = new System.Drawing.Size(34, 23);
            this.btnSfogliaDati.UseVisualStyleBackColor = true;
            this.btnSfogliaDati.Name = "btnSfogliaDati";
            this.btnSfogliaDati.TabIndex = 6;
            this.btnSfogliaDati.Text = "...";
            this.btnSfogliaDati.Click += new System.EventHandler(this.btnSfogliaDati_Click);
            // 
            // btnRipristina
            // 
            this.btnRipristina.Location = new System.Drawing.Point(490, 216);
            this.btnRipristina.Size = new System.Drawing.Size(100, 23);
            this.btnRipristina.UseVisualStyleBackColor = true;
            this.btnRipristina.Name = "btnRipristina";
            this.btnRipristina.TabIndex = 7;
            this.btnRipristina.Text = "Ripristina";
            this.btnRipristina.Click += new System.EventHandler(this.btnRipristina_Click);
            // 
            // colPosizione
            // 
            this.colPosizione.Text = "Posizione";
            this.colPosizione.Width = 70;
            // 
            // colDatabase
            // 
            this.colDatabase.Text = "Database";
            this.colDatabase.Width = 200;
            // 
            // colDescrizione
            // 
            this.colDescrizione.Text = "Descrizione";
            this.colDescrizione.Width = 280;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus});
            this.statusStrip1.Location = new System.Drawing.Point(0, 434);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(616, 22);
            this.statusStrip1.TabIndex = 2;
            // 
            // lblStatus
            // 
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(0, 17);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(616, 456);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.grpRipristino);
            this.Controls.Add(this.grpBackup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Backup e Restore Archivi";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.grpBackup.ResumeLayout(false);
            this.grpBackup.PerformLayout();
            this.grpRipristino.ResumeLayout(false);
            this.grpRipristino.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox grpBackup;
        private System.Windows.Forms.GroupBox grpRipristino;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private System.Windows.Forms.Label lblTipo;
        private System.Windows.Forms.ComboBox cmbTipo;
        private System.Windows.Forms.Label lblLicenziatario;
        private System.Windows.Forms.ComboBox cmbLicenziatario;
        private System.Windows.Forms.Label lblAzienda;
        private System.Windows.Forms.ComboBox cmbAzienda;
        private System.Windows.Forms.Label lblCartellaBackup;
        private System.Windows.Forms.TextBox txtCartellaBackup;
        private System.Windows.Forms.Button btnSfogliaBackup;
        private System.Windows.Forms.CheckBox chkSovrascrivi;
        private System.Windows.Forms.Button btnBackup;
        private System.Windows.Forms.Label lblFileRipristino;
        private System.Windows.Forms.TextBox txtFileRipristino;
        private System.Windows.Forms.Button btnSfogliaFile;
        private System.Windows.Forms.ListView lvSet;
        private System.Windows.Forms.Label lblCartellaDati;
        private System.Windows.Forms.TextBox txtCartellaDati;
        private System.Windows.Forms.Button btnSfogliaDati;
        private System.Windows.Forms.Button btnRipristina;
        private System.Windows.Forms.ColumnHeader colPosizione;
        private System.Windows.Forms.ColumnHeader colDatabase;
        private System.Windows.Forms.ColumnHeader colDescrizione;
    }
}
