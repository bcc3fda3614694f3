/*
 * Runs a pool of worker threads that take async tasks off a shared FIFO queue, hand each one to
 * the cloud provider for its site, and then move it from the in-progress list to the completed
 * list and append a summary line to a dated transaction log. AddTask queues a task only if its
 * lowercased local file name isn't already tracked, and that name stays tracked until
 * ProcessCompletedTask releases it. GetAndSetDownloadTask and
 * IsOffsetRangeDownloadedInCompletedTask let callers ask whether a byte range of a file is already
 * fetched, first among queued and running tasks and then among completed ones. The name
 * dictionary's instance is the lock for the queue and the in-progress list too. The completed list
 * has its own lock, which also serializes log appends. Workers loop while GlobalConfig.IsRunning,
 * so Start needs that flag set first.
 */
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using ZalvaVia.GlobalObjects;
using ZalvaVia.Provider;

namespace ZalvaVia.Tasks
{
    /// <summary>
    /// Manage Async tasks
    /// </summary>
    public static class TaskManager
    {
        /// <summary>
        /// Tasks not yet taken by a worker; enqueues and dequeues happen under the
        /// localFileNameListInTaskManager lock.
        /// </summary>
        public static Queue<AsyncTask> waitingTaskQueue = new Queue<AsyncTask>();	// wait in queue

		/// <summary>
		/// Keyed by TaskId rather than file name; a task enters when a worker dequeues it and
		/// leaves in ProcessCompletedTask.
		/// </summary>
		public static Dictionary<string, AsyncTask> inProgressTaskList = new Dictionary<string, AsyncTask>();	// in progress task
		/// <summary>
		/// Keyed by lowercased local file name, so a newer completed task for the same file
		/// replaces the older one; entries age out in UpdateCompletedTasks.
		/// </summary>
		public static Dictionary<string, AsyncTask> completedTaskList = new Dictionary<string, AsyncTask>();    // completed task list

        /// <summary>
        /// Holds each task from AddTask until ProcessCompletedTask, so it covers both queued and
        /// running tasks and is the duplicate filter for AddTask.
        /// </summary>
        public static Dictionary<string, AsyncTask> localFileNameListInTaskManager = new Dictionary<string, AsyncTask>();	// local file name is unique.

        /// <summary>
        /// Auto-reset, so each Set releases a single waiting worker; that worker drains the whole
        /// queue, so one signal can cover many queued tasks.
        /// </summary>
        public static AutoResetEvent taskAsyncEvent = new AutoResetEvent(false);

        public static void Start()
        {
            // Starts GlobalConfig.ServiceThreads foreground threads; with a count of zero nothing
            // ever processes the queue.
            for (int count = GlobalConfig.ServiceThreads, n = 0; n < count; n++)
            {
                new Thread(AsyncTaskHandlerThread) { Name = "AsyncTaskThread" + n }.Start();
            }

            // trigger event, async thread will work for this event
            taskAsyncEvent.Set();
        }

        public static void Stop()
        {
            // Wakes just one worker; a worker leaves its loop only when it next finds
            // GlobalConfig.IsRunning false.
            taskAsyncEvent.Set();       // notify task async thread exit.
        }

        private static void AddInProgressTask(AsyncTask asyncTask)
        {
            // Takes no lock itself; the worker loop performs the same duplicate-checked add inline
            // under the localFileNameListInTaskManager lock.
            if (!inProgressTaskList.ContainsKey(asyncTask.TaskId))
            {
                inProgressTaskList.Add(asyncTask.TaskId, asyncTask);
            }
            else
            {
                EventManager.WriteMessage(115, "ProcessAsyncTask", EventLevel.Error, asyncTask.LocalFileName + " already in progress task list." );

            }
        }

