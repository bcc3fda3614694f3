/*
 * Shows a window listing scheduled jobs and lets the user add, edit, delete, stop, start and
 * resume them. One static form instance is built when the class is first used. Its constructor
 * reads job files from the configured folder into the shared static scheduleJobs dictionary, keyed
 * by full file path, builds the list view columns, and starts a background thread that refreshes
 * the rows about once a second or whenever autoEvent is set. A refresh called from another thread
 * is marshalled to the list view's owning thread; it drops rows whose job is no longer in the
 * dictionary and adds or updates a row for each remaining job, matched by job id. The toolbar
 * buttons and context menu items act on the Job stored in each row's Tag and then refresh.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using ZalvaVia.GlobalObjects;
using ZalvaVia.SupportUtils;

namespace ZalvaVia.JobManager
{
    /// <summary>
    /// The main schedule job form
    /// </summary>
    public class JobManagerForm : Form
    {
        #region Schedule Jobs
        /// <summary>
        /// Defines for the job listview all columns
        /// </summary>
        private static readonly Dictionary<string, int> ScheduleJobItems = new Dictionary<string, int>()
        {
            {"JobName",100},
            {"Type",80},
            {"Status",80},
            {"StartTime",130},
            {"ScanedFiles",100},
            {"SucceededFiles",100},
            {"SkippedFiles",100},
            {"FailedFiles",100},
            {"Transferred",100},
            {"CurrentFile",300}
        };

        /// <summary>
        /// All the current schedule jobs, identified by job file names and a job object each.
        /// </summary>
        public static Dictionary<string, Job> scheduleJobs = new Dictionary<string, Job>();


        public delegate void DisplayScheduleJobsDlgt(Job job);

        /// <summary>
        /// Static wake-up signal for the update thread, set by FormClosed and by the finalizer.
        /// Being auto-reset, it clears itself as soon as it releases a wait.
        /// </summary>
        public static AutoResetEvent autoEvent = new AutoResetEvent(false);
        #endregion

        #region Static and Constructor, Destroyer
        /// <summary>
        /// Opens the manager window without blocking the caller. Reading Handle first makes the
        /// calling thread create, and so own, the form's window. The helper thread then finds
        /// InvokeRequired true and hands ShowDialog back to that owning thread through Invoke. The
        /// calling thread therefore needs a running message loop to process that Invoke.
        /// </summary>
        public static void DisplayJobForm()
        {
            // Touching jobManagerForm guarantees the static form exists, and the Handle getter
            // creates its window on this thread if it has none yet.
            IntPtr handle = jobManagerForm.Handle;
            Thread showJobManagerForm = new Thread(ShowJobManagerForm);
            showJobManagerForm.Name = "ShowJobManagerFormThread";
            // A background thread does not keep the process alive at exit.
            showJobManagerForm.IsBackground = true;
            showJobManagerForm.Start();
        }

        /// <summary>
        /// Static initializers run in textual order, so ScheduleJobItems, scheduleJobs and
        /// autoEvent, all declared above, already exist when this constructor runs and uses them.
        /// Moving this field above them would hand the constructor null fields.
        /// </summary>
        private static JobManagerForm jobManagerForm = new JobManagerForm();

        /// <summary>
        /// Runs first on the helper thread from DisplayJobForm and re-enters itself on the owning
        /// thread via Invoke. There it opens the dialog, or activates it if it is already visible,
        /// so a second DisplayJobForm while the window is open only brings it forward.
        /// </summary>
        private static void ShowJobManagerForm()
        {
            if (jobManagerForm.InvokeRequired)
            {
                ShowJobManagerFormDlgt method = ShowJobManagerForm;
                // Invoke blocks this helper thread until the call returns on the owning thread,
                // which for ShowDialog is when the window closes.
                jobManagerForm.Invoke(method);
            }
            else
            {
                if (jobManagerForm.Visible == false)
                {
                    // For the form to display properly in the Invoke methods, we use ShowDialog() to force a modal form display
                    jobManagerForm.ShowDialog();
                    // Mono destroys the window of a closed dialog. A new one is made on this
                    // thread, so the update thread still refreshes the list here while it is closed.
                    IntPtr handle = jobManagerForm.Handle;
                }
                else
                {
                    // The form was already displayed. Just bring it in activeted mode for the user to view it.
                    jobManagerForm.Activate();
                }
            }
        }

        /// <summary>
        /// Order matters. Jobs are loaded before any control exists. InitializeComponent must run
        /// before InitJobListView because it creates listView_ScheduleJobs. The final refresh fills
        /// the rows at once instead of waiting up to a second for the update thread's first pass.
        /// </summary>
        public JobManagerForm()
        {
            // Load the jobs first
            LoadScheduleJobsFromDisk();

            // Required for Windows Form Designer support
            InitializeComponent();
            
            InitJobListView();

            // Start a new thread to update the job listview at regular
            System.Threading.Thread updateJobFormThread = new Thread(new ThreadStart(this.UpdateScheduleJobForm));
            updateJobFormThread.Name = "updateJobFormThread";
            updateJobFormThread.IsBackground = true;
            updateJobFormThread.Start();

            ReFreshScheduleJobsView();
        }

        /// <summary>
        /// Setting autoEvent here only triggers one more refresh pass; the loop itself ends only
        /// when GlobalConfig.IsRunning becomes false.
        /// </summary>
        ~JobManagerForm()
        {
            autoEvent.Set();
        }
        #endregion

        /// <summary>
        /// Background refresh loop that runs independently of whether the window is shown. WaitAny
        /// returns after one second, or earlier when autoEvent or GlobalConfig.StopEvent is
        /// signalled. A refresh follows in every case, so the list is redrawn roughly once per
        /// second and immediately after a Set. IsRunning is read only at the top of each pass.
        /// </summary>
        private void UpdateScheduleJobForm()
        {
            WaitHandle[] events = new WaitHandle[] { autoEvent, GlobalConfig.StopEvent };
            while (GlobalConfig.IsRunning)
            {
                // The return value is ignored, so timeout and signal are handled alike. Because
                // autoEvent auto-resets, several Set calls made before this wait collapse into one
                // early wake.
                WaitHandle.WaitAny(events, 1000);    // For each second
                ReFreshScheduleJobsView();
            }
        }

        #region custom listview columns
        /// <summary>
        /// Initialize the list view
        /// </summary>
        private void InitJobListView()
        {
            // Only items are cleared, not columns, so each further call would append another ten
            // columns.
            this.listView_ScheduleJobs.Items.Clear();
            foreach (string keyName in ScheduleJobItems.Keys)
            {
                // Columns follow the enumeration order of ScheduleJobItems, each value giving the
                // width in pixels. RefreshScheduleJob writes sub-items by position, so that order
                // must stay as listed, from JobName at 0 to CurrentFile at 9.
                this.listView_ScheduleJobs.Columns.Add(keyName, ScheduleJobItems[keyName], HorizontalAlignment.Left);
            }

            // Specify the image size for each item
            this.listView_ScheduleJobs.SmallImageList = this.imageList1;
        }
        #endregion

        #region Process Jobs
        /// <summary>
        /// Read the schedule jobs from the job files in the schedule job folder
        /// </summary>
        public static void LoadScheduleJobsFromDisk()
        {
            // Get all the files under the schedule job folder
            try
            {
                // GetFiles returns full paths, and the full path is the key in scheduleJobs. The
                // refresh and delete code look jobs up by job.JobFileName, so that property has to
                // hold the same full path.
                string[] jobFiles = Directory.GetFiles(GlobalConfig.ScheduleJobsFolder);
                foreach (string jobFile in jobFiles)
                {
                    string jobFileName = Path.GetFileName(jobFile);
                    string[] parts = jobFileName.Split('.');
                    // A name must split into at least four dot-separated parts: a.b.c.d gives four
                    // and is accepted, while job.json gives two and is logged and skipped.
                    if (parts.Length < 4)
                    {
                        EventManager.WriteMessage(107, "LoadScheduleJobsFromDisk", EventLevel.Error, "Schedule job " + jobFile
                            + " is not a valid job file name.");
                        continue;
                    }

                    FileInfo jobFileInfo = new FileInfo(jobFile);
                    // Files already loaded are skipped, so calling this again only adds new files.
                    // Entries whose files have since vanished from disk stay in the dictionary.
                    if ( scheduleJobs.ContainsKey(jobFile))
                    {
                        continue;
                    }
                    Job job = new Job();
                    // When LoadFromDisk returns false, the file is skipped without a message here.
                    if (job.LoadFromDisk(jobFile))
                    {
                        job.updatedTime = jobFileInfo.LastWriteTime;
                        // This Job object was just created and has not been started, so a saved
                        // running status is turned into stopped.
                        if (job.status == JobStatus.running)
                        {
                            job.status = JobStatus.stopped;
                        }

                        // Locked because the update thread reads scheduleJobs under the same lock.
                        lock (scheduleJobs)
                        {
                            // Add the job to the schedule job list
                            scheduleJobs.Add(jobFile, job);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string log = "Load schedule jobs failed with error:" + e.Message;
                EventManager.WriteMessage(136, "Load schedule job", EventLevel.Error, log);
                // Any failure, including a missing folder, aborts the rest of the load. The jobs
                // read so far stay, so the form that loads them from its static field still opens.
            }
        }

        /// <summary>
        /// Refresh the Job's display in the listview.
        /// Check if the job is removed or updated and refresh the item in the list
        /// </summary>
        public void ReFreshScheduleJobsView()
        {
            // Called from the constructor, the update thread and each button handler. When
            // InvokeRequired reports another thread, the method re-invokes itself on the owner
            // thread and returns, blocking until that pass finishes, so the list view work below
            // runs on the owner thread.
            try
            {
                // First, let remove the deleted jobs
                if (this.listView_ScheduleJobs.InvokeRequired)
                {
                    ShowJobManagerFormDlgt method = this.ReFreshScheduleJobsView;
                    this.listView_ScheduleJobs.Invoke(method);
                    return;
                }

                // Removal takes two passes because removing from Items while the foreach
                // enumerates it would break the enumeration.
                List<ListViewItem> itemsToBeDeleted = new List<ListViewItem>();
                foreach (ListViewItem item in this.listView_ScheduleJobs.Items)
                {

                    Job job = (Job)item.Tag;
                    lock (scheduleJobs)
                    {
                        // A row survives only while its job's file name is still a key;
                        // DeleteSelectJobs removing the key is what makes the row disappear here.
                        if (!scheduleJobs.ContainsKey(job.JobFileName))
                        {
                            itemsToBeDeleted.Add(item);
                        }
                    }
                }

                foreach (ListViewItem item in itemsToBeDeleted)
                {
                    this.listView_ScheduleJobs.Items.Remove(item);
                }

                // add new job or update job
                lock (scheduleJobs)
                {
                    // BeginUpdate and EndUpdate suspend redrawing so the batch paints once. The
                    // lock is held on the owner thread for the whole batch, so a concurrent load
                    // waits until all rows are written.
                    if (scheduleJobs.Count > 0)
                    {
                        this.listView_ScheduleJobs.BeginUpdate();
                        foreach (Job job in scheduleJobs.Values)
                        {
                            RefreshScheduleJob(job);
                        }
                        this.listView_ScheduleJobs.EndUpdate();
                    }
                }


            }
            catch (Exception e)
            {
                // Errors from this pass, including one raised by Invoke itself, are shown in a
                // message box centred on this form rather than logged.
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show("Refresh schedule job view failed with error:" + e.Message,
                   "ReFreshScheduleJobsView", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Add a new job into the job ListView control. if the job already existed in the list, just replace it properties.
        /// </summary>
        /// <param name="job">The job to be refreshed</param>
        private void RefreshScheduleJob(Job job)
        {
            // Finds the existing row by comparing jobId with each row's tagged Job, a linear scan.
            // A full refresh of n jobs over n rows therefore costs up to n times n comparisons.
            try
            {
                bool bOldJobUpdated = false;

                for (int i = 0; i < this.listView_ScheduleJobs.Items.Count; i++)
                {
                    ListViewItem item = this.listView_ScheduleJobs.Items[i];
                    Job lvJob = (Job)item.Tag;
                    if (lvJob.jobId.Equals(job.jobId))
                    {
                        // Index 2 is the Status column. Name (0) and Type (1) are written only
                        // when a row is created, so an existing row keeps the name and type it was
                        // added with. The eight writes end at index 9, CurrentFile, the last of
                        // the ten columns.
                        int index = 2;
						item.SubItems[index++].Text = job.status.ToString();
						// The custom format gives year-month-day, a literal T, then
						// hour:minute:second, with no fractional seconds or time zone.
						item.SubItems[index++].Text = job.StartTime.ToString("yyyy-MM-ddTHH:mm:ss");
                        // processedFiles fills the column headed ScanedFiles.
                        item.SubItems[index++].Text = job.processedFiles.ToString();
						item.SubItems[index++].Text = job.succeededFiles.ToString();
						item.SubItems[index++].Text = job.skippedFiles.ToString();
						item.SubItems[index++].Text = job.failedFiles.ToString();
                        // transferredSize is shown as its raw ToString text, with no unit
                        // conversion.
                        item.SubItems[index++].Text = job.transferredSize.ToString();
						item.SubItems[index++].Text = job.currentFile;
                        bOldJobUpdated = true;
                        break;
                    }
                }

                // A job with no matching row gets a new one. The array is sized by Columns.Count,
                // ten after InitJobListView, and filled in the same column order.
                if (!bOldJobUpdated)
                {
                    // Need to add new items the the ListView
                    string[] tmpLine = new string[this.listView_ScheduleJobs.Columns.Count];
                    int colIndex = 0;
                    tmpLine[colIndex++] = job.name;
                    tmpLine[colIndex++] = job.jobType.ToString();
					tmpLine[colIndex++] = job.status.ToString();
					tmpLine[colIndex++] = job.StartTime.ToString("yyyy-MM-ddTHH:mm:ss");
                    tmpLine[colIndex++] = job.processedFiles.ToString();
					tmpLine[colIndex++] = job.succeededFiles.ToString();
					tmpLine[colIndex++] = job.skippedFiles.ToString();
					tmpLine[colIndex++] = job.failedFiles.ToString();
                    tmpLine[colIndex++] = job.transferredSize.ToString();
					tmpLine[colIndex++] = job.currentFile;
                    // Image 0 is set both through the constructor and the property. Tag keeps the
                    // Job itself, which the deletion pass and every button handler cast back.
                    ListViewItem li = new ListViewItem(tmpLine, 0);
                    li.ImageIndex = 0;
                    li.Tag = job;
                    this.listView_ScheduleJobs.Items.Add(li);
                }

            }
            catch (Exception e)
            {
                // Errors are logged only for this job, and ReFreshScheduleJobsView carries on with
                // the next one.
                EventManager.WriteMessage(100, "UpdateScheduleJob", EventLevel.Error, "UpdateScheduleJob failed with error:" + e.Message);
            }
        }
        #endregion

        #region Controls Event Handler
        private void JobManager_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The dialog is modal, so the refresh runs only after it closes. The new row appears only
        /// if the job is in scheduleJobs by then.
        /// </summary>
        private void toolStripButton_AddNewJob_Click(object sender, EventArgs e)
        {
            try
            {
                //Display JobForm to add it
                JobForm jobForm = new JobForm();
                jobForm.Text = "Add new job";
                jobForm.StartPosition = FormStartPosition.CenterParent;
                jobForm.ShowDialog();

                // Refresh the schedule jobs after it was created
                ReFreshScheduleJobsView();
            }
            catch (Exception exp)
            {
                string log = "Add new job failed with error:" + exp.Message;
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show(log, "Add new job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                EventManager.WriteMessage(205, "Add new job", EventLevel.Error, log);
            }
        }

        /// <summary>
        /// Only the first selected row is edited, even when several are selected. The dialog gets
        /// the same Job instance held in the row's Tag, and the refresh afterwards rewrites that
        /// row's status columns from it.
        /// </summary>
        private void EditSelectJobs()
        {
            try
            {
                if (this.listView_ScheduleJobs.SelectedItems.Count == 0)
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                    MessageBox.Show("Please select a job.", "Edit job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                ListViewItem item = this.listView_ScheduleJobs.SelectedItems[0];
                Job job = (Job)item.Tag;

                //Display JobForm to edit it
                JobForm jobForm = new JobForm(job);
                jobForm.Text = "Edit job";
                jobForm.StartPosition = FormStartPosition.CenterParent;
                jobForm.ShowDialog();

                // Refresh the schedule jobs after it was edited
                ReFreshScheduleJobsView();
            }
            catch (Exception exp)
            {
                string log = "Edit selected job failed with error:" + exp.Message;
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show(log, "Edit job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                EventManager.WriteMessage(223, "Edit job", EventLevel.Error, log);
            }
        }

        private void toolStripButton_EditScheduleJob_Click(object sender, EventArgs e)
        {
            EditSelectJobs();
        }

        /// <summary>
        /// There is no selection check here: with nothing selected the loop is skipped and only a
        /// refresh happens. For each job, a running one is stopped first, then its file is deleted,
        /// then its key is removed. An exception part way stops the loop, leaving earlier jobs
        /// removed, later ones untouched, and skipping the refresh.
        /// </summary>
        private void DeleteSelectJobs()
        {
            try
            {
                foreach (ListViewItem item in this.listView_ScheduleJobs.SelectedItems)
                {
                    Job job = (Job)item.Tag;
                    if (job.status == JobStatus.running)
                    {
                        job.Stop();
                    }

                    File.Delete(job.JobFileName);

                    lock (scheduleJobs)
                    {
                        if (scheduleJobs.ContainsKey(job.JobFileName))
                        {
                            scheduleJobs.Remove(job.JobFileName);
                        }
                    }
                }

                // Refresh the schedule jobs after they were deleted
                ReFreshScheduleJobsView();
            }
            catch (Exception e)
            {
                string log = "Delete selected jobs failed with error:" + e.Message;
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show(log, "Delete job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                EventManager.WriteMessage(240, "Delete job", EventLevel.Error, log);
            }
        }

        private void toolStripButton_DeleteSelectedJob_Click(object sender, EventArgs e)
        {
            DeleteSelectJobs();

        }

        /// <summary>
        /// Stop is called on every selected job whatever its status, whereas DeleteSelectJobs stops
        /// only running jobs.
        /// </summary>
        private void StopSelectJobs()
        {
            try
            {
                if (this.listView_ScheduleJobs.SelectedItems.Count == 0)
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                    MessageBox.Show("Please select a job.", "Stop job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                foreach (ListViewItem item in this.listView_ScheduleJobs.SelectedItems)
                {
                    Job job = (Job)item.Tag;
                    job.Stop();
                }

                // Refresh the schedule jobs after they were stopped
                ReFreshScheduleJobsView();
            }
            catch (Exception e)
            {
                string log = "Stop selected job failed with error:" + e.Message;
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show(log, "Stop job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                EventManager.WriteMessage(288, "Stop job", EventLevel.Error, log);
            }
        }

        private void toolStripButton_StopSelectJob_Click(object sender, EventArgs e)
        {
            StopSelectJobs();
        }

        /// <summary>
        /// Shared by start and resume. The start buttons and menu items pass false, the resume ones
        /// pass true, and the flag goes unchanged to Job.Start. StartTime is reset to the current
        /// local time before every start, resume included, so the column shows the latest launch.
        /// </summary>
        private void StartSelectJobs(bool resumeJob)
        {
            try
            {
                if (this.listView_ScheduleJobs.SelectedItems.Count == 0)
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                    MessageBox.Show("Please select a job.", "Start job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                foreach (ListViewItem item in this.listView_ScheduleJobs.SelectedItems)
                {
                    Job job = (Job)item.Tag;
                    job.StartTime = DateTime.Now;
                    job.Start(resumeJob);
                }

                // Refresh the schedule jobs after they were started
                ReFreshScheduleJobsView();
            }
            catch (Exception e)
            {
                string log = "Start selected job failed with error:" + e.Message;
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show(log, "Start job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                EventManager.WriteMessage(315, "Start job", EventLevel.Error, log);
            }
        }

        private void toolStripButton_StartSelectJob_Click(object sender, EventArgs e)
        {
            StartSelectJobs(false);
        }

        private void startJobToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartSelectJobs(false);
        }

        private void stopJobToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StopSelectJobs();
        }

        private void deleteJobToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteSelectJobs();
        }

        private void editJobToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EditSelectJobs();
        }
        #endregion

        private void toolStripButton_ResumeSelectJob_Click(object sender, EventArgs e)
        {
            StartSelectJobs(true);
        }

        private void resumeJobToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartSelectJobs(true);
        }

        /// <summary>
        /// Setting autoEvent gives the update thread an immediate refresh instead of waiting out
        /// the rest of its one-second timeout.
        /// </summary>
        private void JobManagerForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Wake up the update thread
            autoEvent.Set();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // imageList1 and contextMenuStrip1 were created with components as their container, so
            // disposing it releases them.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Forms Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JobManagerForm));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.miniToolStrip = new System.Windows.Forms.ToolStrip();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.listView_ScheduleJobs = new ZalvaVia.SupportUtils.DoubleBufferedListView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopJobToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editJobToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteJobToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resumeJobToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton_AddNewJob = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_DeleteSelectJob = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_EditScheduleJob = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_StopSelectJob = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_StartSelectJob = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_ResumeSelectJob = new System.Windows.Forms.ToolStripButton();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Clock-icon.png");
            this.imageList1.Images.SetKeyName(1, "history2.png");
            // 
            // miniToolStrip
            // 
            this.miniToolStrip.AutoSize = false;
            this.miniToolStrip.CanOverflow = false;
            this.miniToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.miniToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.miniToolStrip.Location = new System.Drawing.Point(223, 3);
            this.miniToolStrip.Name = "miniToolStrip";
            this.miniToolStrip.Size = new System.Drawing.Size(909, 25);
            this.miniToolStrip.TabIndex = 3;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.listView_ScheduleJobs);
            this.tabPage1.Controls.Add(this.toolStrip1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(1209, 384);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Schedule Jobs";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // listView_ScheduleJobs
            // 
            this.listView_ScheduleJobs.ContextMenuStrip = this.contextMenuStrip1;
            this.listView_ScheduleJobs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_ScheduleJobs.FullRowSelect = true;
            this.listView_ScheduleJobs.Location = new System.Drawing.Point(3, 28);
            this.listView_ScheduleJobs.Name = "listView_ScheduleJobs";
            this.listView_ScheduleJobs.ShowItemToolTips = true;
            this.listView_ScheduleJobs.Size = new System.Drawing.Size(1203, 353);
            this.listView_ScheduleJobs.TabIndex = 1;
            this.listView_ScheduleJobs.UseCompatibleStateImageBehavior = false;
            this.listView_ScheduleJobs.View = System.Windows.Forms.View.Details;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startToolStripMenuItem,
            this.stopJobToolStripMenuItem,
            this.editJobToolStripMenuItem,
            this.deleteJobToolStripMenuItem,
            this.resumeJobToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(133, 114);
            // 
            // startToolStripMenuItem
            // 
            this.startToolStripMenuItem.Name = "startToolStripMenuItem";
            this.startToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.startToolStripMenuItem.Text = "Start Job";
            this.startToolStripMenuItem.Click += new System.EventHandler(this.startJobToolStripMenuItem_Click);
            // 
            // stopJobToolStripMenuItem
            // 
            this.stopJobToolStripMenuItem.Name = "stopJobToolStripMenuItem";
            this.stopJobToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.stopJobToolStripMenuItem.Text = "Stop Job";
            this.stopJobToolStripMenuItem.Click += new System.EventHandler(this.stopJobToolStripMenuItem_Click);
            // 
            // editJobToolStripMenuItem
            // 
            this.editJobToolStripMenuItem.Name = "editJobToolStripMenuItem";
            this.editJobToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.editJobToolStripMenuItem.Text = "Edit Job";
            this.editJobToolStripMenuItem.Click += new System.EventHandler(this.editJobToolStripMenuItem_Click);
            // 
            // deleteJobToolStripMenuItem
            // 
            this.deleteJobToolStripMenuItem.Name = "deleteJobToolStripMenuItem";
            this.deleteJobToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.deleteJobToolStripMenuItem.Text = "Delete Job";
            this.deleteJobToolStripMenuItem.Click += new System.EventHandler(this.deleteJobToolStripMenuItem_Click);
            // 
            // resumeJobToolStripMenuItem
            // 
            this.resumeJobToolStripMenuItem.Name = "resumeJobToolStripMenuItem";
            this.resumeJobToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.resumeJobToolStripMenuItem.Text = "Resume Job";
            this.resumeJobToolStripMenuItem.Click += new System.EventHandler(this.resumeJobToolStripMenuItem_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton_AddNewJob,
            this.toolStripSeparator1,
            this.toolStripButton_DeleteSelectJob,
            this.toolStripButton_EditScheduleJob,
            this.toolStripSeparator3,
            this.toolStripButton_StopSelectJob,
            this.toolStripSeparator4,
            this.toolStripButton_StartSelectJob,
            this.toolStripSeparator2,
            this.toolStripButton_ResumeSelectJob});
            this.toolStrip1.Location = new System.Drawing.Point(3, 3);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1203, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton_AddNewJob
            // 
            this.toolStripButton_AddNewJob.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_AddNewJob.Image")));
            this.toolStripButton_AddNewJob.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_AddNewJob.Name = "toolStripButton_AddNewJob";
            this.toolStripButton_AddNewJob.Size = new System.Drawing.Size(90, 22);
            this.toolStripButton_AddNewJob.Text = "Add New Job";
            this.toolStripButton_AddNewJob.Click += new System.EventHandler(this.toolStripButton_AddNewJob_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton_DeleteSelectJob
            // 
            this.toolStripButton_DeleteSelectJob.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_DeleteSelectJob.Image")));
            this.toolStripButton_DeleteSelectJob.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_DeleteSelectJob.Name = "toolStripButton_DeleteSelectJob";
            this.toolStripButton_DeleteSelectJob.Size = new System.Drawing.Size(122, 22);
            this.toolStripButton_DeleteSelectJob.Text = "Delete Selected Job";
            this.toolStripButton_DeleteSelectJob.Click += new System.EventHandler(this.toolStripButton_DeleteSelectedJob_Click);
            // 
            // toolStripButton_EditScheduleJob
            // 
            this.toolStripButton_EditScheduleJob.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_EditScheduleJob.Image")));
            this.toolStripButton_EditScheduleJob.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_EditScheduleJob.Name = "toolStripButton_EditScheduleJob";
            this.toolStripButton_EditScheduleJob.Size = new System.Drawing.Size(109, 22);
            this.toolStripButton_EditScheduleJob.Text = "Edit Selected Job";
            this.toolStripButton_EditScheduleJob.Click += new System.EventHandler(this.toolStripButton_EditScheduleJob_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton_StopSelectJob
            // 
            this.toolStripButton_StopSelectJob.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_StopSelectJob.Image")));
            this.toolStripButton_StopSelectJob.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_StopSelectJob.Name = "toolStripButton_StopSelectJob";
            this.toolStripButton_StopSelectJob.Size = new System.Drawing.Size(113, 22);
            this.toolStripButton_StopSelectJob.Text = "Stop Selected Job";
            this.toolStripButton_StopSelectJob.Click += new System.EventHandler(this.toolStripButton_StopSelectJob_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton_StartSelectJob
            // 
            this.toolStripButton_StartSelectJob.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_StartSelectJob.Image")));
            this.toolStripButton_StartSelectJob.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_StartSelectJob.Name = "toolStripButton_StartSelectJob";
            this.toolStripButton_StartSelectJob.Size = new System.Drawing.Size(115, 22);
            this.toolStripButton_StartSelectJob.Text = "Start Selected Job";
            this.toolStripButton_StartSelectJob.Click += new System.EventHandler(this.toolStripButton_StartSelectJob_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton_ResumeSelectJob
            // 
            this.toolStripButton_ResumeSelectJob.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_ResumeSelectJob.Image")));
            this.toolStripButton_ResumeSelectJob.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_ResumeSelectJob.Name = "toolStripButton_ResumeSelectJob";
            this.toolStripButton_ResumeSelectJob.Size = new System.Drawing.Size(129, 22);
            this.toolStripButton_ResumeSelectJob.Text = "Resume Selected Job";
            this.toolStripButton_ResumeSelectJob.Click += new System.EventHandler(this.toolStripButton_ResumeSelectJob_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1217, 410);
            this.tabControl1.TabIndex = 0;
            // 
            // JobManagerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1217, 410);
            this.Controls.Add(this.tabControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "JobManagerForm";
            this.Text = "JobManager";
            this.Activated += new System.EventHandler(this.JobManager_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.JobManagerForm_FormClosed);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Supplies the row icons; every row uses image 0.
        /// </summary>
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolStrip miniToolStrip;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton_AddNewJob;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButton_DeleteSelectJob;
        private System.Windows.Forms.ToolStripButton toolStripButton_EditScheduleJob;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton toolStripButton_StopSelectJob;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton toolStripButton_StartSelectJob;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem startToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stopJobToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editJobToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteJobToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resumeJobToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolStripButton_ResumeSelectJob;
        /// <summary>
        /// Each row's Tag holds the Job it shows, and column positions follow ScheduleJobItems.
        /// </summary>
        private ZalvaVia.SupportUtils.DoubleBufferedListView listView_ScheduleJobs;

        /// <summary>
        /// Parameterless delegate passed to Invoke for both ShowJobManagerForm and
        /// ReFreshScheduleJobsView.
        /// </summary>
        public delegate void ShowJobManagerFormDlgt();

        #endregion
    }
}
