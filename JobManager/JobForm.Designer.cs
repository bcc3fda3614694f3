using System.Windows.Forms;

namespace ZalvaVia.JobManager
{
    partial class JobForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JobForm));
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.comboBox_JobType = new System.Windows.Forms.ComboBox();
            this.comboBox_SiteNames = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox_LastError = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBox_FilterRule = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button_LocalFolder = new System.Windows.Forms.Button();
            this.textBox_Status = new System.Windows.Forms.TextBox();
            this.textBox_ElaspedTime = new System.Windows.Forms.TextBox();
            this.textBox_TransferredSize = new System.Windows.Forms.TextBox();
            this.textBox_ProcessedFiles = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.textBox_LocalFolder = new System.Windows.Forms.TextBox();
            this.textBox_RemoteFolder = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.textBox_JobName = new System.Windows.Forms.TextBox();
            this.button_Apply = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.textBox_StartTime = new System.Windows.Forms.TextBox();
            this.textBox_StopTime = new System.Windows.Forms.TextBox();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.textBox_StopTime);
            this.groupBox3.Controls.Add(this.textBox_StartTime);
            this.groupBox3.Controls.Add(this.comboBox_JobType);
            this.groupBox3.Controls.Add(this.comboBox_SiteNames);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.textBox_LastError);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.comboBox_FilterRule);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.button_LocalFolder);
            this.groupBox3.Controls.Add(this.textBox_Status);
            this.groupBox3.Controls.Add(this.textBox_ElaspedTime);
            this.groupBox3.Controls.Add(this.textBox_TransferredSize);
            this.groupBox3.Controls.Add(this.textBox_ProcessedFiles);
            this.groupBox3.Controls.Add(this.label17);
            this.groupBox3.Controls.Add(this.label16);
            this.groupBox3.Controls.Add(this.label15);
            this.groupBox3.Controls.Add(this.label14);
            this.groupBox3.Controls.Add(this.label13);
            this.groupBox3.Controls.Add(this.label12);
            this.groupBox3.Controls.Add(this.textBox_LocalFolder);
            this.groupBox3.Controls.Add(this.textBox_RemoteFolder);
            this.groupBox3.Controls.Add(this.label10);
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.textBox_JobName);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox3.Location = new System.Drawing.Point(0, 0);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(573, 496);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            // 
            // comboBox_JobType
            // 
            this.comboBox_JobType.FormattingEnabled = true;
            this.comboBox_JobType.Location = new System.Drawing.Point(139, 53);
            this.comboBox_JobType.Name = "comboBox_JobType";
            this.comboBox_JobType.Size = new System.Drawing.Size(387, 21);
            this.comboBox_JobType.TabIndex = 1;
            // 
            // comboBox_SiteNames
            // 
            this.comboBox_SiteNames.FormattingEnabled = true;
            this.comboBox_SiteNames.Location = new System.Drawing.Point(138, 90);
            this.comboBox_SiteNames.Name = "comboBox_SiteNames";
            this.comboBox_SiteNames.Size = new System.Drawing.Size(387, 21);
            this.comboBox_SiteNames.TabIndex = 2;
            this.comboBox_SiteNames.SelectedIndexChanged += new System.EventHandler(this.comboBox_SiteNames_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 98);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(89, 13);
            this.label3.TabIndex = 28;
            this.label3.Text = "Select Site Name";
            // 
            // textBox_LastError
            // 
            this.textBox_LastError.Location = new System.Drawing.Point(138, 442);
            this.textBox_LastError.Name = "textBox_LastError";
            this.textBox_LastError.ReadOnly = true;
            this.textBox_LastError.Size = new System.Drawing.Size(386, 20);
            this.textBox_LastError.TabIndex = 27;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 449);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 13);
            this.label2.TabIndex = 26;
            this.label2.Text = "Error Message";
            // 
            // comboBox_FilterRule
            // 
            this.comboBox_FilterRule.FormattingEnabled = true;
            this.comboBox_FilterRule.Location = new System.Drawing.Point(139, 188);
            this.comboBox_FilterRule.Name = "comboBox_FilterRule";
            this.comboBox_FilterRule.Size = new System.Drawing.Size(386, 21);
            this.comboBox_FilterRule.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 196);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 13);
            this.label1.TabIndex = 24;
            this.label1.Text = "Filter Rule";
            // 
            // button_LocalFolder
            // 
            this.button_LocalFolder.Location = new System.Drawing.Point(526, 127);
            this.button_LocalFolder.Name = "button_LocalFolder";
            this.button_LocalFolder.Size = new System.Drawing.Size(21, 20);
            this.button_LocalFolder.TabIndex = 2;
            this.button_LocalFolder.Text = "...";
            this.button_LocalFolder.UseVisualStyleBackColor = true;
            this.button_LocalFolder.Click += new System.EventHandler(this.button_LocalFolder_Click);
            // 
            // textBox_Status
            // 
            this.textBox_Status.Location = new System.Drawing.Point(139, 409);
            this.textBox_Status.Name = "textBox_Status";
            this.textBox_Status.ReadOnly = true;
            this.textBox_Status.Size = new System.Drawing.Size(386, 20);
            this.textBox_Status.TabIndex = 21;
            // 
            // textBox_ElaspedTime
            // 
            this.textBox_ElaspedTime.Location = new System.Drawing.Point(139, 369);
            this.textBox_ElaspedTime.Name = "textBox_ElaspedTime";
            this.textBox_ElaspedTime.ReadOnly = true;
            this.textBox_ElaspedTime.Size = new System.Drawing.Size(386, 20);
            this.textBox_ElaspedTime.TabIndex = 20;
            // 
            // textBox_TransferredSize
            // 
            this.textBox_TransferredSize.Location = new System.Drawing.Point(139, 330);
            this.textBox_TransferredSize.Name = "textBox_TransferredSize";
            this.textBox_TransferredSize.ReadOnly = true;
            this.textBox_TransferredSize.Size = new System.Drawing.Size(386, 20);
            this.textBox_TransferredSize.TabIndex = 19;
            // 
            // textBox_ProcessedFiles
            // 
            this.textBox_ProcessedFiles.Location = new System.Drawing.Point(139, 294);
            this.textBox_ProcessedFiles.Name = "textBox_ProcessedFiles";
            this.textBox_ProcessedFiles.ReadOnly = true;
            this.textBox_ProcessedFiles.Size = new System.Drawing.Size(386, 20);
            this.textBox_ProcessedFiles.TabIndex = 18;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(12, 416);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(37, 13);
            this.label17.TabIndex = 17;
            this.label17.Text = "Status";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(12, 376);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(98, 13);
            this.label16.TabIndex = 16;
            this.label16.Text = "Total Elasped Time";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(12, 301);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(81, 13);
            this.label15.TabIndex = 15;
            this.label15.Text = "Processed Files";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(12, 337);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(116, 13);
            this.label14.TabIndex = 14;
            this.label14.Text = "Transferred Size(Bytes)";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(12, 263);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(55, 13);
            this.label13.TabIndex = 11;
            this.label13.Text = "Stop Time";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(12, 230);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(55, 13);
            this.label12.TabIndex = 10;
            this.label12.Text = "Start Time";
            // 
            // textBox_LocalFolder
            // 
            this.textBox_LocalFolder.Location = new System.Drawing.Point(139, 127);
            this.textBox_LocalFolder.Name = "textBox_LocalFolder";
            this.textBox_LocalFolder.Size = new System.Drawing.Size(386, 20);
            this.textBox_LocalFolder.TabIndex = 3;
            this.textBox_LocalFolder.Leave += new System.EventHandler(this.textBox_LocalFolder_Leave);
            // 
            // textBox_RemoteFolder
            // 
            this.textBox_RemoteFolder.Location = new System.Drawing.Point(139, 157);
            this.textBox_RemoteFolder.Name = "textBox_RemoteFolder";
            this.textBox_RemoteFolder.Size = new System.Drawing.Size(386, 20);
            this.textBox_RemoteFolder.TabIndex = 4;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(12, 164);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(76, 13);
            this.label10.TabIndex = 5;
            this.label10.Text = "Remote Folder";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(12, 134);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(65, 13);
            this.label9.TabIndex = 4;
            this.label9.Text = "Local Folder";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(12, 61);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(51, 13);
            this.label8.TabIndex = 2;
            this.label8.Text = "Job Type";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 26);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(55, 13);
            this.label7.TabIndex = 1;
            this.label7.Text = "Job Name";
            // 
            // textBox_JobName
            // 
            this.textBox_JobName.Location = new System.Drawing.Point(139, 19);
            this.textBox_JobName.Name = "textBox_JobName";
            this.textBox_JobName.Size = new System.Drawing.Size(386, 20);
            this.textBox_JobName.TabIndex = 0;
            // 
            // button_Apply
            // 
            this.button_Apply.Location = new System.Drawing.Point(450, 519);
            this.button_Apply.Name = "button_Apply";
            this.button_Apply.Size = new System.Drawing.Size(75, 23);
            this.button_Apply.TabIndex = 1;
            this.button_Apply.Text = "Apply";
            this.button_Apply.UseVisualStyleBackColor = true;
            this.button_Apply.Click += new System.EventHandler(this.button_Apply_Click);
            // 
            // textBox_StartTime
            // 
            this.textBox_StartTime.Location = new System.Drawing.Point(138, 227);
            this.textBox_StartTime.Name = "textBox_StartTime";
            this.textBox_StartTime.ReadOnly = true;
            this.textBox_StartTime.Size = new System.Drawing.Size(386, 20);
            this.textBox_StartTime.TabIndex = 29;
            // 
            // textBox_StopTime
            // 
            this.textBox_StopTime.Location = new System.Drawing.Point(138, 263);
            this.textBox_StopTime.Name = "textBox_StopTime";
            this.textBox_StopTime.ReadOnly = true;
            this.textBox_StopTime.Size = new System.Drawing.Size(386, 20);
            this.textBox_StopTime.TabIndex = 30;
            // 
            // JobForm
            // 
            this.ClientSize = new System.Drawing.Size(573, 554);
            this.Controls.Add(this.button_Apply);
            this.Controls.Add(this.groupBox3);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "JobForm";
            this.Text = "Job ";
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private GroupBox groupBox3;
		private TextBox textBox_JobName;
		private Label label7;
		private TextBox textBox_Status;
		private TextBox textBox_ElaspedTime;
		private TextBox textBox_TransferredSize;
		private TextBox textBox_ProcessedFiles;
		private Label label17;
		private Label label16;
		private Label label15;
		private Label label14;
		private Label label13;
		private Label label12;
		private TextBox textBox_LocalFolder;
		private TextBox textBox_RemoteFolder;
		private Label label10;
		private Label label9;
		private Label label8;
		private Button button_Apply;
		private Button button_LocalFolder;
		private FolderBrowserDialog folderBrowserDialog1;
		private ComboBox comboBox_FilterRule;
		private Label label1;
		private TextBox textBox_LastError;
		private Label label2;
		private ComboBox comboBox_SiteNames;
		private Label label3;
		private ComboBox comboBox_JobType;
		private TextBox textBox_StopTime;
		private TextBox textBox_StartTime;
	}
}
