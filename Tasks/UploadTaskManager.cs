/*
 * Uploads changed local files: file names arrive one at a time through AddUploadFileInfo or in
 * batches read from change-record files in the real-time jobs folder, are queued without
 * duplicates by lowercased name, and are drained by a pool of upload threads. Each thread dequeues
 * a name, builds an upload AsyncTask once the file exists, maps to a site and passes that site's
 * filter rule, runs it through the site's cloud provider, and then passes it to
 * TaskManager.ProcessCompletedTask to be logged. The queue's instance locks both the queue and the
 * name dictionary, and a name leaves the dictionary when dequeued. A manual-reset event wakes the
 * threads, and each thread resets or sets it again after a pass depending on whether work remains.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

using ZalvaVia.GlobalObjects;
using ZalvaVia.Provider;

namespace ZalvaVia.Tasks
{
    /// <summary>
    /// A value type, so the queue and the dictionary each hold their own copy; a default instance
    /// has a null FileName.
    /// </summary>
    public struct UploadFileInfo
    {
        public string UserName;
        public string ProcessName;
        public string FileName;
    }

    public static class UploadTaskManager
    {
        public static Queue<UploadFileInfo> waitingUploadFileInfoQueue = new Queue<UploadFileInfo>();
        public static Queue<UploadFileInfo> persistentQueue = new Queue<UploadFileInfo>();
        /// <summary>
        /// Keyed by lowercased file name and holds exactly the names currently waiting in the
        /// queue, which makes it the duplicate filter.
        /// </summary>
        public static Dictionary<string, UploadFileInfo> localFileNameListInTaskManager = new Dictionary<string, UploadFileInfo>();

        /// <summary>
        /// Manual-reset, so one Set releases every waiting upload thread and it stays signalled
        /// until a thread resets it after finding the queue empty.
        /// </summary>
        public static ManualResetEvent taskNotifyEvent = new ManualResetEvent(false);

        /// <summary>
        /// Read once when the type initializes; zero means Start creates no threads and
        /// AddUploadFileInfo turns down every file.
        /// </summary>
        static int numberOfUploadTaskThreads = GlobalConfig.UploadTaskThreads;
        /// <summary>
        /// Keeps a second thread from reading change files at the same time; set under the queue
        /// lock and cleared in LoadUploadFileList's finally.
        /// </summary>
        static bool isLoadingFile = false;

        public static void Start()
        {
            for (int i = 0; i < numberOfUploadTaskThreads; i++)
            {
                new Thread(UploadTaskThread) { Name = "UploadThread" + i }.Start();
            }

            //trigger event, async thread will work for this event
            taskNotifyEvent.Set();
        }

        public static void Stop()
        {
            //trigger event, async thread will exit if process waiting
            taskNotifyEvent.Set();
        }

        // This function is blocking, should run under thread.
        public static void ProcessTask(AsyncTask asyncTask)
        {
            // When the site has no provider it returns without processing, and
            // ProcessCompletedTask then skips the task because it isn't completed.
            try
            {
                CloudProvider provider = CloudBroker.GetProvider(asyncTask.SiteInfo);

                if (provider == null)
                {
                    return;
                }

                // The provider is released even if ProcessAsyncTask throws. The exception is
                // logged and the caller still calls ProcessCompletedTask.
                using (provider)
                {
                    provider.ProcessAsyncTask(asyncTask);
                }
            }
            catch (Exception e)
            {
                EventManager.WriteMessage(90, "ProcessTask", EventLevel.Error, "ProcessTask failed with error:" + e.Message);
            }
        }

        private static AsyncTask CreateUploadTask(UploadFileInfo uploadFileInfo)
        {
            AsyncTask asyncTask = null;
            string userName = string.Empty;
            string processName = string.Empty;
            string fileName = string.Empty;

            // Each failed check logs and returns null so the worker skips the file: missing file,
            // no site for its path, empty or unknown filter rule, or a rule that skips it.
            try
            {
                userName = uploadFileInfo.UserName;
                processName = uploadFileInfo.ProcessName;
                fileName = uploadFileInfo.FileName;

                if (!System.IO.File.Exists(fileName))
                {
                    EventManager.WriteMessage(335, "CreateUploadTask", EventLevel.Warning, "The file " + fileName + " doesn't exist.");
                    return null;
                }

                SiteInfo siteInfo = CloudUtil.GetSiteInfoByLocalPath(fileName);
                if (siteInfo == null)
                {
                    EventManager.WriteMessage(342, "CreateUploadTask", EventLevel.Error, "There are no site mapping with " + fileName);
                    return null;
                }

                if (string.IsNullOrEmpty(siteInfo.FilterRule))
                {
                    EventManager.WriteMessage(348, "CreateUploadTask", EventLevel.Error, "There are no FilterRule for file " + fileName);
                    return null;
                }

                FilterRule filterRule = GlobalConfig.GetFilterRule(siteInfo.FilterRule);

                if (filterRule == null)
                {
                    EventManager.WriteMessage(356, "CreateUploadTask", EventLevel.Error, "There are no FilterRule for file " + fileName);
                    return null;
                }

                if (filterRule.IsSkipFile(fileName, DateTime.MinValue))
                {
                    EventManager.WriteMessage(362, "CreateUploadTask", EventLevel.Error, "FilterRule " + siteInfo.FilterRule + " skip file " + fileName);
                    return null;
                }

                string remoteName = string.Empty;
                string mappingName = string.Empty;

                // Size, creation time and attributes are taken from disk when the task is built,
                // not at upload time.
                FileInfo fileInfo = new FileInfo(fileName);

                CloudUtil.GetMappingInfo(siteInfo, fileName, out mappingName, out remoteName);

                asyncTask = new AsyncTask(TaskType.Upload, siteInfo, fileName, remoteName,
                                        fileInfo.Length, fileInfo.CreationTime, fileInfo.Attributes, 0, userName, processName);
            }
            catch (Exception e)
            {
                // This covers changes on disk after the Exists check, since FileInfo.Length throws
                // once the file is gone.
                EventManager.WriteMessage(388, "CreateUploadTask", EventLevel.Warning, "Create upload task failed with error " + e.Message + ",userName " + userName + ",processName " + processName + ",fileName " + fileName);
                return null;
            }

            return asyncTask;
        }

        public static void AddFileChangedBatchFile()
        {
            // Only wakes the threads; the new change file is read by the LoadUploadFileList call
            // that follows each drain pass.
            taskNotifyEvent.Set();
        }

        public static bool AddUploadFileInfo(string userName, string processName, string fileName)
        {
            // With no upload threads nothing would drain the queue, so the file is refused rather
            // than queued.
            if (numberOfUploadTaskThreads == 0)
            {
                return false;
            }

            UploadFileInfo uploadFileInfo;
            uploadFileInfo.UserName = userName;
            uploadFileInfo.ProcessName = processName;
            uploadFileInfo.FileName = fileName;

            lock (waitingUploadFileInfoQueue)
            {
                // file is already in queue and update in queue; checked under the lock that
                // guards the list, as in LoadUploadFileList
                if (localFileNameListInTaskManager.ContainsKey(fileName.ToLower()))
                {
                    EventManager.WriteMessage(185, "AddUploadFileInfo", EventLevel.Debug, "File name " + fileName + " already in queue, skip this file upload this time.");
                    // The entry already queued stays and is uploaded once, so repeated changes
                    // before it is dequeued collapse into one upload.
                    return false;
                }

                waitingUploadFileInfoQueue.Enqueue(uploadFileInfo);
                localFileNameListInTaskManager.Add(fileName.ToLower(), uploadFileInfo);
            }

            // Set after the lock is released; being manual-reset, it wakes every idle upload
            // thread.
            taskNotifyEvent.Set();

            return true;
        }

        // wake up thread to handle batch changedFile notification.
        public static bool ProcessBatchFile()
        {
            taskNotifyEvent.Set();
            return true;
        }

        public static bool LoadUploadFileList()
        {
            // Reads one change file per call, the oldest by creation time, and only when the queue
            // is empty, so batches are loaded one at a time in the order they were made.
            bool retValue = false;

            lock (waitingUploadFileInfoQueue)
            {
                // don't load file when queue is not empty or another thread is loading file
                if (waitingUploadFileInfoQueue.Count > 0 || isLoadingFile)
                {
                    return retValue;
                }

                isLoadingFile = true;       // add this flag to avoid other thread enter this code sections when loading file.
            }

            try
            {
                string realtimeFolder = GlobalConfig.RealTimeJobsFolder;

                if (!Directory.Exists(realtimeFolder))
                {
                    EventManager.WriteMessage(239, "LoadUploadFileList", EventLevel.Error, "realtimeFolder " + realtimeFolder + " doesn't exist.");
                    return retValue;
                }

                // pick the oldest changedFile in the folder
                string[] files = Directory.GetFiles(realtimeFolder);
                DateTime minDateTime = DateTime.MaxValue;

                string changedFile = string.Empty;
                foreach (string f in files)
                {
                    string file = Path.GetFileName(f);

                    // Only names ending with the configured suffix count; when creation times tie,
                    // the first one listed wins.
                    if (file.EndsWith(GlobalConfig.GetRealtimeJobNameSuffix()))
                    {
                        FileInfo fileInfo = new FileInfo(f);

                        try
                        {
                            if (fileInfo.CreationTime < minDateTime)
                            {
                                minDateTime = fileInfo.CreationTime;
                                changedFile = f;
                            }
                        }
                        catch (Exception ex)
                        {
                            EventManager.WriteMessage(328, "LoadUploadFileList", EventLevel.Debug, "Parse file name " + file + " failed with error " + ex.Message);
                        }
                    }
                }

                // load file list in the ChangedFile
                if (changedFile.Length == 0 || !File.Exists(changedFile))
                {
                    // No candidate, or it vanished meanwhile: returns false and nothing is
                    // deleted.
                    return retValue;
                }

                FileStream fileStream = null;
                BinaryReader binaryReader = null;

                try
                {
                    fileStream = new FileStream(changedFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    binaryReader = new BinaryReader(fileStream);
                }
                catch (Exception e)
                {
                    EventManager.WriteMessage(287, "LoadUploadFileList", EventLevel.Debug, "Openning changedFile " + changedFile + " failed with error:" + e.Message);
                    return retValue;
                }

                EventManager.WriteMessage(287, "LoadUploadFileList", EventLevel.Debug, "Loading changedFile " + changedFile);

                try
                {
                    // Each record is an Int32 length, an Int32 checksum, an Int64 FILETIME, an
                    // Int32 name byte count and then UTF-16 name bytes; a truncated record at the
                    // end stops the read.
                    while (fileStream.Position < fileStream.Length)
                    {
                        if (fileStream.Length - fileStream.Position < Marshal.SizeOf(typeof(UInt32)))
                        {
                            break;
                        }

                        // record length
                        int dataLength = binaryReader.ReadInt32();

                        // The length is treated as counting its own four bytes: a record length of
                        // 40 needs at least 36 more bytes after it.
                        if (fileStream.Length - fileStream.Position < (dataLength - Marshal.SizeOf(typeof(UInt32))))
                        {
                            break;
                        }

                        int checkSum = binaryReader.ReadInt32();
                        DateTime timeStamp = DateTime.FromFileTime(binaryReader.ReadInt64());
                        int filenameLength = binaryReader.ReadInt32();

                        // A name byte count over 32768 ends the read like a truncated record;
                        // records already queued stay, and the file still counts as loaded.
                        if (filenameLength > 32768)
                        {
                            break;
                        }

                        byte[] fileNameBytes = binaryReader.ReadBytes(filenameLength);
                        string fileName = Encoding.Unicode.GetString(fileNameBytes);

                        lock (waitingUploadFileInfoQueue)
                        {
                            UploadFileInfo uploadFileInfo = new UploadFileInfo();
                            // Batch entries use the service's own account and the process name
                            // "system", not the user or process that changed the file.
                            uploadFileInfo.UserName = Environment.UserName;
                            uploadFileInfo.ProcessName = "system";
                            // Trims the name and strips the NT \??\ prefix so it keys the same way
                            // as plain Windows paths.
                            uploadFileInfo.FileName = fileName.Trim().Replace(@"\??\", "");

                            // file is already in queue and update in queue
                            if (localFileNameListInTaskManager.ContainsKey(uploadFileInfo.FileName.ToLower()))
                            {
                                EventManager.WriteMessage(314, "LoadUploadFileList", EventLevel.Debug, "ChangedFile " + uploadFileInfo.FileName + " exists in upload queue,skip it.");
                            }
                            else
                            {
                                waitingUploadFileInfoQueue.Enqueue(uploadFileInfo);
                                localFileNameListInTaskManager.Add(uploadFileInfo.FileName.ToLower(), uploadFileInfo);
                                EventManager.WriteMessage(318, "LoadUploadFileList", EventLevel.Debug, "Add changedFile " + uploadFileInfo.FileName + " to upload queue.");
                            }
                        }
                    }

                    retValue = true;
                }
                catch (Exception e)
                {
                    EventManager.WriteMessage(339, "LoadUploadFileList", EventLevel.Error, "Load changedFile " + changedFile + " failed with error:" + e.Message);
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }

                    // delete the changedFile once it is loaded
                    if (retValue)
                    {
                        // Deleted only after a read without exceptions, so after a failed read the
                        // same file is still the oldest and is tried again on a later call.
                        File.Delete(changedFile);
                    }
                }
            }
            catch (Exception e)
            {
                EventManager.WriteMessage(442, "LoadUploadFileList", EventLevel.Error, "Load upload file list from folder " + GlobalConfig.RealTimeJobsFolder + " failed with error:" + e.Message);
            }
            finally
            {
                // Runs on every path, including the early returns, so later calls can load again.
                isLoadingFile = false;
            }

            return retValue;
        }

		private static void UploadTaskThread()
		{
			EventManager.WriteMessage(320, "UploadTaskThread", EventLevel.Info, "Start upload thread with name " + Thread.CurrentThread.Name);

            // Reads a waiting change file before the first wait, so batches left from before start
            // are processed without a signal.
            LoadUploadFileList();

			WaitHandle[] waitHandles = new WaitHandle[] { taskNotifyEvent, GlobalConfig.StopEvent };

			while (GlobalConfig.IsRunning)
			{
                try
                {
                    // if no notification received, wake up every 60 seconds to check outstanding file
                    if (waitingUploadFileInfoQueue.Count == 0)
                    {
                        // Waits only when the queue is empty, and returns at once while the
                        // manual-reset event is set; the 60000 ms timeout lets each idle thread
                        // poll for change files anyway.
                        WaitHandle.WaitAny(waitHandles, 60000);
                    }

					do
					{
						try
						{
                            UploadFileInfo uploadFileInfo = new UploadFileInfo();
                            // A default struct has a null FileName, so it is set empty to make the
                            // Length check below safe when nothing was dequeued.
                            uploadFileInfo.FileName = string.Empty;

                            // wait in queue
                            lock (waitingUploadFileInfoQueue)
                            {
                                if (waitingUploadFileInfoQueue.Count > 0)
                                {
                                    uploadFileInfo = waitingUploadFileInfoQueue.Dequeue();

                                    // remove file from management
                                    if (localFileNameListInTaskManager.ContainsKey(uploadFileInfo.FileName.ToLower()))
                                    {
                                        // The name is released before the upload, so a further
                                        // change to the same file during the upload is queued
                                        // again rather than dropped.
                                        localFileNameListInTaskManager.Remove(uploadFileInfo.FileName.ToLower());
                                    }
                                }
                            }

							if (uploadFileInfo.FileName.Length > 0)		// have upload task
							{
                                AsyncTask asyncTask = CreateUploadTask(uploadFileInfo);
                                
                                if (asyncTask != null)
                                {
                                    // ProcessTask logs its own exceptions, so ProcessCompletedTask
                                    // still runs and logs the task if it finished.
                                    ProcessTask(asyncTask);
                                    TaskManager.ProcessCompletedTask(asyncTask);
                                }
                            }
						}
						catch (Exception e)
						{
							EventManager.WriteMessage(438, "UploadTaskThead", EventLevel.Error, "Process upload info failed with error:" + e.Message);
						}
					}
					while (waitingUploadFileInfoQueue.Count > 0 && GlobalConfig.IsRunning);

                    // load accumulated file
                    LoadUploadFileList();

					// reset event to wait event after 60 seconds.
					if (waitingUploadFileInfoQueue.Count == 0)
					{
						// Reset parks every thread on its next wait; Set keeps all threads
						// draining when the load just queued new records.
						taskNotifyEvent.Reset();
					}
					else
					{
						taskNotifyEvent.Set();
					}
				}
				catch (Exception e)
				{
					EventManager.WriteMessage(180, "UploadTaskThread", EventLevel.Error, "Process async task failed with error:" + e.Message);
				}
			}

            EventManager.WriteMessage(187, "UploadTaskThread", EventLevel.Debug, "Process async task manager for thread " +
                Thread.CurrentThread.Name + " exited.");
		}


    }
}
