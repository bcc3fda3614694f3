/*
 * Edits a single Job in a dialog: the constructors load the job into the controls, and Apply
 * checks the input, copies it back into the job, saves it to disk and registers it in
 * JobManagerForm.scheduleJobs. The job, the global site and filter-rule tables and the controls
 * are the shared state; VerifyJob must pass before UpdateJob runs and the save follows. The
 * local-folder browser runs on its own STA thread and hands its result back through
 * SetLocalFolder, which marshals onto the UI thread. The remote-folder box is refilled from the
 * local path's mapping or from the selected site's default path, and every failure is reported in
 * a message box centred on this form.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using ZalvaVia.SupportUtils;

using ZalvaVia.GlobalObjects;
using ZalvaVia.Provider;


namespace ZalvaVia.JobManager
{
    public partial class JobForm : Form
    {
        /// <summary>
        /// Matches SetLocalFolder's signature so that method can re-invoke itself through
        /// Control.Invoke when called from the browse thread.
        /// </summary>
        public delegate void SetLocalFileDialogDlgt(string path);

        /// <summary>
        /// The job being edited; set by SetJobFormValue and then read and written by VerifyJob,
        /// UpdateJob and Apply.
        /// </summary>
        Job job;

        /// <summary>
        /// New-job path: a default Job is created and shown, so Apply saves a fresh job.
        /// </summary>
        public JobForm()
        {
            InitializeComponent();
            job = new Job();
            SetJobFormValue(job);
        }

        /// <summary>
        /// Edit path: the given job is held by reference, so UpdateJob changes the caller's object
        /// in place.
        /// </summary>
        public JobForm(Job job)
        {
            InitializeComponent();
            SetJobFormValue(job);
        }

        /// <summary>
        /// Fills every list and field from the job. Site names come from the SiteInfos values and
        /// filter rules from the FilterRules keys, so both lists reflect the global config at the
        /// moment the form opens.
        /// </summary>
        private void SetJobFormValue(Job job)
        {
            try
            {
                this.job = job;
                comboBox_SiteNames.Items.Clear();
                foreach (SiteInfo siteInfo in GlobalConfig.SiteInfos.Values)
                {
                    comboBox_SiteNames.Items.Add(siteInfo.SiteName);
                }
                // Setting the text may select a matching item and fire
                // comboBox_SiteNames_SelectedIndexChanged, which can overwrite the remote folder
                // box. That is why the job's own remote folder is written afterwards.
                comboBox_SiteNames.Text = job.siteName;

                comboBox_FilterRule.Items.Clear();
                foreach (string rule in GlobalConfig.FilterRules.Keys)
                {
                    comboBox_FilterRule.Items.Add(rule);
                }
                comboBox_FilterRule.Text = job.filterRuleName;

                textBox_JobName.Text = job.name;
                textBox_LocalFolder.Text = job.localFolder;
                textBox_RemoteFolder.Text = job.remoteFolder;

                // Only Versioning, Download and Upload are offered here, although UpdateJob and
                // VerifyJob accept any TaskType name typed into the box.
                comboBox_JobType.Items.Clear();
                foreach (TaskType taskType in Enum.GetValues(typeof(TaskType)))
                {
                    if(taskType == TaskType.Versioning ||
                        taskType == TaskType.Download ||
                        taskType == TaskType.Upload)
                    {
                        comboBox_JobType.Items.Add(taskType.ToString());
                    }
                }
                comboBox_JobType.Text = job.jobType.ToString();
                textBox_Status.Text = job.status.ToString();
                textBox_TransferredSize.Text = job.transferredSize.ToString();
                textBox_ProcessedFiles.Text = job.processedFiles.ToString();
                // Start and stop times are shown in sortable ISO-like form, for example
                // 2000-01-02T03:04:05, using the local clock values as stored.
                textBox_StartTime.Text = job.startTime.ToString("yyyy-MM-ddTHH:mm:ss");
                textBox_StopTime.Text = job.stopTime.ToString("yyyy-MM-ddTHH:mm:ss");
                textBox_LastError.Text = job.lastError;
            }
            catch (Exception e)
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show("Set job form value failed:" + e.Message, "Set job form value", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Copies the controls into the job. The name, folders, filter rule and site are written
        /// before the type lookup, so they stay updated even when the type is rejected.
        /// </summary>
        private void UpdateJob()
        {
            try
            {
                job.name = textBox_JobName.Text;
                job.localFolder = textBox_LocalFolder.Text;
                job.remoteFolder = textBox_RemoteFolder.Text;
                job.filterRuleName = comboBox_FilterRule.Text;
                job.siteName = comboBox_SiteNames.Text;
                
                bool foundJobType = false;
                foreach (TaskType taskType in Enum.GetValues(typeof(TaskType)))
                {
                    // Exact, case-sensitive match against the enum names: "upload" would not match
                    // Upload.
                    if (string.Compare(taskType.ToString(), comboBox_JobType.Text) == 0)
                    {
                        job.jobType = taskType;
                        foundJobType = true;
                        break;
                    }
                }
                if(!foundJobType)
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                    MessageBox.Show("Job type " + comboBox_JobType.Text + " is invalid", "Update job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            catch (Exception e)
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show("UpdateJob failed with error:" + e.Message, "Update job", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Checks the inputs in order: name, type, local folder, site, remote folder, filter rule.
        /// It stops at the first failure with a message and returns false; any exception also
        /// returns false.
        /// </summary>
        private bool VerifyJob()
        {
            try
            {
                //verify job name
                if (textBox_JobName.Text.Trim().Length == 0)
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                    MessageBox.Show("Job name can't be empty", "Update job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                //verify job type
                TaskType jobTaskType = TaskType.Upload;
                bool foundJobType = false;
                foreach (TaskType taskType in Enum.GetValues(typeof(TaskType)))
                {
                    if (string.Compare(taskType.ToString(), comboBox_JobType.Text) == 0)
                    {
                        foundJobType = true;
                        jobTaskType = taskType;
                        break;
                    }
                }
                if (!foundJobType)
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                    MessageBox.Show("Job type " + comboBox_JobType.Text + " doesn't exist.", "Update job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                //verify local folder
                string localFolder = textBox_LocalFolder.Text.Trim();
                // A missing folder is handled by type: Upload fails, Download creates it (blank is
                // refused first), and any other type such as Versioning passes unchecked.
                // Directory.Exists returns false for a blank string, so a blank path also reaches
                // this branch.
                if (!Directory.Exists(localFolder))
                {
                    if (jobTaskType == TaskType.Upload)
                    {
                        MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                        MessageBox.Show("localFolder " + localFolder + " doesn't exist.", "Update job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    else if (jobTaskType == TaskType.Download)
                    {
                        if(localFolder.Length == 0)
                        {
                            MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                            MessageBox.Show("localFolder " + localFolder + " can't be empty for download job.", "Update job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                        // The trimmed path is what gets created, while UpdateJob later stores the
                        // untrimmed box text.
                        Directory.CreateDirectory(localFolder);
                    }
                }

                //verify site info
                bool foundSite = false;
                // Ordinal, case-sensitive match of the typed site name against the configured
                // keys. The CloudUtil lookup below must then also succeed.
                foreach (string siteName in GlobalConfig.SiteInfos.Keys)
                {
                    if(string.Compare(siteName, comboBox_SiteNames.Text) == 0)
                    {
                        foundSite = true;
                        break;
                    }
                }
                if(!foundSite)
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                    MessageBox.Show("Site name " + comboBox_SiteNames.Text + " doesn't exist.", "Update job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                SiteInfo siteInfo = CloudUtil.GetSiteInfoBySiteName(comboBox_SiteNames.Text);
                if(siteInfo == null)
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                    MessageBox.Show("No mapping site name " + comboBox_SiteNames.Text, "Update job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                //verify remote folder
                string remoteFolder = textBox_RemoteFolder.Text;
                string errInfo = string.Empty;
                // A blank path short-circuits, so TestRemotePath only runs on non-empty input;
                // errInfo carries its reason into the message.
                if (remoteFolder.Length == 0 || false == CloudUtil.TestRemotePath(siteInfo, remoteFolder, out errInfo))
                {
                    if (remoteFolder.Length == 0)
                    {
                        errInfo = "RemoteFolder can't be empty.";
                    }
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                    MessageBox.Show(errInfo,
                        "Test Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                
                // Side effect: the job's remote folder is updated here even if the filter-rule
                // check below fails.
                if(job != null)
                {
                    job.remoteFolder = remoteFolder;
                }

                //verify filterule
                if(!GlobalConfig.FilterRules.ContainsKey(comboBox_FilterRule.Text))
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                    MessageBox.Show("The filter rule " + comboBox_FilterRule.Text + " doesn't exist.", "Update job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show("Verify job failed with error:" + e.Message, "Verify job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

        }

        /// <summary>
        /// The order is verify, then copy into the job, then save, then register. A save failure is
        /// caught below, so the job is not registered and the form stays open.
        /// </summary>
        private void button_Apply_Click(object sender, EventArgs e)
        {
            try
            {
                if(job == null)
                {
                    job = new Job();
                }
                if(!VerifyJob())
                {
                    return;
                }

                UpdateJob();
                
                job.SaveToDisk();

                // The lock guards the dictionary shared with JobManagerForm. A job whose file name
                // is already a key leaves the existing entry in place.
                lock (JobManagerForm.scheduleJobs)
                {
                    if (!JobManagerForm.scheduleJobs.ContainsKey(job.JobFileName))
                    {
                        JobManagerForm.scheduleJobs.Add(job.JobFileName, job);
                    }
                }

                this.Close();
            }
            catch (Exception exp)
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show("Update job failed with error " + exp.Message, "Update job", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Looks up the site whose mapping covers the local path and returns the mapped remote
        /// folder. The bucket id from GetMappingInfo is discarded.
        /// </summary>
        private string GetRemoteFolder(string localPath)
        {
            try
            {
                string bucketId = string.Empty;
                string remoteFolder = string.Empty;
                SiteInfo siteInfo = CloudUtil.GetSiteInfoByLocalPath(localPath);
                // An unmapped path is logged as an Info event and yields an empty string, which
                // SetLocalFolder then writes into the remote box.
                if (siteInfo == null)
                {
                    EventManager.WriteMessage((int)ErrEventID.EVENT_ID_INVALID_ARGUMENT,
                        "GetRemoteFolder",
                        EventLevel.Info,
                        "There are no cloud mapping folder for local folder " + localPath);
                    return remoteFolder;
                }
                CloudUtil.GetMappingInfo(siteInfo,
                    localPath,
                    out bucketId,
                    out remoteFolder);
                return remoteFolder;
            }
            catch (Exception e)
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show("Get remote folder failed with error:" + e.Message, "GetRemoteFolder", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return string.Empty;
        }

        private void SetLocalFolder(string localPath)
        {
            try
            {

                // Called from the browse thread, the update is posted to the UI thread through the
                // control's Invoke, which blocks until it runs there. That call re-enters this
                // method on the UI thread, where InvokeRequired is false.
                if (this.textBox_LocalFolder.InvokeRequired)
                {
                    this.textBox_LocalFolder.Invoke(new SetLocalFileDialogDlgt(SetLocalFolder),
                        new object[] { localPath });
                }
                else
                {
                    // The remote folder box always takes the local path's mapping. This replaces
                    // any typed remote folder and can blank it when there is no mapping; the job
                    // itself takes the box's value on Apply.
                    string remoteFolder = GetRemoteFolder(localPath);
                    textBox_LocalFolder.Text = localPath;
                    textBox_RemoteFolder.Text = remoteFolder;
                }
            }
            catch (Exception e)
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show("SetLocalFolder failed with error:" + e.Message, "SetLocalFolder", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Runs on the browse thread; only an OK result changes the folder, so cancelling leaves
        /// both boxes as they were.
        /// </summary>
        private void ShowLocalFileDialog()
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                SetLocalFolder(folderBrowserDialog1.SelectedPath);
            }
        }

        private void button_LocalFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // A read-only local folder box blocks browsing with a warning instead of opening
                // the dialog.
                if (textBox_LocalFolder.ReadOnly)
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                    MessageBox.Show("The job already started, you can't change the local folder.", "Update job", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // FolderBrowserDialog needs a single-threaded apartment, so a dedicated STA thread
                // shows it. The click handler returns at once, and the choice arrives later via
                // SetLocalFolder.
                Thread showLocalFileDialog = new Thread(ShowLocalFileDialog);
                showLocalFileDialog.Name = "jobThreadShowLocalFileDialog";
                showLocalFileDialog.SetApartmentState(ApartmentState.STA);
                showLocalFileDialog.Start();
            }
            catch (Exception exp)
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
                MessageBox.Show("Browse local folder failed with error:" + exp.Message, "SetLocalFolder", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void textBox_LocalFolder_Enter(object sender, EventArgs e)
        {
            SetLocalFolder(textBox_LocalFolder.Text);
        }

        /// <summary>
        /// Leaving the box after typing a path recomputes the remote folder from that path's
        /// mapping.
        /// </summary>
        private void textBox_LocalFolder_Leave(object sender, EventArgs e)
        {
            SetLocalFolder(textBox_LocalFolder.Text);
        }

        /// <summary>
        /// Replaces the remote folder with the chosen site's default path only when that path is
        /// non-empty; otherwise the typed value is kept.
        /// </summary>
        private void comboBox_SiteNames_SelectedIndexChanged(object sender, EventArgs e)
        {
            SiteInfo siteInfo = CloudUtil.GetSiteInfoBySiteName(comboBox_SiteNames.Text);
            if (siteInfo != null && siteInfo.RemotePath.Length > 0)
            {
                textBox_RemoteFolder.Text = siteInfo.RemotePath;
            }
        }

    }
}
