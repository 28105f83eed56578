namespace BrariTo.App
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelLicence = new System.Windows.Forms.Label();
            this.propertyGridSettings = new System.Windows.Forms.PropertyGrid();
            this.dataGridViewFolders = new System.Windows.Forms.DataGridView();
            this.columnFolderPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnExtension = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnRevisionCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonTestFtp = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewFolders)).BeginInit();
            this.SuspendLayout();
            // 
            // labelLicence
            // 
            this.labelLicence.Location = new System.Drawing.Point(12, 9);
            this.labelLicence.Name = "labelLicence";
            this.labelLicence.Size = new System.Drawing.Size(660, 23);
            // 
            // propertyGridSettings
            // 
            this.propertyGridSettings.Location = new System.Drawing.Point(12, 35);
            this.propertyGridSettings.Name = "propertyGridSettings";
            this.propertyGridSettings.Size = new System.Drawing.Size(320, 380);
            // 
            // dataGridViewFolders
            // 
            this.dataGridViewFolders.AutoGenerateColumns = false;
            this.dataGridViewFolders.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnFolderPath,
            this.columnExtension,
            this.columnRevisionCount});
            this.dataGridViewFolders.Location = new System.Drawing.Point(342, 35);
            this.dataGridViewFolders.Name = "dataGridViewFolders";
            this.dataGridViewFolders.Size = new System.Drawing.Size(330, 380);
            // 
            // columnFolderPath
            // 
            this.columnFolderPath.DataPropertyName = "FolderPath";
            this.columnFolderPath.HeaderText = "Klasör";
            this.columnFolderPath.Name = "columnFolderPath";
            // 
            // columnExtension
            // 
            this.columnExtension.DataPropertyName = "Extension";
            this.columnExtension.HeaderText = "Uzantı";
            this.columnExtension.Name = "columnExtension";
            // 
            // columnRevisionCount
            // 
            this.columnRevisionCount.DataPropertyName = "RevisionCount";
            this.columnRevisionCount.HeaderText = "Revizyon";
            this.columnRevisionCount.Name = "columnRevisionCount";
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(516, 425);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.Text = "Kaydet";
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonTestFtp
            // 
            this.buttonTestFtp.Location = new System.Drawing.Point(597, 425);
            this.buttonTestFtp.Name = "buttonTestFtp";
            this.buttonTestFtp.Size = new System.Drawing.Size(75, 23);
            this.buttonTestFtp.Text = "Ftp Test";
            this.buttonTestFtp.Click += new System.EventHandler(this.buttonTestFtp_Click);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(684, 460);
            this.Controls.Add(this.labelLicence);
            this.Controls.Add(this.propertyGridSettings);
            this.Controls.Add(this.dataGridViewFolders);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonTestFtp);
            this.Name = "MainForm";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewFolders)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labelLicence;
        private System.Windows.Forms.PropertyGrid propertyGridSettings;
        private System.Windows.Forms.DataGridView dataGridViewFolders;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFolderPath;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnExtension;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnRevisionCount;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonTestFtp;
    }
}
