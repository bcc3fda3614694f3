namespace ZalvaVia.Tasks
{
    partial class TaskForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskForm));
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tabControl_TaskViewer = new System.Windows.Forms.TabControl();
            this.tabPage_WorkingTask = new System.Windows.Forms.TabPage();
            this.tabPage_CompletedTask = new System.Windows.Forms.TabPage();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.toolStrip_CompletedTask = new System.Windows.Forms.ToolStrip();
            this.toolStripButton_CompletedTaskFirst = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_CompletedTaskPrevious = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_CompletedTaskNext = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_CompletedTaskLast = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBox_CompletedTaskSearch = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripButton_CompletedTaskSearch = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.dateTimePicker_CompletedTask = new System.Windows.Forms.DateTimePicker();
            this.listView_CompletedTask = new System.Windows.Forms.ListView();
            this.listView_InProgressTask = new ListViewEx();
            this.tabControl_TaskViewer.SuspendLayout();
            this.tabPage_WorkingTask.SuspendLayout();
            this.tabPage_CompletedTask.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStrip_CompletedTask.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new System.Drawing.Point(0, 579);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1197, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tabControl_TaskViewer
            // 
            this.tabControl_TaskViewer.Controls.Add(this.tabPage_WorkingTask);
            this.tabControl_TaskViewer.Controls.Add(this.tabPage_CompletedTask);
            this.tabControl_TaskViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl_TaskViewer.Location = new System.Drawing.Point(0, 0);
            this.tabControl_TaskViewer.Name = "tabControl_TaskViewer";
            this.tabControl_TaskViewer.SelectedIndex = 0;
            this.tabControl_TaskViewer.Size = new System.Drawing.Size(1197, 579);
            this.tabControl_TaskViewer.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.tabControl_TaskViewer.TabIndex = 3;
            this.tabControl_TaskViewer.SelectedIndexChanged += new System.EventHandler(this.tabControl_TaskViewer_SelectedIndexChanged);
            // 
            // tabPage_WorkingTask
            // 
            this.tabPage_WorkingTask.Controls.Add(this.listView_InProgressTask);
            this.tabPage_WorkingTask.Location = new System.Drawing.Point(4, 22);
            this.tabPage_WorkingTask.Name = "tabPage_WorkingTask";
            this.tabPage_WorkingTask.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_WorkingTask.Size = new System.Drawing.Size(1189, 553);
            this.tabPage_WorkingTask.TabIndex = 0;
            this.tabPage_WorkingTask.Text = "Working Tasks";
            this.tabPage_WorkingTask.UseVisualStyleBackColor = true;
            // 
            // tabPage_CompletedTask
            // 
            this.tabPage_CompletedTask.Controls.Add(this.splitContainer1);
            this.tabPage_CompletedTask.Location = new System.Drawing.Point(4, 22);
            this.tabPage_CompletedTask.Name = "tabPage_CompletedTask";
            this.tabPage_CompletedTask.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_CompletedTask.Size = new System.Drawing.Size(1189, 553);
            this.tabPage_CompletedTask.TabIndex = 2;
            this.tabPage_CompletedTask.Text = "Completed Tasks";
            this.tabPage_CompletedTask.UseVisualStyleBackColor = true;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(3, 3);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.toolStrip_CompletedTask);
            this.splitContainer1.Panel1.Controls.Add(this.dateTimePicker_CompletedTask);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.listView_CompletedTask);
            this.splitContainer1.Size = new System.Drawing.Size(1183, 547);
            this.splitContainer1.SplitterDistance = 25;
            this.splitContainer1.TabIndex = 5;
            // 
            // toolStrip_CompletedTask
            // 
            this.toolStrip_CompletedTask.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip_CompletedTask.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton_CompletedTaskFirst,
            this.toolStripSeparator1,
            this.toolStripButton_CompletedTaskPrevious,
            this.toolStripSeparator2,
            this.toolStripButton_CompletedTaskNext,
            this.toolStripSeparator3,
            this.toolStripButton_CompletedTaskLast,
            this.toolStripSeparator4,
            this.toolStripLabel1,
            this.toolStripTextBox_CompletedTaskSearch,
            this.toolStripButton_CompletedTaskSearch,
            this.toolStripSeparator5,
            this.toolStripLabel2});
            this.toolStrip_CompletedTask.Location = new System.Drawing.Point(0, 0);
            this.toolStrip_CompletedTask.Name = "toolStrip_CompletedTask";
            this.toolStrip_CompletedTask.Size = new System.Drawing.Size(508, 25);
            this.toolStrip_CompletedTask.TabIndex = 3;
            this.toolStrip_CompletedTask.Text = "toolStrip1";
            // 
            // toolStripButton_CompletedTaskFirst
            // 
            this.toolStripButton_CompletedTaskFirst.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_CompletedTaskFirst.Image")));
            this.toolStripButton_CompletedTaskFirst.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_CompletedTaskFirst.Name = "toolStripButton_CompletedTaskFirst";
            this.toolStripButton_CompletedTaskFirst.Size = new System.Drawing.Size(48, 22);
            this.toolStripButton_CompletedTaskFirst.Text = "First";
            this.toolStripButton_CompletedTaskFirst.Click += new System.EventHandler(this.toolStripButton_CompletedTaskFirst_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton_CompletedTaskPrevious
            // 
            this.toolStripButton_CompletedTaskPrevious.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_CompletedTaskPrevious.Image")));
            this.toolStripButton_CompletedTaskPrevious.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_CompletedTaskPrevious.Name = "toolStripButton_CompletedTaskPrevious";
            this.toolStripButton_CompletedTaskPrevious.Size = new System.Drawing.Size(68, 22);
            this.toolStripButton_CompletedTaskPrevious.Text = "Previous";
            this.toolStripButton_CompletedTaskPrevious.Click += new System.EventHandler(this.toolStripButton_CompletedTaskPrevious_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton_CompletedTaskNext
            // 
            this.toolStripButton_CompletedTaskNext.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_CompletedTaskNext.Image")));
            this.toolStripButton_CompletedTaskNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_CompletedTaskNext.Name = "toolStripButton_CompletedTaskNext";
            this.toolStripButton_CompletedTaskNext.Size = new System.Drawing.Size(50, 22);
            this.toolStripButton_CompletedTaskNext.Text = "Next";
            this.toolStripButton_CompletedTaskNext.Click += new System.EventHandler(this.toolStripButton_CompletedTaskNext_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton_CompletedTaskLast
            // 
            this.toolStripButton_CompletedTaskLast.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_CompletedTaskLast.Image")));
            this.toolStripButton_CompletedTaskLast.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_CompletedTaskLast.Name = "toolStripButton_CompletedTaskLast";
            this.toolStripButton_CompletedTaskLast.Size = new System.Drawing.Size(47, 22);
            this.toolStripButton_CompletedTaskLast.Text = "Last";
            this.toolStripButton_CompletedTaskLast.Click += new System.EventHandler(this.toolStripButton_CompletedTaskLast_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(40, 22);
            this.toolStripLabel1.Text = "Search";
            // 
            // toolStripTextBox_CompletedTaskSearch
            // 
            this.toolStripTextBox_CompletedTaskSearch.Name = "toolStripTextBox_CompletedTaskSearch";
            this.toolStripTextBox_CompletedTaskSearch.Size = new System.Drawing.Size(100, 25);
            // 
            // toolStripButton_CompletedTaskSearch
            // 
            this.toolStripButton_CompletedTaskSearch.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_CompletedTaskSearch.Image")));
            this.toolStripButton_CompletedTaskSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_CompletedTaskSearch.Name = "toolStripButton_CompletedTaskSearch";
            this.toolStripButton_CompletedTaskSearch.Size = new System.Drawing.Size(51, 22);
            this.toolStripButton_CompletedTaskSearch.Text = "Start";
            this.toolStripButton_CompletedTaskSearch.Click += new System.EventHandler(this.toolStripButton_CompletedTaskSearch_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(62, 22);
            this.toolStripLabel2.Text = "Select Date";
            // 
            // dateTimePicker_CompletedTask
            // 
            this.dateTimePicker_CompletedTask.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePicker_CompletedTask.Location = new System.Drawing.Point(524, 3);
            this.dateTimePicker_CompletedTask.Name = "dateTimePicker_CompletedTask";
            this.dateTimePicker_CompletedTask.Size = new System.Drawing.Size(133, 20);
            this.dateTimePicker_CompletedTask.TabIndex = 4;
            this.dateTimePicker_CompletedTask.ValueChanged += new System.EventHandler(this.dateTimePicker_CompletedTask_ValueChanged);
            // 
            // listView_CompletedTask
            // 
            this.listView_CompletedTask.BackColor = System.Drawing.SystemColors.Window;
            this.listView_CompletedTask.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_CompletedTask.FullRowSelect = true;
            this.listView_CompletedTask.Location = new System.Drawing.Point(0, 0);
            this.listView_CompletedTask.Name = "listView_CompletedTask";
            this.listView_CompletedTask.ShowItemToolTips = true;
            this.listView_CompletedTask.Size = new System.Drawing.Size(1183, 518);
            this.listView_CompletedTask.TabIndex = 2;
            this.listView_CompletedTask.UseCompatibleStateImageBehavior = false;
            this.listView_CompletedTask.View = System.Windows.Forms.View.Details;
            // 
            // listView_InProgressTask
            // 
            this.listView_InProgressTask.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.listView_InProgressTask.BackColor = System.Drawing.SystemColors.Window;
            this.listView_InProgressTask.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_InProgressTask.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listView_InProgressTask.FullRowSelect = true;
            this.listView_InProgressTask.HideSelection = false;
            this.listView_InProgressTask.LabelEdit = true;
            this.listView_InProgressTask.Location = new System.Drawing.Point(3, 3);
            this.listView_InProgressTask.MultiSelect = false;
            this.listView_InProgressTask.Name = "listView_InProgressTask";
            this.listView_InProgressTask.Size = new System.Drawing.Size(1183, 547);
            this.listView_InProgressTask.TabIndex = 3;
            this.listView_InProgressTask.UseCompatibleStateImageBehavior = false;
            this.listView_InProgressTask.View = System.Windows.Forms.View.Details;
            // 
            // TaskForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Info;
            this.ClientSize = new System.Drawing.Size(1197, 601);
            this.Controls.Add(this.tabControl_TaskViewer);
            this.Controls.Add(this.statusStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TaskForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Task Viewer";
            this.Activated += new System.EventHandler(this.TaskForm_Activated);
            this.tabControl_TaskViewer.ResumeLayout(false);
            this.tabPage_WorkingTask.ResumeLayout(false);
            this.tabPage_CompletedTask.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.toolStrip_CompletedTask.ResumeLayout(false);
            this.toolStrip_CompletedTask.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.TabControl tabControl_TaskViewer;
        private System.Windows.Forms.TabPage tabPage_CompletedTask;
        private System.Windows.Forms.ListView listView_CompletedTask;
        private System.Windows.Forms.DateTimePicker dateTimePicker_CompletedTask;
        private System.Windows.Forms.ToolStrip toolStrip_CompletedTask;
        private System.Windows.Forms.ToolStripButton toolStripButton_CompletedTaskFirst;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButton_CompletedTaskPrevious;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolStripButton_CompletedTaskNext;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton toolStripButton_CompletedTaskLast;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBox_CompletedTaskSearch;
        private System.Windows.Forms.ToolStripButton toolStripButton_CompletedTaskSearch;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.TabPage tabPage_WorkingTask;
        private ListViewEx listView_InProgressTask;
        private System.Windows.Forms.SplitContainer splitContainer1;
    }
}
