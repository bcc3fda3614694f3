/*
 * Base class for cloud providers: a subclass supplies the four storage calls, and this class runs
 * whole tasks on top of them. ProcessAsyncTask dispatches by task type to a block-by-block upload,
 * a block-by-block download through the cache folder, or a delete. It reports the task's status to
 * MessageServer before and after the work, then raises the task's completed event. GetDirFileList
 * maps a local folder to its cloud path through CloudUtil and lists that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZalvaVia.GlobalObjects;
using ZalvaVia.MessageManager;

namespace ZalvaVia.Provider
{
    /// <summary>
    /// The project's side of a cloud: it maps local paths to the site's cloud paths and runs
    /// tasks. A provider for one cloud only supplies the storage calls.
    /// </summary>
    public abstract class CloudProvider : IDisposable
    {
        protected SiteInfo siteInfo;

        protected CloudProvider(SiteInfo siteInfo)
        {
            this.siteInfo = siteInfo;
        }

        /// <summary>
        /// Lists the files and folders of a cloud folder; a missing folder lists as empty.
        /// </summary>
        protected abstract void ListFolder(string cloudPath, List<FileEntry> files, List<FileEntry> folders);
        /// <summary>
        /// Writes count bytes at offset of a cloud file; offset 0 starts the file anew.
        /// </summary>
        protected abstract void WriteBlock(string cloudPath, long offset, byte[] buffer, int count);
        /// <summary>
        /// Download writes exactly the returned number of buffer bytes at the block's offset.
        /// </summary>
        protected abstract int ReadBlock(string cloudPath, long offset, byte[] buffer);
        /// <summary>
        /// Deletes a cloud file, or a cloud folder when the path ends with '/'.
        /// </summary>
        protected abstract void DeleteEntry(string cloudPath);

        /// <summary>
        /// Does nothing here. Subclasses may override it, and TestRemotePath disposes each provider
        /// it creates through using.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Lists the cloud folder that localPath maps to. Files are keyed by lower-case name.
        /// </summary>
        public bool GetDirFileList(string localPath, bool includeFolders, ref string cloudPath, ref Dictionary<string, FileEntry> files,
            ref List<FileEntry> fileArray, ref List<FileEntry> folderArray)
        {
            try
            {
                string bucketId;
                // cloudPath is assigned even when mapping fails, so the error message in the catch
                // can use it.
                if (!CloudUtil.GetMappingInfo(siteInfo, localPath, out bucketId, out cloudPath))
                {
                    EventManager.WriteMessage(50, "GetDirFileList", EventLevel.Error, localPath + " is not under site " + siteInfo.SiteName);
                    return false;
                }
                fileArray = new List<FileEntry>();
                folderArray = new List<FileEntry>();
                // When folders are not wanted they go into a throwaway list, which leaves
                // folderArray empty.
                ListFolder(cloudPath, fileArray, includeFolders ? folderArray : new List<FileEntry>());
                files = new Dictionary<string, FileEntry>();
                foreach (FileEntry file in fileArray)
                {
                    // Names that differ only in case share one key, so the later entry wins.
                    files[file.FileName.ToLower()] = file;
                }
                return true;
            }
            catch (Exception e)
            {
                EventManager.WriteMessage(64, "GetDirFileList", EventLevel.Error, "List " + cloudPath + " of site " + siteInfo.SiteName + " failed with error:" + e.Message);
                return false;
            }
        }

        public void ProcessAsyncTask(AsyncTask task)
        {
            // Transfer rate and elapsed time are measured from this point, not from when the task
            // was created.
            task.StartTime = task.EndTime = DateTime.Now;
            // The first report, made before any work, shows the task as in progress.
            MessageServer.AddInProgressTaskStatus(task);
            try
            {
                switch (task.TaskType)
                {
                    case TaskType.Upload:
                        Upload(task);
                        break;
                    case TaskType.Download:
                        Download(task);
                        break;
                    case TaskType.Delete:
                        DeleteEntry(task.RemoteFileName);
                        break;
                    default:
                        // Versioning tasks reach this case and end as Failed.
                        throw new NotSupportedException(task.TaskType + " tasks are not supported.");
                }
                // Percent is forced to 100 because SetProgress measures against FileSize. An
                // upload from a nonzero StartOffset never reaches 100 that way, and a delete never
                // reports progress at all.
                task.Percent = 100;
                task.State = TaskState.Succeeded;
            }
            catch (Exception e)
            {
                task.LastError = e.Message;
                task.State = TaskState.Failed;
                EventManager.WriteMessage(96, "ProcessAsyncTask", EventLevel.Error, task.TaskType + " " + task.LocalFileName + " failed with error:" + e.Message);
            }
            task.EndTime = DateTime.Now;
            MessageServer.AddInProgressTaskStatus(task);
            // Handlers run only after the final status has been reported.
            task.RaiseTaskCompletedEvent();
        }

        void Upload(AsyncTask task)
        {
            byte[] buffer = new byte[GlobalConfig.BlockSize];
            // FileShare.ReadWrite lets the upload read a file that other processes still hold open
            // for writing.
            using (FileStream local = new FileStream(task.LocalFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The cloud file is written at the same offsets as the local one, so with
                // StartOffset 0 the first WriteBlock starts the cloud file anew.
                long offset = local.Position = task.StartOffset;
                int count;
                do
                {
                    // A short read ends the loop. A 2.5 MiB file with 1 MiB blocks gives reads of
                    // 1048576, 1048576 and 524288 bytes. An exact 2 MiB file ends with a 0-byte
                    // WriteBlock at 2,097,152.
                    count = local.Read(buffer, 0, buffer.Length);
                    WriteBlock(task.RemoteFileName, offset, buffer, count);
                    offset += count;
                    SetProgress(task, count);
                }
                while (count == buffer.Length);
            }
        }

        void Download(AsyncTask task)
        {
            task.State = TaskState.Downloading;
            byte[] buffer = new byte[GlobalConfig.BlockSize];
            // Naming the cache file by TaskId keeps two downloads of the same file apart.
            // FileMode.Create empties any earlier file of that name.
            string cachedFile = Path.Combine(GlobalConfig.CachedFilesFolder, task.TaskId);
            using (FileStream local = new FileStream(cachedFile, FileMode.Create, FileAccess.Write))
            {
                while (!task.IsWholeFileDownloaded())
                {
                    // Blocks a reader requested are fetched first. Each block is written at its
                    // own offset, so the cache file may fill out of order.
                    long block = task.NextDownloadBlock();
                    int count = ReadBlock(task.RemoteFileName, block, buffer);
                    local.Position = block;
                    local.Write(buffer, 0, count);
                    task.SetBlockDownloaded(block);
                    SetProgress(task, count);
                }
            }
            // File.Move throws when the target exists, so the old file is deleted first; deleting
            // a missing file does nothing.
            File.Delete(task.LocalFileName);
            File.Move(cachedFile, task.LocalFileName);
        }

        static void SetProgress(AsyncTask task, int count)
        {
            task.TransferredSize += count;
            task.EndTime = DateTime.Now;
            // Elapsed time is clamped to at least 1 ms to avoid dividing by zero. For example,
            // 3,145,728 bytes in 2 seconds gives 1,572,864 bytes per second.
            task.TransferRate = (long)(task.TransferredSize / Math.Max(0.001, (task.EndTime - task.StartTime).TotalSeconds));
            // For example, 524,288 of 2,097,152 bytes gives 25. An empty file reports 100.
            task.Percent = task.FileSize > 0 ? (int)(task.TransferredSize * 100 / task.FileSize) : 100;
        }
    }
}
