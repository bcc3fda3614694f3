/*
 * Runs one upload, download or delete job between a local folder and a cloud site on a background
 * thread, and saves its progress to an XML file. Start resets the counters and launches
 * ProcessJob, which resolves the filter rule, site and provider, then walks a folder tree
 * recursively: the local disk for uploads, the provider's remote listing for downloads and
 * deletes. For each file it queues an AsyncTask with TaskManager. Each task reports back through
 * TaskStatusUpdated, which updates the tallies and currentFile and saves the job. CompleteJob runs
 * once totalFiles equals processedFiles and every processed item is counted as succeeded, failed
 * or skipped. For a resumed job, the saved currentFile is a marker: traversal skips folders and
 * files until it reaches it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;

using System.Windows.Forms;
using System.Xml;

using ZalvaVia.Provider;
using ZalvaVia.Tasks;
using GlobalObjects =  ZalvaVia.GlobalObjects;

namespace ZalvaVia.JobManager
{
    public class Job
    {
        /// <summary>
        /// A fresh GUID for each new instance, replaced by the "Id" element when a saved job is
        /// decoded; it is part of JobFileName.
        /// </summary>
        public string jobId = Guid.NewGuid().ToString();
        public string name= string.Empty;
        /// <summary>
        /// Chooses the traversal in ProcessJob. It also decides whether TaskStatusUpdated records a
        /// task's local path or its remote path as currentFile.
        /// </summary>
        public GlobalObjects.TaskType jobType = GlobalObjects.TaskType.Upload;
        /// <summary>
        /// Keyed by start time. DecodeStringToJob uses Add, so a repeated start time throws and the
        /// decode returns false.
        /// </summary>
        public Dictionary<DateTime, DateTime> transactionTimes=  new Dictionary<DateTime, DateTime>();
        public string localFolder = string.Empty;
        public string remoteFolder = string.Empty;
        /// <summary>
        /// The resume marker: the last file a finished task reported. It holds a local path for
        /// uploads and a remote path for downloads and deletes, and is saved as "CurrentFile".
        /// </summary>
        public string currentFile = string.Empty;
        public string siteName = string.Empty;
        /// <summary>
        /// Key into GlobalConfig.FilterRules, resolved by JobFilterRule.
        /// </summary>
        public string filterRuleName = string.Empty;
        /// <summary>
        /// Incremented as each file is handed on, before its task result is known. Delete jobs also
        /// count each folder.
        /// </summary>
        public int processedFiles = 0;
        /// <summary>
        /// Start sets this to -1, and ProcessJob sets it to processedFiles after the traversal.
        /// While it is -1, TaskStatusUpdated can never see the two as equal, so it can't complete
        /// the job.
        /// </summary>
        public int totalFiles = 0;
        
        public DateTime startTime = DateTime.Now;
        public DateTime stopTime = DateTime.Now;
        public DateTime updatedTime = DateTime.Now;
        public int succeededFiles = 0;
        public int skippedFiles = 0;
        public int failedFiles = 0;
        
        //in Bytes
        public long transferredSize = 0;
        /// <summary>
        /// Set to running by Start, stopped by Stop, error by ProcessUploadJob and completed by
        /// CompleteJob. Every traversal loop polls it through isJobStopped.
        /// </summary>
        public JobStatus status = JobStatus.init;

        /// <summary>
        /// Source list for ProcessRealTimeJob.
        /// </summary>
        List<string> unProcessList = new List<string>();

        //update in real time 
        public string realtimeFileName = string.Empty;
        
        //save filter rule
        private GlobalObjects.FilterRule filterRule = null; 
        /// <summary>
        /// Set from the filter rule by JobFilterRule. When true, ProcessUploadJob fetches the cloud
        /// listing of mapped folders so each file can get a cloud timestamp.
        /// </summary>
        bool isFileSyncDateNeeded = false;
        
        //if resume job
        bool isResumeJob = false;

        //cloud provider
        private CloudProvider cloudProvider = null;
        /// <summary>
        /// Resolved in ProcessJob, fetched again by the delete and download walks, and passed to
        /// every AsyncTask.
        /// </summary>
        private GlobalObjects.SiteInfo siteInfo =null;

        /// <summary>
        /// Starts true. When it is false, isJobStopped reports the job as stopped.
        /// </summary>
        bool isProviderConnected = true;
        
        /// <summary>
        /// Cache behind JobFileName; empty until that property is first read.
        /// </summary>
        string jobFileName = string.Empty;
        /// <summary>
        /// Holds the last failed task's error, a missing upload folder, or an upload exception
        /// message.
        /// </summary>
        public string lastError = string.Empty;
        
        public Job(){}   
        
        /// <summary>
        /// Only the type is set; name, folders, site and filter rule must be assigned before Start.
        /// </summary>
        public Job(GlobalObjects.TaskType _jobType)
        {
            jobType = _jobType;
        }

        //when this job is called, can't change the filter rule
        void ProcessJob()
        {
            // Runs on the job thread. Any failure here is logged and leaves status as it was.
            try
            {      
                // Reading JobFilterRule loads the rule and sets isFileSyncDateNeeded, so it must
                // happen before traversal. UploadFile reads filterRule directly.
                if (JobFilterRule == null)
                {
                    GlobalObjects.EventManager.WriteMessage(114, "ProcessJob", GlobalObjects.EventLevel.Error, "Can't process Job " + name + " filter rule name  " + filterRuleName+ " doesn't exist.");
                    return;
                }
                // The lookup is by siteName, although the log text names localFolder.
                siteInfo = CloudUtil.GetSiteInfoBySiteName(this.siteName);
                if (siteInfo == null)
                {
                    GlobalObjects.EventManager.WriteMessage(122, "ProcessJob", GlobalObjects.EventLevel.Error, "There are no site is mapping with " + this.localFolder);
                    return;
                }

                // This provider serves all directory listings for the run and is disposed in
                // CompleteJob.
                cloudProvider = Provider.CloudBroker.GetProvider(siteInfo);
                if (cloudProvider == null)
                {
                    GlobalObjects.EventManager.WriteMessage(129, "ProcessJob", GlobalObjects.EventLevel.Error, "Can't get cloud provider for " + this.localFolder);
                    return;
                }

                // Delete and Download start from remoteFolder, Upload from localFolder. Any other
                // type queues nothing.
                switch (jobType)
                {                    
                    case GlobalObjects.TaskType.Download:
                        ProcessDownloadFileJob(remoteFolder);
                     break;
                    case GlobalObjects.TaskType.Upload:
                        ProcessUploadJob(localFolder);
                        break;                    
                    case GlobalObjects.TaskType.Delete:
                        ProcessDeleteFileJob(remoteFolder);
                      break;
                }
                //update totalProcessed file
                totalFiles = processedFiles;
                // After the traversal, totalFiles is fixed at processedFiles. If every result is
                // already in, no later callback will complete the job, so it completes here.
                // Example: with 3 files, 2 skipped by the filter and 1 whose upload finished
                // during the walk, 2+1+0 >= 3, so the job completes.
                if (succeededFiles + failedFiles + skippedFiles >= processedFiles)
                {
                    CompleteJob();    
                }
            }
            catch (Exception e)
            {
                // Only the message is logged; status stays as it was.
                GlobalObjects.EventManager.WriteMessage(145, "ProcessJob", GlobalObjects.EventLevel.Error, "Process job " + name + " local folder: " + localFolder + " failed with error:" + e.Message);
            }
        }
              
        //Start a transaction job, it can be a new job or a resume job         
        //filtered files to update
        public void Start(bool resumeJob=false)
        {
            // May be called for a new run or, with resumeJob true, to continue from currentFile.
            try
            {
                // The lock makes concurrent Start calls check and set status one at a time, so
                // only one of them launches a thread.
                lock (this)
                {
                    if (status == JobStatus.running)
                    {
                        // The modal box is shown on the calling thread, and the run already in
                        // progress is left alone.
                        System.Windows.Forms.MessageBox.Show("The job " + name + " is running.", "Start job", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }

                    // Read by the traversal methods, which clear it when they reach the folder of
                    // currentFile.
                    this.isResumeJob = resumeJob;
                    // A background thread does not keep the process alive after the main UI exits.
                    Thread jobThread = new Thread(new ThreadStart(ProcessJob));
                    jobThread.Name = "jobThread#" + name;
                    jobThread.IsBackground = true;
                    // Status must be running before the thread starts, or the first isJobStopped
                    // check would end the walk at once.
                    status = JobStatus.running;
                    startTime = System.DateTime.Now;

                    // Counters restart from zero even on resume. currentFile is not reset, because
                    // it is the resume marker.
                    processedFiles = 0;
                    succeededFiles = 0;
                    skippedFiles = 0;
                    failedFiles = 0;
                    transferredSize = 0;
                    // Unknown until the traversal ends, so an earlier run's total can't complete this one.
                    totalFiles = -1;

                    jobThread.Start();
                }
                //notify control job status has been changed.
                JobManagerForm.autoEvent.Set();
            }
            catch (Exception e)
            {
                // A failure here is logged; the job thread may or may not have started.
                GlobalObjects.EventManager.WriteMessage(145, "StartJob", GlobalObjects.EventLevel.Error, "StartJob " + name + " local folder: " + localFolder + " failed with error:" + e.Message);
            }
        }             
        
        //call from job thread
        void CompleteJob()
        {
            //update job status            
            try
            {
                // A stopped or failed job keeps its status when its last queued tasks report back.
                if (status != JobStatus.running)
                    return;
                // Both ProcessJob and TaskStatusUpdated can reach this point. The first caller
                // that finds the job running sets completed, so later calls return at the guard.
                this.StopTime = DateTime.Now;
                status = JobStatus.completed;
                this.SaveToDisk();
                // Disposes the provider that ProcessJob got for this run; the next Start gets a
                // new one.
                cloudProvider.Dispose();
                // The completion time is logged in the same sortable format used in the job file.
                GlobalObjects.EventManager.WriteMessage(145, "CompleteJob", GlobalObjects.EventLevel.Information, "Completed job " + this.JobFileName + " at time:" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            }
            catch (Exception e)
            {
                GlobalObjects.EventManager.WriteMessage(149, "CompleteJob", GlobalObjects.EventLevel.Error, "Complete job " + this.JobFileName + " failed with error:" + e.Message);
            }
        }        

        //Stop a job
        public void Stop()
        {
            // Only sets the flag. The traversal loops see it at their next check; tasks already
            // queued still report back, and CompleteJob's guard keeps the stopped status.
            status = JobStatus.stopped;
            stopTime = System.DateTime.Now;
            this.SaveToDisk();
            // Signals the form to refresh the job's status.
            JobManagerForm.autoEvent.Set();
        }

        /// <summary>
        /// Path of the job's XML file.
        /// </summary>
        public string JobFileName
        {
            get 
            {
                // Built once and cached, so later changes to name, jobId or jobType do not move
                // the file. Example: name "Nightly" with an Upload type gives
                // "Nightly.<jobId>.Upload.xml" under ScheduleJobsFolder.
                if (jobFileName.Length == 0)
                {
                    jobFileName = System.IO.Path.Combine(GlobalObjects.GlobalConfig.ScheduleJobsFolder, name + "." + jobId + "." + jobType.ToString() + ".xml");
                }
                return jobFileName;
            }                   
        }
        
        /// <summary>
        /// Start Time
        /// </summary>
        public System.DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
      
        /// <summary>
        /// Stop Time
        /// </summary>
        public System.DateTime StopTime
        {
            get { return stopTime; }
            set { stopTime = value; }
        }

        /////////////////////////////////////////////////////////////////////////////////////////////
        //         Processing real time transaction job 
        /////////////////////////////////////////////////////////////////////////////////////////////
        void ProcessRealTimeJob(string JobName)
        {
            // Uploads each listed file with DateTime.MinValue as its sync date, so the filter rule
            // sees no cloud timestamp.
            foreach (string fileName in this.unProcessList)
            {               
                UploadFile(fileName, System.DateTime.MinValue);
                //stop it if the provider is disconnected and the job isn't running
                if (!isProviderConnected && status != JobStatus.running)
                    break;
            }
        }        
     
        /////////////////////////////////////////////////////////////////////////////////////////////////////
        //Process job process job process job process job process job process job process job process job 
        /////////////////////////////////////////////////////////////////////////////////////////////////////
        bool isJobStopped() {
            // The walks call this before each folder and file.
            if (!isProviderConnected || status != JobStatus.running)
                return true;
            return false;
        }
        
        /// <summary>
        /// Queues one delete task. Size and attributes are 0 and the timestamp is the current time,
        /// because nothing is transferred.
        /// </summary>
        void DeleteFile(string localFileName, string remoteFileName) {
            GlobalObjects.AsyncTask task = new GlobalObjects.AsyncTask(
                GlobalObjects.TaskType.Delete,
                this.siteInfo,
                localFileName,
                remoteFileName,
                0,
                System.DateTime.Now,
                0, 0, System.Environment.UserName, "job:" + this.name);
            // The callback counts the task's result toward completion.
            task.TaskCompletedEvent +=
            new EventHandler<GlobalObjects.AsyncTask.TaskStatusChangedEventArgs>(this.TaskStatusUpdated);
            // When the waiting queue is full, this sleeps once for 100 ms before adding.
            if (TaskManager.waitingTaskQueue.Count >= GlobalObjects.GlobalConfig.ServiceThreads)
            {
                System.Threading.Thread.Sleep(100);
            }
            
            //delete it
            if (TaskManager.AddTask(task) == false)
            {
                // A task that TaskManager refuses is counted as skipped, so the tallies can still
                // reach processedFiles.
                this.skippedFiles += 1;
            }            
        }

        /// <summary>
        /// Walks the remote tree depth-first and queues a delete for every file, then for the
        /// folder itself, so a folder is queued after its contents.
        /// </summary>
        void ProcessDeleteFileJob(string currentRemoteFolder) {
            try
            {
                //check status, if it's stopped or failed, return
                if (isJobStopped())
                    return;

                //update transaction job file name
                string localFolder = string.Empty;

                // Site info is fetched again for each folder visited.
                siteInfo = CloudUtil.GetSiteInfoBySiteName(this.siteName);

                // Maps the remote folder to its local twin. Example: with RemotePath "/docs" and
                // folder "/docs/a/b", Substring(6) gives "a/b", which becomes "a\b" under
                // LocalPath.
                if (String.Compare(currentRemoteFolder, siteInfo.RemotePath, true) == 0)
                {
                    localFolder = siteInfo.LocalPath;
                }
                else
                {
                    string _left = currentRemoteFolder;
                    // If RemotePath is empty or not shorter than the folder, the whole remote path
                    // is combined with LocalPath.
                    if (currentRemoteFolder.Length > siteInfo.RemotePath.Length && siteInfo.RemotePath.Length > 0)
                        _left = currentRemoteFolder.Substring(siteInfo.RemotePath.Length + 1).Replace('/', '\\');
                    localFolder = System.IO.Path.Combine(siteInfo.LocalPath, _left);
                }
                

                Dictionary<string, GlobalObjects.FileEntry> cloudFileList = new Dictionary<string, GlobalObjects.FileEntry>();
                List<GlobalObjects.FileEntry> cloudFileArray = null;
                List<GlobalObjects.FileEntry> cloudFolderArray = null;
                string cloudPath = string.Empty;

                // The listing is asked for by local path. It fills the name dictionary and the
                // separate file and folder lists.
                bool ret = this.cloudProvider.GetDirFileList(localFolder, true, ref cloudPath, ref cloudFileList, ref cloudFileArray, ref cloudFolderArray);
                if (ret == false)
                {
                    // A folder that can't be listed is skipped with its subfolders, and nothing in
                    // it is counted.
                    GlobalObjects.EventManager.WriteMessage(310, "ProcesDeleteFileJob", GlobalObjects.EventLevel.Warning,  "GetDirFileList for " + currentRemoteFolder + ",because it can't get the file list from cloud server " + siteInfo.SiteName);
                    return;
                }

                //if it's resume job, the all folders should be resume.
                bool isFilesChecked = false;
                // Resume ends at the folder that holds currentFile. isFilesChecked then skips that
                // folder's files up to the marker.
                if (this.isResumeJob)
                {
                    string folder = Path.GetDirectoryName(this.currentFile).Replace('\\', '/');
                    if (String.Compare(folder, currentRemoteFolder, true) == 0)
                    {
                        this.isResumeJob = false;
                        isFilesChecked = true;
                    }
                }

                //process folders firstly
                foreach (GlobalObjects.FileEntry remoteFolder in cloudFolderArray)
                {
                    // Subfolders are handled before files. While resuming, the walk only descends
                    // into a subfolder whose path begins the marker's folder, and it skips the
                    // rest.
                    string subRemoteFolder = currentRemoteFolder + "/" + remoteFolder.FileName;
                    if (this.isResumeJob)
                    {
                        //need to check resume folder
                        string folder = Path.GetDirectoryName(this.currentFile).Replace('\\', '/');
                        if (folder.StartsWith(subRemoteFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            ProcessDeleteFileJob(subRemoteFolder);
                        }
                    }
                    else
                    {                            
                        ProcessDeleteFileJob(subRemoteFolder);
                    }
                }

                // If resume has not yet reached this level, its files and the folder itself are
                // left untouched.
                if (!this.isResumeJob) 
                {
                    //process files 
                    //process file list
                    foreach (GlobalObjects.FileEntry remoteFile in cloudFileArray)
                    {                        
                        if (isJobStopped())
                            return;

                        string remoteFileName = currentRemoteFolder + "/" + remoteFile.FileName;

                        //check file 
                        if (isFilesChecked)
                        {
                            // Files up to and including the marker are skipped, because the
                            // earlier run already handled them.
                            if (String.Compare(this.currentFile, remoteFileName, true) == 0)
                            {
                                isFilesChecked = false;
                            }
                        }
                        else
                        {                            
                            string localFileName = System.IO.Path.Combine(localFolder, remoteFile.FileName);
                            // Counted before queuing, so a refused task still balances through
                            // skippedFiles.
                            processedFiles += 1;                            
                            DeleteFile(localFileName, remoteFileName);                    

                            if (!isProviderConnected)
                                break;
                            //if status isn't running, stop thie job 
                            if (status != JobStatus.running)
                                break;
                        }
                    }

                    //process it self, unless the job stopped in its subfolders or files
                    if (isJobStopped())
                        return;
                    // The folder is one more processed item, queued with a trailing "/" on its
                    // remote name.
                    processedFiles += 1;                    
                    DeleteFile(localFolder, currentRemoteFolder + "/");
                }            

            }
            catch (Exception e)
            {
                GlobalObjects.EventManager.WriteMessage(412, "ProcesDeleteFileJob", GlobalObjects.EventLevel.Error, "Process file sync folder " + currentRemoteFolder + " failed with error " + e.Message);
            }
        }
     
        /// <summary>
        /// Walks the remote tree and queues downloads. Unlike the delete walk, each folder's files
        /// are queued before its subfolders are visited.
        /// </summary>
        void ProcessDownloadFileJob(string currentRemoteFolder)
        {
            try
            {              
                //check status, if it's stopped or failed, return
                if (isJobStopped())
                    return;

                //update transaction job file name
                string downloadFolder = String.Compare(currentRemoteFolder, siteInfo.RemotePath, true) == 0 ? string.Empty : currentRemoteFolder;
                // Remote path relative to RemotePath, in Windows form. Example: RemotePath "/docs"
                // and folder "/docs/x/y" give "x\y". The root gives an empty string.
                if (currentRemoteFolder.Length > siteInfo.RemotePath.Length && siteInfo.RemotePath.Length > 0)
                    downloadFolder = currentRemoteFolder.Substring(siteInfo.RemotePath.Length + 1).Replace('/', '\\');

                // The destination is under the job's localFolder, and it is created even while
                // resume is still skipping this folder.
                string localFolder = System.IO.Path.Combine(this.localFolder, downloadFolder);
                if (!System.IO.Directory.Exists(localFolder))
                    System.IO.Directory.CreateDirectory(localFolder);

                siteInfo = CloudUtil.GetSiteInfoBySiteName(this.siteName);
                // The listing path uses the site's LocalPath, which may differ from the job's
                // localFolder.
                string listingPath = System.IO.Path.Combine(siteInfo.LocalPath, downloadFolder);

                Dictionary<string, GlobalObjects.FileEntry> cloudFileList = new Dictionary<string, GlobalObjects.FileEntry>();
                List<GlobalObjects.FileEntry> cloudFileArray = null;
                List<GlobalObjects.FileEntry> cloudFolderArray = null;
                string cloudPath = string.Empty;

                bool ret = this.cloudProvider.GetDirFileList(listingPath, true, ref cloudPath, ref cloudFileList, ref cloudFileArray, ref cloudFolderArray);
                if (ret == false)
                {
                    // A folder that can't be listed is skipped with all its subfolders.
                    GlobalObjects.EventManager.WriteMessage(457, "ProcessDownloadFileJob", GlobalObjects.EventLevel.Warning,  "GetDirFileList for " + currentRemoteFolder + ",because it can't get the file list from cloud server " + siteInfo.SiteName);
                    return;
                }

                //if it's resume job, the all folders should be resume.
                bool isFilesChecked = false;
                // Same resume rule as the delete walk: the marker's folder ends resume, then files
                // are skipped up to the marker.
                if (this.isResumeJob)
                {
                    string folder = Path.GetDirectoryName(this.currentFile).Replace('\\', '/');
                    if (String.Compare(folder, currentRemoteFolder, true) == 0)
                    {
                        this.isResumeJob = false;
                        isFilesChecked = true;
                        System.Console.WriteLine("Reach resume folder " + currentRemoteFolder + ",start to process.");
                    }
                }

                if (!this.isResumeJob)
                {                    
                    //process file list
                    foreach (GlobalObjects.FileEntry remoteFile in cloudFileArray)
                    {                        
                        if (isJobStopped())
                            return;

                        string remoteFileName = currentRemoteFolder + "/" + remoteFile.FileName;
                        //check file 
                        if (isFilesChecked)
                        {
                            // The marker file itself is skipped; the next file starts the work.
                            if (String.Compare(this.currentFile, remoteFileName, true) == 0)
                            {
                                isFilesChecked = false;
                            }
                        }
                        else
                        {                            
                            // Each file is counted before it is queued.
                            this.processedFiles += 1;
                            long fileSize = remoteFile.FileSize;
                            // The remote LastWriteTime, stored as a Windows file time, is passed
                            // to the task as its date.
                            DateTime fileSyncDate = DateTime.FromFileTime(remoteFile.LastWriteTime);
                            System.IO.FileAttributes fileAttribute = (FileAttributes)remoteFile.FileAttributes;
                            // Forward slashes in the remote name are turned into Windows
                            // separators.
                            string localFileName = System.IO.Path.Combine(localFolder,  remoteFile.FileName).Replace('/', '\\');                            

                            GlobalObjects.AsyncTask task = new GlobalObjects.AsyncTask(GlobalObjects.TaskType.Download, this.siteInfo, localFileName, remoteFileName, fileSize, fileSyncDate, fileAttribute, 0, System.Environment.UserName, "job:" + this.name);
                            task.TaskCompletedEvent +=
                            new EventHandler<GlobalObjects.AsyncTask.TaskStatusChangedEventArgs>(this.TaskStatusUpdated);
                            
                            // Waits while the queue holds at least ServiceThreads tasks. This loop
                            // does not check status.
                            while (TaskManager.waitingTaskQueue.Count >= GlobalObjects.GlobalConfig.ServiceThreads)
                            {
                                System.Threading.Thread.Sleep(100);
                            }                            

                            //download it from cloud
                            if (TaskManager.AddTask(task) == false)
                            {
                                // A refused download counts as skipped.
                                this.skippedFiles += 1;
                            }

                            //stop it 
                            if (!isProviderConnected)
                                break;
                            //if status isn't running, stop thie job 
                            if (status != JobStatus.running)
                                break;
                        }
                    }
                }
                //process folders
                foreach (GlobalObjects.FileEntry remoteFolder in cloudFolderArray)
                {
                    // While resuming, only the subfolder on the marker's path is entered.
                    string subRemoteFolder = currentRemoteFolder + "/" + remoteFolder.FileName;
                    if (isResumeJob)
                    {
                        //need to check resume folder
                        string folder = Path.GetDirectoryName(currentFile).Replace('\\', '/');
                        if (folder.StartsWith(subRemoteFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            ProcessDownloadFileJob(subRemoteFolder);
                        }
                    }
                    else
                    {
                        ProcessDownloadFileJob(subRemoteFolder);
                    }
                }

            }
            catch (Exception e)
            {
                GlobalObjects.EventManager.WriteMessage(560, "ProcessDownloadFileJob", GlobalObjects.EventLevel.Error, "Process file sync folder " + currentRemoteFolder + " failed with error " + e.Message);
            }
        }      

        /// <summary>
        /// Walks the local tree. Each folder's files are uploaded first and then its subfolders.
        /// </summary>
        void ProcessUploadJob(string folder)
        {
            try
            {
                //check status, if it's stopped or failed, return
                if (isJobStopped())
                    return;

                // A missing folder sets status to error, so isJobStopped ends every remaining
                // walk. The folder's path is kept in lastError.
                if (!Directory.Exists(folder))
                {
                    this.status = JobStatus.error;
                    lastError = "Directory " + folder + " doesn't exist.";
                    return;
                }

                bool isFilesChecked = false;

                //get subFolders
                string[] subFolders = System.IO.Directory.GetDirectories(folder);

                // For uploads the marker is a local path. Reaching its folder ends resume, then
                // files are skipped up to and including the marker.
                if (isResumeJob && (String.Compare(Path.GetDirectoryName(this.currentFile), folder, true) == 0))
                {
                    this.isResumeJob = false;
                    isFilesChecked = true;
                    System.Console.WriteLine("Reach resume folder " + folder + ",start to process.");
                }

                //process file list
                if (!isResumeJob)
                {
                    // When it stays empty, every file gets DateTime.MinValue as its sync date.
                    Dictionary<string, GlobalObjects.FileEntry> cloudFileList = new Dictionary<string, GlobalObjects.FileEntry>();
                    //if it's file sync, get the date from cloud serer
                    if (isFileSyncDateNeeded && CloudUtil.IsMappedFolder(folder))
                    {
                        List<GlobalObjects.FileEntry> cloudFileArray = null;
                        List<GlobalObjects.FileEntry> cloudFolderArray = null;
                        string cloudPath = string.Empty;
                        // If the cloud listing fails, the whole folder is skipped, subfolders
                        // included, because the return comes before the subfolder loop.
                        bool ret = this.cloudProvider.GetDirFileList(folder, false, ref cloudPath, ref cloudFileList, ref cloudFileArray, ref cloudFolderArray);
                        if (ret == false)
                        {
                            GlobalObjects.EventManager.WriteMessage(286, "ProcessFileSyncJob", GlobalObjects.EventLevel.Warning, "Skip file sync folder " + folder + ",because it can't get the file list from cloud server " + siteInfo.CloudProvider);
                            return;
                        }
                    }

                    // Lists only this folder's files; subfolders come in the recursion below.
                    string[] fileList = System.IO.Directory.GetFiles(folder);
                    
                    
                    foreach (string fileName in fileList)
                    {                        
                        if (isJobStopped())
                            return;

                        //check file 
                        if (isFilesChecked)
                        {
                            if (String.Compare(this.currentFile, fileName, true) == 0)
                            {
                                isFilesChecked = false;
                            }
                        }
                        else
                        {
                            DateTime fileSyncDate = DateTime.MinValue;
                            // Looks up the lowercased file name in the cloud listing to find the
                            // file's cloud timestamp.
                            if (cloudFileList.ContainsKey(Path.GetFileName(fileName).ToLower()))
                            {
                                GlobalObjects.FileEntry cloudFile = cloudFileList[Path.GetFileName(fileName).ToLower()];
                                fileSyncDate = DateTime.FromFileTime(cloudFile.LastWriteTime);
                            }
                            // This loop stops early only when the provider is disconnected and the
                            // job is no longer running together. Otherwise a stop is caught by
                            // isJobStopped on the next file.
                            UploadFile(fileName, fileSyncDate);
                            //stop it if the provider is disconnected and the job isn't running
                            if (!isProviderConnected && status != JobStatus.running)
                                break;
                        }
                    }
                }

                // Subfolders come after this folder's files. During resume only the one on the
                // marker's path is entered.
                foreach (string subFolder in subFolders)
                {
                    if (isResumeJob)
                    {
                        //is resume job and  current file folder isn't sub folder
                        if (Path.GetDirectoryName(currentFile).StartsWith(subFolder, StringComparison.OrdinalIgnoreCase))
                        {                            
                            ProcessUploadJob(subFolder);
                        }
                    }
                    else
                    {
                        ProcessUploadJob(subFolder);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and the walk of this folder ends; its parent goes on
                // with its other subfolders.
                GlobalObjects.EventManager.WriteMessage(356, "ProcessFileSyncJob", GlobalObjects.EventLevel.Error, "Process file sync folder " + folder + " failed with error " + e.Message);
                return;
            }
        }
        /////////////////////////////////////////////////////////////////////////////////////
        //  serialize and deserialize route 
        /////////////////////////////////////////////////////////////////////////////////

        public void SaveToDisk()
        {
            // FileMode.Create truncates any earlier file. An empty encoding therefore leaves an
            // empty job file.
            FileStream file = null;
            try
            {               
                // FileShare.ReadWrite lets other readers and writers keep the file open during the
                // save.
                file = new FileStream(this.JobFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                string txtXml = this.EncodeJobToString();
                // EncodeJobToString returns an empty string after a failure, and then nothing is
                // written.
                if (txtXml.Length > 0)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(txtXml);
                    file.Position = 0;
                    file.Write(bytes, 0, bytes.Length);                    
                }
            }
            catch (Exception e)
            {
                GlobalObjects.EventManager.WriteMessage(345, "SaveToDisk", GlobalObjects.EventLevel.Error, "Save job " + this.JobFileName + " to disk failed with error " + e.Message);
            }
            if (file != null)
                file.Close();           
        }

        /// <summary>
        /// Writes a flat &lt;Job&gt; element with one child per field, then a TransactionTimes
        /// list. DecodeStringToJob reads these names back case-insensitively.
        /// </summary>
        public string EncodeJobToString() {
            
            XmlTextWriter xmlTextWriter=null;
            StringBuilder sb = new StringBuilder();
            try
            {
                using(StringWriter stringWriter = new StringWriter(sb))
                {
                xmlTextWriter =  new XmlTextWriter(stringWriter);
                using (xmlTextWriter) {
                    xmlTextWriter.Formatting = Formatting.Indented;
                    xmlTextWriter.WriteStartDocument();
                    xmlTextWriter.WriteStartElement("Job");

                    xmlTextWriter.WriteStartElement("Id");
                    xmlTextWriter.WriteString(this.jobId);
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("Name");
                    xmlTextWriter.WriteString(this.name);
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("Type");
                    xmlTextWriter.WriteString(this.jobType.ToString());
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("Status");
                    xmlTextWriter.WriteString(this.status.ToString());
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("LocalFolder");
                    xmlTextWriter.WriteString(this.localFolder);
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("SiteName");
                    xmlTextWriter.WriteString(this.siteName);
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("RemoteFolder");
                    xmlTextWriter.WriteString(this.remoteFolder);
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("FilterRule");
                    xmlTextWriter.WriteString(this.filterRuleName);
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("CurrentFile");
                    xmlTextWriter.WriteString(this.currentFile);
                    xmlTextWriter.WriteEndElement();          

                    xmlTextWriter.WriteStartElement("StartTime");
                    // Local time with milliseconds and no offset; DecodeStringToJob parses it with
                    // the same exact format.
                    xmlTextWriter.WriteString(this.startTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("StopTime");
                    xmlTextWriter.WriteString(this.stopTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("ProcessedFiles");
                    xmlTextWriter.WriteString(this.processedFiles.ToString());
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("SucceededFiles");
                    xmlTextWriter.WriteString(this.succeededFiles.ToString());
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("SkippedFiles");
                    xmlTextWriter.WriteString(this.skippedFiles.ToString());
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("FailedFiles");
                    xmlTextWriter.WriteString(this.failedFiles.ToString());
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("TransferredSize");
                    xmlTextWriter.WriteString(this.transferredSize.ToString());
                    xmlTextWriter.WriteEndElement();
                
                    // Each pair becomes an element with StartTime then StopTime attributes. The
                    // decoder reads them by position, so this order matters.
                    xmlTextWriter.WriteStartElement("TransactionTimes");
                    foreach (KeyValuePair<DateTime, DateTime> de in transactionTimes)
                    {
                        xmlTextWriter.WriteStartElement("TransactionTime");

                        xmlTextWriter.WriteAttributeString("StartTime", de.Key.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
                        xmlTextWriter.WriteAttributeString("StopTime", de.Value.ToString("yyyy-MM-ddTHH:mm:ss.fff"));

                        xmlTextWriter.WriteEndElement();
                    }
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteEndElement();                
                    xmlTextWriter.WriteEndDocument();                   
                }
                }
            }
            catch (Exception e)
            {
                GlobalObjects.EventManager.WriteMessage(345, "EncodeJobToString", GlobalObjects.EventLevel.Error, "Encode job " + this.JobFileName + " to string failed with error " + e.Message);
                // Clearing the buffer makes a failure return an empty string, so SaveToDisk writes
                // nothing.
                sb.Clear();
            }

            return sb.ToString();
        }

        public bool LoadFromDisk(string fileName)
        {           
            // A read failure is not caught here; it reaches the caller as an exception instead of
            // a false result.
            string txtXml = System.IO.File.ReadAllText(fileName);
            return this.DecodeStringToJob(txtXml);
        }

        public bool DecodeStringToJob(string xmlTxt)
        {
            XmlTextReader reader = null;
            bool retVal = true;

            try
            {
                reader = new XmlTextReader(new StringReader(xmlTxt));
                // With no resolver, external entities and DTDs in the text are not fetched.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Element names are matched in lowercase. Unknown elements are
                            // ignored, and fields whose elements are missing keep their current
                            // values.
                            switch (reader.Name.ToLower())
                            {
                                case "id":
                                    this.jobId = reader.ReadString();
                                    break;
                                case "name":
                                    this.name = reader.ReadString();
                                    break;
                                case "type":
                                    // An unrecognised type or status name makes Enum.Parse throw,
                                    // and the decode returns false.
                                    this.jobType = (GlobalObjects.TaskType)Enum.Parse(typeof(GlobalObjects.TaskType), reader.ReadString());
                                    break;
                                case "status":
                                    this.status = (JobStatus)Enum.Parse(typeof(JobStatus), reader.ReadString());
                                    break;
                                case "localfolder":
                                    this.localFolder = reader.ReadString();
                                    break;
                                case "sitename":
                                    this.siteName = reader.ReadString();
                                    break;
                                case "remotefolder":
                                    this.remoteFolder = reader.ReadString();
                                    break;
                                case "filterrule":
                                    this.filterRuleName = reader.ReadString();
                                    break;
                                case "currentfile":
                                    this.currentFile = reader.ReadString();
                                    break;
                                case "starttime":
                                    // The text must match the format exactly, or ParseExact throws
                                    // and the decode fails.
                                    this.startTime = DateTime.ParseExact(reader.ReadString(), "yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                case "stoptime":
                                    this.stopTime = DateTime.ParseExact(reader.ReadString(), "yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                case "processedfiles":
                                    this.processedFiles = int.Parse(reader.ReadString());
                                    break;
                                case "succeededfiles":
                                    this.succeededFiles = int.Parse(reader.ReadString());
                                    break;
                                case "skippedfiles":
                                    this.skippedFiles = int.Parse(reader.ReadString());
                                    break;
                                case "failedfiles":
                                    this.failedFiles = int.Parse(reader.ReadString());
                                    break;
                                case "transferredsize":
                                    this.transferredSize = long.Parse(reader.ReadString());
                                    break;                               
                                case "transactiontime":
                                    // Attributes are read by position: the first is the start
                                    // time, the second the stop time.
                                    DateTime startTime = DateTime.ParseExact(reader.GetAttribute(0), "yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                                    DateTime stopTime = DateTime.ParseExact(reader.GetAttribute(1), "yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                                    // Decoding twice into the same job, or a repeated start time,
                                    // makes Add throw.
                                    this.transactionTimes.Add(startTime, stopTime);
                                    break;
                                default:
                                    break;
                            }

                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // The log message includes the whole XML text.
                GlobalObjects.EventManager.WriteMessage(434, "LoadJobFromDisk", GlobalObjects.EventLevel.Error, "Decode string " + xmlTxt + " to job failed with error " + e.Message);
                retVal = false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return retVal;
        }

        #region Filter rule

        /// <summary>
        /// Loads the named rule lazily and caches it with its sync-date flag.
        /// </summary>
        private GlobalObjects.FilterRule JobFilterRule
        {
            get { 
                //load the filter rule from the global list once
                if (this.filterRule == null) {
                    // An unknown name returns null without caching, so a later read looks again.
                    if (!GlobalObjects.GlobalConfig.FilterRules.ContainsKey(this.filterRuleName)) {
                        return null;
                    }
                    
                    this.filterRule = (GlobalObjects.FilterRule)GlobalObjects.GlobalConfig.FilterRules[this.filterRuleName];
                    // Evaluated only when the rule is first loaded.
                    this.isFileSyncDateNeeded = filterRule.IsFileSyncDateNeeded();
                }
                return this.filterRule; 
            }            
        }                                             
        #endregion

        /// <summary>
        /// Runs on whichever thread raises the task's completion event, possibly while the job
        /// thread is still walking.
        /// </summary>
        void TaskStatusUpdated(object sender, GlobalObjects.AsyncTask.TaskStatusChangedEventArgs e)
        {            
            GlobalObjects.AsyncTask task = e.Task;
            // States other than Succeeded and Failed raise neither tally, though their transferred
            // size and file name are still recorded.
            if (task.State == GlobalObjects.TaskState.Succeeded)
            {
                succeededFiles += 1;                
            }
            else if (task.State == GlobalObjects.TaskState.Failed)
            {
                failedFiles += 1;                
                lastError = task.LastError;
            }
            // Adds the bytes the task reports.
            this.transferredSize += task.TransferredSize;

            // For uploads the marker is the local path, which is what ProcessUploadJob compares
            // against on resume.
            if (jobType == GlobalObjects.TaskType.Upload) {
                currentFile = task.LocalFileName;
            }else{
                currentFile = task.RemoteFileName;
            }
            // Example: after a walk that processed 10 files, totalFiles is 10. With 1 skipped, the
            // callback that brings succeeded plus failed to 9 completes the job.
            if ((processedFiles == totalFiles) && (succeededFiles + failedFiles + skippedFiles >= processedFiles))
            {
                CompleteJob();
            }
            
            //update job into disk
            this.SaveToDisk();

            //notify control
            JobManagerForm.autoEvent.Set();
        }

        /// <summary>
        /// Applies the filter rule to one local file and queues an upload if the file passes.
        /// </summary>
        void UploadFile(string fileName, DateTime fileSyncDate)
        {
            try
            {                           
                //first increate processfiles 
                this.processedFiles += 1;          
                //check it 
                if (this.filterRule.IsSkipFile(fileName, fileSyncDate)) {
                    // Skipped files are tallied so the completion test can still balance.
                    skippedFiles += 1  ;
                    return;
                }
                
                //delete file after uploading.
                if (this.filterRule.IsDeleteFile(fileName, fileSyncDate)) {
                    //mark this file as deleted, and count it as skipped so that the job can complete
                    System.IO.File.Delete(fileName);
                    // The file is removed from disk and counted as skipped, with no task queued.
                    skippedFiles += 1;
                    GlobalObjects.EventManager.WriteMessage(1029, "UploadFile", GlobalObjects.EventLevel.Verbose, "File " + fileName + " was uploaded, delete this file.");
                    return;
                }

                System.IO.FileInfo localFile = new System.IO.FileInfo(fileName);
                // Swaps the localFolder prefix for remoteFolder. Example: localFolder "C:\data",
                // remoteFolder "/backup" and "C:\data\a\x.txt" give "/backup/a/x.txt".
                string remoteFileName = this.remoteFolder + fileName.Substring(this.localFolder.Length);
                remoteFileName = remoteFileName.Replace('\\', '/');


                // The file's creation time is passed as the task's date.
                GlobalObjects.AsyncTask task = new GlobalObjects.AsyncTask(
                    GlobalObjects.TaskType.Upload,
                    this.siteInfo,
                    fileName,
                    remoteFileName,
                    localFile.Length,
                    localFile.CreationTime,
                    localFile.Attributes, 0, System.Environment.UserName, "Job:" + this.name);
                task.TaskCompletedEvent +=
                new EventHandler<GlobalObjects.AsyncTask.TaskStatusChangedEventArgs>(this.TaskStatusUpdated);

                // Waits for queue space, but leaves the wait if the job stops.
                while (status == JobStatus.running && TaskManager.waitingTaskQueue.Count >= GlobalObjects.GlobalConfig.ServiceThreads)
                {
                    System.Threading.Thread.Sleep(100);
                }
                //check status
                if (status == JobStatus.running)
                {
                    //upload it to cloud
                    if (TaskManager.AddTask(task) == false)
                    {
                        // A refused upload counts as skipped. A file stopped before queuing is
                        // counted as processed but in no tally.
                        this.skippedFiles += 1;
                    }
                }
            }
            catch (Exception e)
            {
                // Any error counts the file as skipped and records it in lastError.
                string errorTxt = "Process file " + fileName + " failed with error:" + e.Message;
                GlobalObjects.EventManager.WriteMessage(684, "ProcessFile", GlobalObjects.EventLevel.Error, errorTxt);
                lastError = errorTxt;
                this.skippedFiles += 1;
            }            
        }         
    }

}
