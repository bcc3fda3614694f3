/*
 * Tracks one transfer and, for a download, which fixed-size blocks have arrived and which ones a
 * reader is waiting for. A provider's download loop calls NextDownloadBlock, writes that block and
 * calls SetBlockDownloaded until IsWholeFileDownloaded holds. Other threads can call
 * AddRequestDownloadBlock and IsRangeAllocated on the same task. A single lock on downloadedBlocks
 * guards both block collections. After the provider sets the final state it calls
 * RaiseTaskCompletedEvent, which notifies handlers one time only.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZalvaVia.GlobalObjects
{
    /// <summary>
    /// One upload, download or delete of one file. A download is split into blocks of
    /// GlobalConfig.BlockSize; blocks that a reader asks for are fetched first.
    /// </summary>
    public class AsyncTask
    {
        public class TaskStatusChangedEventArgs : EventArgs
        {
            public AsyncTask Task { get; private set; }

            public TaskStatusChangedEventArgs(AsyncTask task)
            {
                Task = task;
            }
        }

        /// <summary>
        /// Raised once, when the task has ended.
        /// </summary>
        public event EventHandler<TaskStatusChangedEventArgs> TaskCompletedEvent;

        /// <summary>
        /// Start offsets of blocks waiting to be fetched ahead of the rest, with the oldest request
        /// first. An offset leaves this list when SetBlockDownloaded records it.
        /// </summary>
        List<long> requestedBlocks = new List<long>();
        /// <summary>
        /// Start offsets of the blocks already written. This set is also the lock object for both
        /// collections, so every access to either one goes through lock (downloadedBlocks).
        /// </summary>
        HashSet<long> downloadedBlocks = new HashSet<long>();

        public AsyncTask(TaskType taskType, SiteInfo siteInfo, string localFileName, string remoteFileName, long fileSize,
            DateTime fileTime, FileAttributes fileAttributes, long startOffset, string userName, string processName)
        {
            TaskId = Guid.NewGuid().ToString();
            TaskType = taskType;
            SiteInfo = siteInfo;
            LocalFileName = localFileName;
            RemoteFileName = remoteFileName;
            FileSize = fileSize;
            StartOffset = startOffset;
            UserName = userName;
            ProcessName = processName;
            // The three times start out equal, so the elapsed time is zero until the first
            // progress update.
            StartTime = EndTime = LastAccessTime = DateTime.Now;
            Info = taskType + " " + remoteFileName;
            LastError = string.Empty;
        }

        /// <summary>
        /// The internal setter lets MessageEncoder restore the identifier from a decoded line in
        /// place of the new GUID made by the constructor.
        /// </summary>
        public string TaskId { get; internal set; }
        public TaskType TaskType { get; private set; }
        public SiteInfo SiteInfo { get; private set; }
        public string LocalFileName { get; private set; }
        public string RemoteFileName { get; private set; }
        public long FileSize { get; private set; }
        public long StartOffset { get; private set; }
        public long TransferredSize { get; set; }
        public TaskState State { get; set; }
        public string LastError { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>
        /// The time of the task's last progress, and its end once it has completed.
        /// </summary>
        public DateTime EndTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        /// <summary>
        /// Bytes per second.
        /// </summary>
        public long TransferRate { get; set; }
        public int Percent { get; set; }
        public string Info { get; set; }
        public string UserName { get; private set; }
        public string ProcessName { get; private set; }

        public bool IsTaskCompleted
        {
            // Error has the same value as Failed, so an Error task also counts as completed.
            get { return State == TaskState.Succeeded || State == TaskState.Failed; }
        }

        public void AddRequestDownloadBlock(long offset)
        {
            // Rounds the offset down to the start of its block. With BlockSize 1048576, offset
            // 3,000,000 divides to 2, giving block 2,097,152.
            long block = offset / GlobalConfig.BlockSize * GlobalConfig.BlockSize;
            lock (downloadedBlocks)
            {
                // Skips blocks that are already downloaded or already queued, so a block appears
                // in the queue at most once.
                if (!downloadedBlocks.Contains(block) && !requestedBlocks.Contains(block))
                {
                    requestedBlocks.Add(block);
                }
            }
        }

        public bool IsRangeAllocated(long offset, long length)
        {
            lock (downloadedBlocks)
            {
                // Walks every block the range touches. For offset 1,000,000 and length 200,000 it
                // checks blocks 0 and 1,048,576, then stops at 2,097,152 because that is not below
                // 1,200,000.
                for (long block = offset / GlobalConfig.BlockSize * GlobalConfig.BlockSize; block < offset + length; block += GlobalConfig.BlockSize)
                {
                    if (!downloadedBlocks.Contains(block))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool IsWholeFileDownloaded()
        {
            // With FileSize 0 the loop checks no block, so an empty file counts as fully
            // downloaded at once.
            return IsRangeAllocated(0, FileSize);
        }

        /// <summary>
        /// The first block asked for and not yet downloaded, else the first missing block.
        /// </summary>
        internal long NextDownloadBlock()
        {
            lock (downloadedBlocks)
            {
                // Requested blocks take priority, in the order they were asked for.
                if (requestedBlocks.Count > 0)
                {
                    return requestedBlocks[0];
                }
                long block = 0;
                // Otherwise it returns the lowest block not yet downloaded. With blocks 0 and
                // 1,048,576 done, it returns 2,097,152.
                while (downloadedBlocks.Contains(block))
                {
                    block += GlobalConfig.BlockSize;
                }
                return block;
            }
        }

        internal void SetBlockDownloaded(long block)
        {
            lock (downloadedBlocks)
            {
                downloadedBlocks.Add(block);
                // Removing a block that was never requested leaves the list unchanged.
                requestedBlocks.Remove(block);
            }
        }

        internal void RaiseTaskCompletedEvent()
        {
            EventHandler<TaskStatusChangedEventArgs> handler = TaskCompletedEvent;
            // Clearing the event before invoking it means a second call finds no handler, so
            // handlers run only once.
            TaskCompletedEvent = null;
            if (handler != null)
            {
                handler(this, new TaskStatusChangedEventArgs(this));
            }
        }
    }
}