        // Add or update download information to progress task, return AsyncTask for generate AsyncTaskResult
        public static AsyncTask GetAndSetDownloadTask(string fileName, long offset, long length,
                                out  bool isOffsetRangeDownloaded, out bool isWholeFileDownloaded)
        {
            // Both out flags start false, so every early return of null reports the range as not
            // downloaded.
            AsyncTask task = null;
            isOffsetRangeDownloaded = false;
            isWholeFileDownloaded = false;

            try
            {
                lock (localFileNameListInTaskManager)
                {
                    // not in the task queue
                    if (!localFileNameListInTaskManager.ContainsKey(fileName.ToLower()))
                    {
                        return null;
                    }

                    // Lookups lowercase the name the same way AddTask keys it, so paths that
                    // differ only in case find the same task; the task is used after the lock is
                    // released.
                    task = localFileNameListInTaskManager[fileName.ToLower()];
                }

                if (task == null)
                {
                    return null;
                }

                // Set before any further check, so even a task that then returns null for the
                // Updated state is marked as accessed.
                task.LastAccessTime = DateTime.Now;

                // File already downloaded
                if (task.IsRangeAllocated(offset, length))
                {
                    // The whole requested range is already held, so the task is returned with both
                    // flags and no new blocks are requested.
                    isOffsetRangeDownloaded = true;
                    isWholeFileDownloaded = task.IsWholeFileDownloaded();
                    EventManager.WriteMessage(143, "GetAndSetDownloadTask", EventLevel.Debug, "Task exist, offset " + offset + ",length: " + length + " already downloaded." +
                        "FileName:" + fileName + " isWholeFileDownloaded:" + task.IsWholeFileDownloaded());

                    return task;
                }

                if (task.State == TaskState.Updated)
                {
                    // Returns null although a task exists, so the caller gets the same answer as
                    // for a file that isn't tracked.
                    return null;          // file updated on server, can't download from server
                }

                // add or update download offset and length
                int blocks = (int)Math.Ceiling((double)length / GlobalConfig.BlockSize);

                // Blocks are counted as ceiling(length / BlockSize): with BlockSize 4096, offset
                // 8192 and length 5000 this gives 2, requesting blocks that start at 8192 and
                // 12288. Starts follow the given offset, so an unaligned offset gives unaligned
                // starts, and length 0 adds none.
                for (int i = 0; i < blocks; i++)
                {
                    task.AddRequestDownloadBlock(offset + i * GlobalConfig.BlockSize);
                }

                EventManager.WriteMessage(160, "GetAndSetDownloadTask", EventLevel.Debug,
                    "Task exist,add download:" + offset + ",length: " + length + ",fileName:" + fileName + " to task queue.");
            }
            catch (Exception e)
            {
                // After an exception the out flags keep what was set so far and the task found, if
                // any, is still returned.
                EventManager.WriteMessage(112, "GetAndSetDownloadTask", EventLevel.Error, "Download offset " + offset + " length " + length +
                    " for file " + fileName + " failed with error:" + e.Message);
            }

            return task;
        }

