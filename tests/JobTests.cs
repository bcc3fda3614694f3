/*
 * Runs upload, download and delete jobs as the Job Manager starts them, against the folder-tree
 * cloud of the shared ProgramFixture. Each test checks the cloud folders, the local files, the
 * job's counters, the per-file log and the job file saved on disk. Each test gets its own local
 * and cloud folder pair from NewFolder, builds a Job with NewJob and usually drives it with Run,
 * which starts it and polls until it reports completed. The stop tests hold a TaskManager lock
 * around Start and Stop, so they can stop a job partway through. Tests that change shared
 * settings, such as filter rule fields, the jobs folder and the cloud root, put them back in
 * finally blocks, because every test in the "Program" collection uses the same fixture.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using ZalvaVia.GlobalObjects;
using ZalvaVia.JobManager;
using ZalvaVia.Provider;
using ZalvaVia.SupportUtils;
using ZalvaVia.Tasks;

namespace ZalvaVia.Tests
{
    /// <summary>
    /// Upload, download and delete jobs as the Job Manager starts them, against the folder-tree cloud.
    /// </summary>
    [Collection("Program")]
    public class JobTests
    {
        readonly ProgramFixture program;
        public JobTests(ProgramFixture program) { this.program = program; }

        /// <summary>
        /// The site and filter rule come from the fixture's site, so a change to that rule in one
        /// test reaches every job built while the change lasts.
        /// </summary>
        Job NewJob(TaskType type, string localFolder, string remoteFolder)
        {
            Job job = new Job(type);
            job.name = "test";
            job.localFolder = localFolder;
            job.remoteFolder = remoteFolder;
            job.siteName = program.Site.SiteName;
            job.filterRuleName = program.Site.FilterRule;
            return job;
        }

        /// <summary>
        /// resume goes straight to Job.Start; the assertion message carries the last status seen if
        /// completed is not reached within the time WaitFor allows.
        /// </summary>
        static void Run(Job job, bool resume = false)
        {
            job.Start(resume);
            Assert.True(ProgramFixture.WaitFor(() => job.status == JobStatus.completed), "job status " + job.status);
        }

        /// <summary>
        /// The local path is returned and the cloud path goes out through remoteFolder; both end in
        /// the same "job-" plus GUID name, so tests never share files. Nothing is created on disk
        /// here.
        /// </summary>
        string NewFolder(out string remoteFolder)
        {
            string name = "job-" + Guid.NewGuid().ToString("N");
            remoteFolder = program.Site.RemotePath + "/" + name;
            return Path.Combine(program.Site.LocalPath, name);
        }

        [Fact]
        public void UploadJobCopiesTheTreeAndSkipsUnchangedFilesOnTheNextRun()
        {
            string remote;
            string local = NewFolder(out remote);
            ProgramFixture.WriteFile(Path.Combine(local, "a.txt"), "alpha");
            ProgramFixture.WriteFile(Path.Combine(local, "sub", "b.txt"), "bravo");

            Job job = NewJob(TaskType.Upload, local, remote);
            Run(job);

            Assert.Equal("alpha", File.ReadAllText(program.CloudPath(remote + "/a.txt")));
            Assert.Equal("bravo", File.ReadAllText(program.CloudPath(remote + "/sub/b.txt")));
            // Ten bytes transferred is "alpha" (5) plus "bravo" (5); the two processed files both
            // succeed, and none is skipped or failed.
            Assert.Equal(new[] { 2, 2, 0, 0, 10 }, new[] { job.processedFiles, job.succeededFiles, job.skippedFiles, job.failedFiles, (int)job.transferredSize });
            // The log fills separately from the job's completion, so it is polled; two entries
            // match the two uploaded files.
            Assert.True(ProgramFixture.WaitFor(() => ProgramFixture.Logged(local).Count == 2));
            // A fresh Job read from JobFileName shows that the completed status and counters were
            // written to disk, not only held in memory.
            Job saved = new Job();
            Assert.True(saved.LoadFromDisk(job.JobFileName));
            Assert.Equal(JobStatus.completed, saved.status);
            Assert.Equal(2, saved.succeededFiles);

            // The cloud copies are now at least as new as the files.
            Run(job);
            // Both files are still processed on the second run, but both count as skipped and none
            // as succeeded.
            Assert.Equal(new[] { 2, 0, 2 }, new[] { job.processedFiles, job.succeededFiles, job.skippedFiles });
        }

        [Fact]
        public void DownloadJobMapsTheSiteRootAndASubfolderUnderTheLocalFolder()
        {
            string remote;
            string local = NewFolder(out remote);
            // The job folder's own name, which the download is expected to recreate under the
            // target folder.
            string name = Path.GetFileName(local);
            ProgramFixture.WriteFile(program.CloudPath(remote + "/d.txt"), "delta");
            ProgramFixture.WriteFile(program.CloudPath(remote + "/sub/e.txt"), "echo");

            // The remote folder that JobForm fills in is the site's own RemotePath.
            string target = Path.Combine(program.Root, "download-" + name);
            // With the site root as the remote folder, the whole site is copied, so the test's
            // files appear one level down under target/name.
            Run(NewJob(TaskType.Download, target, program.Site.RemotePath));
            Assert.Equal("delta", File.ReadAllText(Path.Combine(target, name, "d.txt")));
            Assert.Equal("echo", File.ReadAllText(Path.Combine(target, name, "sub", "e.txt")));

            string subTarget = target + "-sub";
            Job job = NewJob(TaskType.Download, subTarget, remote + "/sub");
            Run(job);
            // Although this job's remote folder is remote/sub, the file lands at
            // subTarget/name/sub, so local paths follow the file's place under the site root and
            // not under the job's remote folder.
            Assert.Equal("echo", File.ReadAllText(Path.Combine(subTarget, name, "sub", "e.txt")));
            Assert.Equal(1, job.succeededFiles);
        }

        [Fact]
        public void DeleteJobRemovesTheRemoteFilesAndFolders()
        {
            string remote;
            NewFolder(out remote);
            ProgramFixture.WriteFile(program.CloudPath(remote + "/f.txt"), "foxtrot");
            ProgramFixture.WriteFile(program.CloudPath(remote + "/sub/g.txt"), "golf");

            // A delete job works only on the cloud side, so it gets an empty local folder.
            Job job = NewJob(TaskType.Delete, string.Empty, remote);
            Run(job);

            Assert.False(Directory.Exists(program.CloudPath(remote)));
            // Two files give four processed entries; the other two are the folders sub and the job
            // folder itself, which the Directory.Exists check shows are gone.
            Assert.Equal(new[] { 4, 4, 0 }, new[] { job.processedFiles, job.succeededFiles, job.failedFiles });
        }

        [Fact]
        public void StoppedDeleteJobKeepsTheRestAndResumesInItsSubfolder()
        {
            string remote;
            string local = NewFolder(out remote);
            // Twenty files in sub make the job stop while it is still inside that subfolder.
            for (int i = 0; i < 20; i++)
            {
                ProgramFixture.WriteFile(program.CloudPath(remote + "/sub/g" + i + ".txt"), "golf " + i);
            }
            ProgramFixture.WriteFile(program.CloudPath(remote + "/f.txt"), "foxtrot");
            Job job = NewJob(TaskType.Delete, string.Empty, remote);

            // While the log is locked, each worker holds after its first delete.
            lock (TaskManager.completedTaskList)
            {
                job.Start();
                // At least five processed entries before Stop means the stop falls partway through
                // the twenty files in sub.
                Assert.True(ProgramFixture.WaitFor(() => job.processedFiles >= 5));
                job.Stop();
            }
            // Once the lock is released, the held workers finish; the log count matching
            // processedFiles means no delete ran without being counted.
            Assert.True(ProgramFixture.WaitFor(() => ProgramFixture.Logged(local).Count == job.processedFiles));
            Assert.Equal(JobStatus.stopped, job.status);
            // The files left in sub equal twenty minus those processed, so every processed entry
            // so far was a file in sub, not f.txt or a folder.
            Assert.Equal(20 - job.processedFiles, Directory.GetFiles(program.CloudPath(remote + "/sub")).Length);
            // The saved current file lies in sub, which is where the resumed run must continue.
            Assert.StartsWith(remote + "/sub/", job.currentFile);

            Run(job, true);
            Assert.False(Directory.Exists(program.CloudPath(remote)));
        }

        [Fact]
        public void StoppedJobStaysStoppedAndResumesAfterItsCurrentFile()
        {
            string remote;
            string local = NewFolder(out remote);
            for (int i = 0; i < 20; i++)
            {
                ProgramFixture.WriteFile(Path.Combine(local, "h" + i + ".txt"), "hotel " + i);
            }
            Job job = NewJob(TaskType.Upload, local, remote);

            // While the log is locked, each worker holds after its first upload and the job waits
            // for room in the queue.
            int queued = 2 * GlobalConfig.ServiceThreads;
            lock (TaskManager.completedTaskList)
            {
                job.Start();
                // The job has filled the queue once the finished uploads plus the tasks still
                // waiting add up to the queued count; Stop is called at that point.
                Assert.True(ProgramFixture.WaitFor(() => job.succeededFiles + TaskManager.waitingTaskQueue.Count == queued));
                job.Stop();
            }
            Assert.True(ProgramFixture.WaitFor(() => ProgramFixture.Logged(local).Count == queued));
            // The wait gives the job time to change its status after the stop, should it go on to
            // change it.
            System.Threading.Thread.Sleep(500);
            Assert.Equal(JobStatus.stopped, job.status);
            int uploaded = Directory.GetFiles(program.CloudPath(remote)).Length;
            // Exactly the queued files reached the cloud, so tasks already queued still ran after
            // Stop while no further files were queued.
            Assert.Equal(queued, uploaded);

            Job saved = new Job();
            Assert.True(saved.LoadFromDisk(job.JobFileName));
            Assert.Equal(JobStatus.stopped, saved.status);
            // The saved current file is the point from which a resumed run continues.
            Assert.Equal(job.currentFile, saved.currentFile);

            // The Job Manager resumes the same job object.
            Run(job, true);
            Assert.Equal(20, Directory.GetFiles(program.CloudPath(remote)).Length);
            // Only the remaining files are uploaded on resume, for example 20 - 8 = 12, so files
            // copied before the stop are not counted again.
            Assert.Equal(20 - uploaded, job.succeededFiles);
        }

        [Fact]
        public void FilterRuleSkipsFilesOutsideItsPatternsAndDeletesUploadedFiles()
        {
            string remote;
            string local = NewFolder(out remote);
            string text = ProgramFixture.WriteFile(Path.Combine(local, "i.txt"), "india");
            string doc = ProgramFixture.WriteFile(Path.Combine(local, "j.doc"), "juliett");
            FilterRule rule = GlobalConfig.GetFilterRule(program.Site.FilterRule);
            string patterns = rule.FilePatterns;
            try
            {
                // i.txt matches "*.TXT" despite the different case, and j.doc matches neither
                // pattern, so it is counted as skipped and never uploaded.
                rule.FilePatterns = "*.TXT; k?.bin";
                Job job = NewJob(TaskType.Upload, local, remote);
                Run(job);
                Assert.Equal(new[] { 1, 1 }, new[] { job.succeededFiles, job.skippedFiles });
                Assert.True(ProgramFixture.WaitFor(() => ProgramFixture.Logged(local).Count == 1));
                Assert.False(File.Exists(program.CloudPath(remote + "/j.doc")));

                // The second argument is the cloud copy's time: one second older than the file
                // gives no skip, an equal time gives a skip, and MinValue (no cloud copy) gives no
                // skip.
                Assert.False(rule.IsSkipFile(text, File.GetLastWriteTime(text).AddSeconds(-1)));
                Assert.True(rule.IsSkipFile(text, File.GetLastWriteTime(text)));
                Assert.False(rule.IsSkipFile(text, DateTime.MinValue));
                // "?" stands for exactly one character: k1.bin matches and is kept, while k12.bin
                // matches no pattern and is skipped.
                Assert.False(rule.IsSkipFile("k1.bin", DateTime.MinValue));
                Assert.True(rule.IsSkipFile("k12.bin", DateTime.MinValue));

                // With "delete uploaded" alone, a file whose cloud copy is current is deleted.
                rule.SkipUnchanged = false;
                rule.DeleteUploaded = true;
                Assert.True(rule.IsFileSyncDateNeeded());
                Assert.False(rule.IsDeleteFile(text, DateTime.MinValue));
                // Rerunning the same job deletes i.txt, whose cloud copy from the first run is
                // current, and leaves j.doc, which the patterns exclude.
                Run(job);
                Assert.False(File.Exists(text));
                Assert.True(File.Exists(doc));
            }
            finally
            {
                // The rule is shared through the fixture, so its fields are put back even when an
                // assertion fails.
                rule.FilePatterns = patterns;
                rule.SkipUnchanged = true;
                rule.DeleteUploaded = false;
            }
        }

        [Fact]
        public void TaskManagerQueuesAFileOnceAndCountsAFailedTaskAsFailed()
        {
            string remote;
            string local = NewFolder(out remote);
            string file = ProgramFixture.WriteFile(Path.Combine(local, "l.txt"), "lima");
            // A folder in the cloud where the file should go makes its upload fail.
            Directory.CreateDirectory(program.CloudPath(remote + "/l.txt"));

            // While this lock is held, the first add is accepted and the second, with the same
            // path in upper case, is refused, so duplicates are found regardless of case.
            lock (TaskManager.localFileNameListInTaskManager)
            {
                Assert.True(TaskManager.AddTask(new AsyncTask(TaskType.Upload, program.Site, file, remote + "/l.txt", 4, DateTime.Now, 0, 0, "tester", "test")));
                Assert.False(TaskManager.AddTask(new AsyncTask(TaskType.Upload, program.Site, file.ToUpper(), remote + "/l.txt", 4, DateTime.Now, 0, 0, "tester", "test")));
            }
            // Keys are kept in lower case; the failed task leaves the in-progress list but is not
            // added to completedTaskList.
            Assert.True(ProgramFixture.WaitFor(() => !TaskManager.localFileNameListInTaskManager.ContainsKey(file.ToLower())));
            Assert.False(TaskManager.completedTaskList.ContainsKey(file.ToLower()));

            Job job = NewJob(TaskType.Upload, local, remote);
            Run(job);
            // One processed file, no success and one failure, with lastError set.
            Assert.Equal(new[] { 1, 0, 1 }, new[] { job.processedFiles, job.succeededFiles, job.failedFiles });
            Assert.NotEmpty(job.lastError);
            // Two log entries for the file: the task added directly above and the job's own try,
            // the last one Failed.
            Assert.True(ProgramFixture.WaitFor(() => ProgramFixture.Logged(file).Count == 2));
            Assert.Equal(TaskState.Failed, ProgramFixture.Logged(file).Last().State);

            // A site whose cloud has no provider fails the task, and the file can be queued again.
            SiteInfo noCloud = new SiteInfo { SiteName = "NoCloud", LocalPath = program.Site.LocalPath, RemotePath = "/Share", CloudProvider = "Missing" };
            AsyncTask lost = new AsyncTask(TaskType.Upload, noCloud, file, remote + "/l.txt", 4, DateTime.Now, 0, 0, "tester", "test");
            AsyncTask reported = null;
            // The completion event is raised for a failed task too, and it passes back the same
            // task object.
            lost.TaskCompletedEvent += delegate(object sender, AsyncTask.TaskStatusChangedEventArgs e) { reported = e.Task; };
            Assert.True(TaskManager.AddTask(lost));
            Assert.True(ProgramFixture.WaitFor(() => ProgramFixture.Logged(file).Count == 3));
            Assert.Same(lost, reported);
            Assert.Equal(TaskState.Failed, lost.State);
            // With the key gone, the same file can be queued again later.
            Assert.False(TaskManager.localFileNameListInTaskManager.ContainsKey(file.ToLower()));
        }

        [Fact]
        public void JobManagerLoadsTheJobsItCanReadWhenTheFolderIsGone()
        {
            string folder = GlobalConfig.ScheduleJobsFolder;
            // A jobs folder that does not exist; loading must return without throwing.
            GlobalConfig.ScheduleJobsFolder = Path.Combine(program.Root, "no-jobs");
            try
            {
                Assert.Null(Record.Exception(() => JobManagerForm.LoadScheduleJobsFromDisk()));
            }
            finally
            {
                GlobalConfig.ScheduleJobsFolder = folder;
            }
        }

        [Fact]
        public void JobManagerListIsRefreshedThroughTheFormsWindowBeforeTheListHasOneAndAfterTheFormCloses()
        {
            // The form and its list are private, so they are reached by reflection on the static
            // field jobManagerForm and the instance field listView_ScheduleJobs.
            JobManagerForm form = (JobManagerForm)typeof(JobManagerForm).GetField("jobManagerForm", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            DoubleBufferedListView list = (DoubleBufferedListView)typeof(JobManagerForm).GetField("listView_ScheduleJobs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            // The form's window is made on another thread, as DisplayJobForm makes it before
            // ShowDialog makes the list's.
            ProgramFixture.RunWindowThread(() => form);
            Job job = NewJob(TaskType.Upload, program.Site.LocalPath, program.Site.RemotePath);
            // The job is added under the same lock that guards scheduleJobs wherever it is locked
            // here.
            lock (JobManagerForm.scheduleJobs) JobManagerForm.scheduleJobs.Add(job.JobFileName, job);
            try
            {
                // This refresh runs before the form is shown, and the list must already hold the
                // new job.
                form.ReFreshScheduleJobsView();
                Assert.Contains(list.Items.Cast<ListViewItem>(), item => item.Tag == job);
                // ShowJobManagerForm blocks until the form closes, so it runs on a pool thread and
                // the test waits on the returned Task.
                Task shown = Task.Run(() => typeof(JobManagerForm).GetMethod("ShowJobManagerForm", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
                Assert.True(ProgramFixture.WaitFor(() => form.Visible));
                // Close must run on the form's own thread, hence Invoke.
                form.Invoke(new MethodInvoker(form.Close));
                Assert.True(shown.Wait(15000));
                // After the form closes, the list's handle still belongs to a thread other than
                // the test's, so a refresh from here has to go through Invoke.
                Assert.True(list.InvokeRequired, "a refresh of the closed form's list runs on the calling thread");
            }
            finally
            {
                lock (JobManagerForm.scheduleJobs) JobManagerForm.scheduleJobs.Remove(job.JobFileName);
                // Refreshing after removing the job leaves the shared list without the test's
                // entry.
                form.ReFreshScheduleJobsView();
            }
        }

        [Fact]
        public void RemoteFolderMustLieUnderTheSiteAndItsCloudMustAnswer()
        {
            string errInfo;
            // A folder that does not exist yet is accepted as long as it lies under the site's
            // remote path.
            Assert.True(CloudUtil.TestRemotePath(program.Site, program.Site.RemotePath + "/new/folder", out errInfo));
            // RemotePath + "x" begins with the site path but is a different folder (for example
            // "/Sharex" beside "/Share"), so it is refused.
            Assert.False(CloudUtil.TestRemotePath(program.Site, program.Site.RemotePath + "x", out errInfo));
            Assert.Contains("is not under", errInfo);

            string cloudRoot = GlobalConfig.CloudRootFolder;
            // With the cloud root missing, the provider's folder listing throws, which
            // TestRemotePath reports as the cloud not answering.
            GlobalConfig.CloudRootFolder = Path.Combine(program.Root, "no-cloud");
            try
            {
                Assert.False(CloudUtil.TestRemotePath(program.Site, program.Site.RemotePath, out errInfo));
                Assert.Contains("doesn't answer", errInfo);
            }
            finally
            {
                GlobalConfig.CloudRootFolder = cloudRoot;
            }
        }
    }
}