        public static bool IsOffsetRangeDownloadedInCompletedTask(string fileName, long offset, long length, out bool isWholeFileDownloaded)
        {
            // Looks only in completedTaskList under its own lock; false means not found, range not
            // covered, or an exception that was logged.
            AsyncTask task = null;
            bool retValue = false;
            isWholeFileDownloaded = false;

            try
            {
                lock (completedTaskList)
                {
                    // already in the completed list
                    if (completedTaskList.ContainsKey(fileName.ToLower()))
                    {
                        task = completedTaskList[fileName.ToLower()];

                        if (task.IsRangeAllocated(offset, length))
                        {
                            retValue = true;
                            isWholeFileDownloaded = task.IsWholeFileDownloaded();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EventManager.WriteMessage(186, "IsOffsetRangeInCompletedTask", EventLevel.Error, "Download offset " + offset + " length " + length +
                    " for file " + fileName + " failed with error:" + e.Message);
            }

            return retValue;
        }

        public static bool AddTask(AsyncTask task)
        {
            // False means a duplicate file name or an exception; true means the task was queued
            // and a worker was signalled.
            bool retValue = false;

            try
            {
                // Checked and queued under the lock that workers dequeue under, as neither the
                // name list nor the queue is thread-safe.
                lock (localFileNameListInTaskManager)
                {
                    // already in the task queue
                    if (localFileNameListInTaskManager.ContainsKey(task.LocalFileName.ToLower()))
                    {
                        EventManager.WriteMessage(210, "AddTask", EventLevel.Debug, "file name " + task.LocalFileName + " already in task queue,skip it.");
                        return false;
                    }

                    waitingTaskQueue.Enqueue(task);
                    localFileNameListInTaskManager.Add(task.LocalFileName.ToLower(), task);
                }

                // Signalled after the lock is released, so the woken worker can take the lock at
                // once.
                taskAsyncEvent.Set();

                retValue = true;
            }
            catch (Exception e)
            {
                EventManager.WriteMessage(232, "AddTask", EventLevel.Error, "Add task failed,local file name:" + task.LocalFileName + " type:" + task.TaskType + " error:" + e.Message);
            }

            return retValue;
        }

        public static void ProcessTask(AsyncTask asyncTask)
        {
            // This version has no null check on the provider, unlike
            // UploadTaskManager.ProcessTask. Any exception goes up to the worker loop, and the
            // provider is released either way.
            using (CloudProvider provider = CloudBroker.GetProvider(asyncTask.SiteInfo))
            {
                // Runs synchronously on the worker thread; ProcessCompletedTask reads the task's
                // resulting state afterwards.
                provider.ProcessAsyncTask(asyncTask);
            }
        }

        /// <summary>
        /// Delete long time not accessed tasks from completed task list
        /// </summary>
        static void UpdateCompletedTasks()
        {
            // Keys are gathered first and removed after the loop, since removing from a Dictionary
            // while enumerating it throws. Example: with DeleteNoAccessTaskInMilliSeconds at
            // 600000, a task that is not Downloading and ended 11 minutes ago is dropped.
            try
            {
                List<string> deleteTaskList;

                lock (completedTaskList)
                {
                    deleteTaskList = new List<string>();

                    foreach (KeyValuePair<string, AsyncTask> q in completedTaskList)
                    {
                        TimeSpan endTime = DateTime.Now - q.Value.EndTime;

                        // Age is measured from EndTime, so lookups through
                        // IsOffsetRangeDownloadedInCompletedTask don't keep an entry alive;
                        // Downloading tasks stay whatever their age.
                        if (q.Value.State != TaskState.Downloading && endTime.TotalMilliseconds >= GlobalConfig.DeleteNoAccessTaskInMilliSeconds)
                        {
                            deleteTaskList.Add(q.Key);

                            EventManager.WriteMessage(255, "ProcessAsyncTask", EventLevel.Debug, "Remove task " + q.Value.TaskId + " from completedTaskList,Name:" + q.Value.LocalFileName);
                        }
                    }

                    foreach (string s in deleteTaskList)
                    {
                        completedTaskList.Remove(s);
                    }
                }

                
            }
            catch (Exception e)
            {
                EventManager.WriteMessage(269, "ProcessAsyncTask", EventLevel.Debug, "Remove completed task failed with error:" + e.Message);
            }
        }

        static void AsyncTaskHandlerThread()
        {
            // WaitAny returns the lowest signalled index, but the index is only compared with
            // WaitTimeout; the loop condition and the queue count decide everything else.
            WaitHandle[] waitHandles = new WaitHandle[] { taskAsyncEvent, GlobalConfig.StopEvent };

            while (GlobalConfig.IsRunning)
            {
                try
                {
                    // The same interval bounds the wait and triggers cleanup, so cleanup runs only
                    // after a full interval with no signal and steady traffic can postpone it.
                    int index = WaitHandle.WaitAny(waitHandles, GlobalConfig.DeleteNoAccessTaskInMilliSeconds);

                    if (index == WaitHandle.WaitTimeout)	// wait timeout, delete no access task in completed task list
                    {
                        UpdateCompletedTasks();
                    }

                    // Count is read without a lock, so another worker may empty the queue first;
                    // it is read again under the lock, and an empty queue gives no task.
                    while (waitingTaskQueue.Count > 0 && GlobalConfig.IsRunning)
                    {
                        // async task is processed from head
                        AsyncTask task = null;
                        // Dequeue and the in-progress insert happen in one critical section, so
                        // GetInProgressTask always finds a task that has left the queue and not
                        // yet completed.
                        lock (localFileNameListInTaskManager)
                        {
                            task = waitingTaskQueue.Count > 0 ? waitingTaskQueue.Dequeue() : null;

                            if (task != null)
                            {
                                // A task whose TaskId is already in progress is taken off the
                                // queue without being processed; continue moves on to the next
                                // queued item.
                                if (!inProgressTaskList.ContainsKey(task.TaskId))
                                {
                                    inProgressTaskList.Add(task.TaskId, task);
                                }
                                else
                                {
                                    EventManager.WriteMessage(115, "ProcessAsyncTask", EventLevel.Error, task.LocalFileName + " already in progress task list.");
                                    continue;
                                }
                            }
                        }
                        
                        // Null when another worker emptied the queue between the unlocked count
                        // check and this lock.
                        if (task != null)
                        {
                            try
                            {
                                ProcessTask(task);
                            }
                            catch (Exception e)
                            {
                                // A task that can't be processed ends as failed, so it still
                                // leaves the in-progress list and its file can be queued again.
                                task.LastError = e.Message;
                                task.State = TaskState.Failed;
                                task.RaiseTaskCompletedEvent();
                                EventManager.WriteMessage(180, "ProcessAsyncTask", EventLevel.Error, "Process async task failed with error:" + e.Message);
                            }
                            // Called whether processing succeeded or threw; ProcessCompletedTask
                            // itself decides whether the task is finished.
                            ProcessCompletedTask(task);
                        }

                    }
                }
                catch (Exception e)
                {
                    EventManager.WriteMessage(180, "ProcessAsyncTask", EventLevel.Error, "Process async task failed with error:" + e.Message);
                }
            }

            EventManager.WriteMessage(187, "ProcessAsyncTask", EventLevel.Debug, "Process async task manager for thread " +
                Thread.CurrentThread.Name + " exited.");
        }

        public static AsyncTask GetInProgressTask(string taskId)
        {
            // The lock that the workers hold while they add and remove in-progress tasks.
            lock (localFileNameListInTaskManager)
            {
                // Null both for a task still waiting in the queue and for one already moved to the
                // completed list.
                if (inProgressTaskList.ContainsKey(taskId))
                {
                    return inProgressTaskList[taskId];
                }
                else
                {
                    return null;
                }
            }
        }

        public static void DeleteOldTransactionLogFile()
        {
            // Keeps at most MaxTransactionLogFiles files: names that don't parse as yyyy-MM-dd are
            // deleted outright, then the oldest dated files go until the count fits. Example:
            // limit 5 and 7 files, one with a bad name: it is deleted (count 1), then 7 - 1 = 6 >
            // 5 removes index 0, the oldest, and 7 - 2 = 5 stops the loop.
            try
            {
                string folder = GlobalConfig.TransactionLogFolder;
                string[] files = System.IO.Directory.GetFiles(folder);

                int filesToBeDeleted = 0;      // if the file name isn't datetime format, delete it.

                int maxLogFiles = GlobalConfig.MaxTransactionLogFiles;

                if (files.Length < maxLogFiles)	// else nothing to do.
                {
                    // Fewer files than the limit means nothing to do; at exactly the limit only
                    // badly named files are removed.
                    return;
                }
                // filenames is sorted by DateTime
                SortedList list = new SortedList();

                foreach (string file in files)
                {
                    string name = Path.GetFileNameWithoutExtension(file);

                    try
                    {
                        DateTime logDate = DateTime.ParseExact(name, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        // SortedList keeps DateTime keys ascending, so GetByIndex(0) is the oldest
                        // log. Two files with the same date and different extensions give a
                        // duplicate key, which throws into the catch below and deletes the second
                        // file.
                        list.Add(logDate, file);
                    }
                    // file name isn't dataTime format.
                    catch
                    {
                        // bad case, wrong name, delete it now.
                        //
                        System.IO.File.Delete(file);
                        EventManager.WriteMessage(264, "DeleteOldTransactionLogFile", EventLevel.Info, "Delete completed log file:" + file);
                        filesToBeDeleted++;
                    }
                }

                // After all file delete, if the file numbers are bigger than MaxLogFile，delete the oldest files
                //
                {
                    // i indexes the sorted list, while filesToBeDeleted counts every removal
                    // including badly named files.
                    for (int i = 0; files.Length - filesToBeDeleted > maxLogFiles; i++)
                    {
                        string fileToBeDeleted = (string)list.GetByIndex(i);
                        System.IO.File.Delete(fileToBeDeleted);
                        EventManager.WriteMessage(278, "DeleteOldTransactionLogFile", EventLevel.Info, "Delete completed log file:" + fileToBeDeleted);
                        filesToBeDeleted++;
                    }
                }
            }
            catch (Exception e)
            {
                EventManager.WriteMessage(370, "DeleteOldTransactionLogFile", EventLevel.Error, "Delete old transaction log file failed with error " + e.Message);
            }
        }

        public static void ProcessCompletedTask(AsyncTask asyncTask)
        {
            string fileName = string.Empty;

            try
            {
                // A task that isn't finished stays in both the in-progress and the name lists, so
                // its file can't be added again until it completes.
                if (!asyncTask.IsTaskCompleted)
                {
                    return;
                }

                lock (TaskManager.localFileNameListInTaskManager)
                {
                    // remove from inprogress task list
                    if (TaskManager.inProgressTaskList.ContainsKey(asyncTask.TaskId))
                    {
                        TaskManager.inProgressTaskList.Remove(asyncTask.TaskId);

                        // Error-state tasks leave the in-progress list without entering
                        // completedTaskList; any other state, including Failed from the worker
                        // catch, replaces the entry for the same file.
                        if (asyncTask.State != TaskState.Error)
                        {
                            if (completedTaskList.ContainsKey(asyncTask.LocalFileName.ToLower()))
                            {
                                completedTaskList.Remove(asyncTask.LocalFileName.ToLower());
                            }

                            TaskManager.completedTaskList.Add(asyncTask.LocalFileName.ToLower(), asyncTask);
                        }
                    }

                    // remove from local file name list
                    if (TaskManager.localFileNameListInTaskManager.ContainsKey(asyncTask.LocalFileName.ToLower()))
                    {
                        TaskManager.localFileNameListInTaskManager.Remove(asyncTask.LocalFileName.ToLower());
                    }
                }

                // The log name comes from the current time through GlobalConfig; when that file
                // doesn't exist yet a new log is starting, so old logs are pruned first.
                fileName = GlobalConfig.GetTransactionLogFileName(DateTime.Now);

                EventManager.WriteMessage(441, "inProgressTaskList", EventLevel.Verbose, "Delete completed async task " + asyncTask.TaskId + ",file:" + asyncTask.LocalFileName);

                // don't call this function under lock, it calls Directory.GetFiles.
                // old files are checked when a new transaction log file is started
                if (!System.IO.File.Exists(fileName))
                {
                    DeleteOldTransactionLogFile();
                }

                // The completedTaskList lock here makes appends from all workers one at a time, so
                // lines from different tasks don't interleave.
                lock (TaskManager.completedTaskList)
                {
                    // Add summary information for this task to the transaction log
                    System.IO.File.AppendAllText(fileName, MessageEncoder.EncodeAsyncTaskToString(asyncTask, true) + Environment.NewLine);
                }
            }
            catch (Exception e)
            {
                EventManager.WriteMessage(453, "ProcessCompletedTask", EventLevel.Error, "ProcessCompletedTask async task failed with error:" + e.Message);
            }
        }
    }
}
