/*
 * Shows transfer tasks in two tabs: live rows for tasks still running, and completed tasks read
 * back from a transaction log file for the picked date. One shared instance is created by the
 * static initializer, and the static entry points forward task updates and show or hide requests
 * to it, marshaling onto the form's thread with Invoke where needed. Each running-task row is
 * keyed by TaskId, created on first sight and rewritten on each update, and pruned once its task's
 * EndTime is older than a configured age. The completed list is rebuilt by ReLoadCompletedTasks
 * from the fields currentPage and searchText, which the toolbar, tab and date handlers set before
 * each call; currentLogIndex also feeds the ID column.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using ZalvaVia.Provider;
using ZalvaVia.GlobalObjects;

namespace ZalvaVia.Tasks
{
    public partial class TaskForm : Form
    {
        /// <summary>
        /// Signature used to re-invoke the task-row methods on the list view's thread when they are
        /// called from another thread.
        /// </summary>
        public delegate void ShowTaskStatusDlgt(AsyncTask task);

        public enum ActionName { STOP = 0, RESUME = 1, INFO = 2, CLEAR = 3 };
        /// <summary>
        /// Column headers and widths for the completed list; GetTaskViewItem fills cells by
        /// position, so this entry order must match its indices, ID at 0 through State at 11.
        /// </summary>
        private static readonly Dictionary<string, int> CompletedItems = new Dictionary<string, int>
            {
                { "ID", 50 },
                { "Type", 100 },
                { "Transferred Range", 70 },
                { "StartTime", 80 },
                { "EndTime", 80 },
                { "FileSize", 50 },   
                { "Speed", 100 },
                { "LocalName", 240 },
                { "RemoteName", 240 },
                { "UserName", 100 },
                { "ProcessName", 100 },  
                { "State", 80 }
            };

        /// <summary>
        /// Column headers and widths for the running list; UpdateInProgressTaskItem writes
        /// SubItems[0] to [8] by position in this same order, Name first and ProcessName last.
        /// </summary>
        public static readonly Dictionary<string, int> InProgressItems = new Dictionary<string, int>
            {
                { "Name", 340 },
                { "Transferred Range", 150 },
                { "Progress", 80 },
                { "StartTime", 80 },
                { "Elapsed/Remain", 80 },
                { "Transferred/Remain", 150 },
                { "Speed", 100 },
                { "UserName", 100 },
                { "ProcessName", 100 }
            };
        /// <summary>
        /// Index of the next log line to read; after a line is read it is one past it, so
        /// GetTaskViewItem shows the record's 1-based line number as its ID.
        /// </summary>
        private int currentLogIndex = 0;
        /// <summary>
        /// 1-based page of the completed log, N lines per page where N is
        /// GlobalConfig.MaxTaskRecords; 0 means no page is picked, which ReLoadCompletedTasks
        /// treats as search mode when searchText is set and as the last page otherwise.
        /// </summary>
        private int currentPage;

        /// <summary>
        /// Empty means page mode; IsMatch may replace the typed text with its regex form.
        /// </summary>
        private string searchText = string.Empty;

        /// <summary>
        /// Without '*' the text is a case-insensitive substring test; with '*' it becomes an
        /// anchored wildcard regex, so "report*" turns into "^report.*$" and '?' stands for one
        /// character.
        /// </summary>
        private bool IsMatch(string s)
        {
            string regex = searchText;
            if (regex.IndexOf("*") < 0)
            {
                if (s.ToLower().IndexOf(regex.ToLower()) >= 0)
                {
                    return true;
                }
                return false;
            }
            // The converted pattern is stored back in searchText and starts with "^", so later
            // lines skip the conversion; typed text that already starts with "^" is used as a
            // regex unchanged.
            if (!searchText.StartsWith("^"))
            {
                searchText = "^" + Regex.Escape(searchText).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            }
            // Lowering both the pattern and the input makes the regex match ignore case.
            return new Regex(searchText.ToLower()).IsMatch(s.ToLower());
        }

        public TaskForm()
        {
            InitializeComponent();
            // Mono sizes a tool-strip text box to its text, which leaves the empty search box
            // without width; it keeps the designer's width this way.
            toolStripTextBox_CompletedTaskSearch.TextBox.MinimumSize = new Size(100, 0);

            // Columns must exist before any row is added, because rows are sized from
            // Columns.Count.
            ResetInProgressTaskView();
            ResetCompletedTaskView();

            // With currentPage still 0 and no search text this loads the last page of the log for
            // the picker's starting date.
            ReLoadCompletedTasks();
        }

        ~TaskForm()
        {

        }

        /// <summary>
        /// Built by the static initializer before any static member runs, so the constructor,
        /// including its log read, runs on whichever thread first touches TaskForm.
        /// </summary>
        static TaskForm taskForm = new TaskForm();
        /// <summary>
        /// Entry point for status pushes from any thread; UpdateInProgressTaskView handles the
        /// thread switch.
        /// </summary>
        public static void DisplayTaskStatus(AsyncTask task)
        {          
            taskForm.UpdateInProgressTaskView(task);
        }

        public static void DisplayTaskView()
        {
            // Reading Handle ties the form to the calling thread, the tray's, where MessageServer
            // changes the lists, so ShowTaskForm marshals ShowDialog back to it. ShowDialog blocks
            // until the form closes, so it is started from a pool task to keep the caller free.
            IntPtr handle = taskForm.Handle;
            Task.Factory.StartNew(() => { ShowTaskForm(); });         
        }

        public delegate void ShowTaskFormDlgt();
        /// <summary>
        /// When called from the pool task this re-enters itself on the form's thread; Invoke waits,
        /// so the pool thread stays blocked until ShowDialog returns.
        /// </summary>
        private static void ShowTaskForm()
        {
            if (taskForm.InvokeRequired)
            {
                taskForm.Invoke(new ShowTaskFormDlgt(ShowTaskForm));
                return;
            }           

            // ShowDialog throws on a form that is already visible, so a second request only brings
            // the open form to the front.
            if (!taskForm.Visible)
            {
                taskForm.ShowDialog(); 
            }
            else
            {
                taskForm.Activate();
            }
        }

        public delegate void HideTaskFormDlgt(bool checkInprogressItemEmpty);
        /// <summary>
        /// With checkInProgressIsEmpty true the form stays open while any running task row remains.
        /// </summary>
        public static void HideTaskForm(bool checkInProgressIsEmpty)
        {
            if (taskForm.InvokeRequired)
            {
                taskForm.Invoke(new HideTaskFormDlgt(HideTaskForm), new object[] { checkInProgressIsEmpty });
                return;
            }         
            
            if (!taskForm.Visible) return;

            if (checkInProgressIsEmpty)
            {
                if (taskForm.listView_InProgressTask.Items.Count > 0) return;
            }

            taskForm.Hide();
        }

        private string FormatDateTime(DateTime dateTime)
        {
            return dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
        }


    private void listView_CompletedTask_Scroll(object sender, ScrollEventArgs e)
    {
    }

        private void clearMessageToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Embedded controls are looked up by column and row index, so they are removed before the
        /// rows that locate them are cleared.
        /// </summary>
        private void clearTasksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < listView_InProgressTask.Items.Count; i++)
            {
                ProgressBar progressBar = listView_InProgressTask.GetEmbeddedControl(2, i) as ProgressBar;
                Button actionButton = listView_InProgressTask.GetEmbeddedControl(7, i) as Button;
                listView_InProgressTask.RemoveEmbeddedControl(progressBar);
                listView_InProgressTask.RemoveEmbeddedControl(actionButton);
            }
            listView_InProgressTask.Items.Clear();
        }

        private void TaskForm_Activated(object sender, EventArgs e)
        {
            // Each activation restores the window from minimized or maximized.
            WindowState = FormWindowState.Normal;
        }

        private void tabControl_TaskViewer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 1 is the Completed Tasks tab, the second page added; entering it drops any
            // search and shows page 1.
            if (tabControl_TaskViewer.SelectedIndex == 1)
            {
                searchText = string.Empty;
                currentPage = 1;
                ReLoadCompletedTasks();
            }
        }

        private void dateTimePicker_CompletedTask_ValueChanged(object sender, EventArgs e)
        {
              // A new date selects a different log file, so paging restarts at page 1.
              searchText = string.Empty;
            currentPage = 1;
            ReLoadCompletedTasks();
        }

        private void toolStripButton_CompletedTaskFirst_Click(object sender, EventArgs e)
        {
            searchText = string.Empty;
            currentPage = 1;
            ReLoadCompletedTasks();
        }

        private void toolStripButton_CompletedTaskPrevious_Click(object sender, EventArgs e)
        {
            // Page 1 stays page 1.
            if (currentPage > 1)
            {
                currentPage--;
            }
            searchText = string.Empty;
            ReLoadCompletedTasks();
        }

        private void toolStripButton_CompletedTaskNext_Click(object sender, EventArgs e)
        {
            searchText = string.Empty;
            currentPage++;

            ReLoadCompletedTasks();
        }

        private void toolStripButton_CompletedTaskLast_Click(object sender, EventArgs e)
        {
            searchText = string.Empty;
            // Page 0 with no search text matches nothing on the first pass, which makes the
            // end-of-log rewind load the last block.
            currentPage =0;
            ReLoadCompletedTasks();
        }

        private void toolStripButton_CompletedTaskSearch_Click(object sender, EventArgs e)
        {
            searchText = toolStripTextBox_CompletedTaskSearch.Text;
            // Blank text starts no search.
            if (searchText.Trim().Length == 0) return;
            // Page 0 turns on search mode, which scans from the first line and keeps up to N
            // matching lines.
            currentPage =0;
            ReLoadCompletedTasks();
        }

        public void ResetCompletedTaskView()
        {
            listView_CompletedTask.Clear();
            foreach (string key in CompletedItems.Keys)
            {
                listView_CompletedTask.Columns.Add(key, CompletedItems[key], HorizontalAlignment.Left);
            }
        }

        public void ResetInProgressTaskView()
        {
            listView_InProgressTask.Clear();
            foreach (string key in InProgressItems.Keys)
            {
                listView_InProgressTask.Columns.Add(key, InProgressItems[key], HorizontalAlignment.Left);
            }
        }  

        /// <summary>
        /// Walks every row: rows whose task is stale are removed, and the row whose TaskId matches
        /// task gets the new task as its Tag and all its cells rewritten; a null task only prunes.
        /// </summary>
        private void UpdateInProgressTaskItem(AsyncTask task)
        {
            try
            {
                if (listView_InProgressTask.InvokeRequired)
                {
                    listView_InProgressTask.Invoke(new ShowTaskStatusDlgt(UpdateInProgressTaskItem), new object[] { task });
                }
                else
                {                    
                    lock (listView_InProgressTask)
                    {
                        for (int i = 0; i < listView_InProgressTask.Items.Count; i++)
                        {
                            ListViewItem viewItem = listView_InProgressTask.Items[i];
                            AsyncTask asyncTask = viewItem.Tag as AsyncTask;
                            // Rows are removed when their task's EndTime is more than
                            // DeleteNoAccessTaskInMilliSeconds in the past.
                            TimeSpan timeSpan = DateTime.Now - asyncTask.EndTime;
                            if (timeSpan.TotalMilliseconds > GlobalConfig.DeleteNoAccessTaskInMilliSeconds)
                            {                           
                                listView_InProgressTask.Items.RemoveByKey(asyncTask.TaskId);
                                // Removal shifts later rows down one place, so the index steps
                                // back to visit the row that moved into slot i.
                                i--;
                                EventManager.WriteMessage(68, "UpdateInProgessTaskItem", EventLevel.Information, "Remove in progress task list view item:" + asyncTask.LocalFileName + ",percet:" + asyncTask.Percent + ",transfer:" + asyncTask.TransferredSize + ",State:" + asyncTask.State);
                            }
                            else if (task != null && asyncTask.TaskId.Equals(task.TaskId))
                            {
                                viewItem.Tag = task;
                                long transferredOffset = task.TransferredSize;

                                viewItem.SubItems[0].Text = task.TaskType + " " + task.LocalFileName;
                                // Shows the byte range covered so far, e.g. StartOffset 1000 with
                                // 500 transferred gives "1000-1500".
                                viewItem.SubItems[1].Text = task.StartOffset + "-" + (task.StartOffset + task.TransferredSize);
                                viewItem.SubItems[3].Text = task.StartTime.ToLongTimeString();

                                // Elapsed time from start to last update, built from the TimeSpan
                                // parts: 3725 s reads "1h:2m:5s".
                                TimeSpan total = task.EndTime.Subtract(task.StartTime);
                                string elapseTime = total.Seconds + "s";
                                if (total.Minutes > 0)
                                {
                                    elapseTime = total.Minutes + "m:" + elapseTime;
                                }
                                if (total.Hours > 0)
                                {
                                    elapseTime = total.Hours + "h:" + elapseTime;
                                }

                                string remainTime = "";
                                // don't display 0,caculation error after completion, nor a time
                                // before any transfer rate is measured.
                                if (transferredOffset < task.FileSize && task.TransferRate > 0)
                                {
                                    // Remaining bytes over the rate: 8,000,000 left at 100,000 per
                                    // second is 80 s, so hours 0, mins 1 and 80 - 60 = 20 give "/
                                    // 1m:20s".
                                    int remainSeconds = (int)((task.FileSize - transferredOffset) / task.TransferRate);
                                    int hours = remainSeconds / 3600;
                                    if (hours > 0)
                                    {
                                        remainTime = hours + "h:";
                                    }
                                    int mins = (remainSeconds - hours * 3600) / 60;
                                    if (mins > 0)
                                    {
                                        remainTime = remainTime + mins + "m:";
                                    }
                                    remainTime = "/ " + remainTime + (remainSeconds - remainSeconds / 60 * 60) + "s";
                                }

                                viewItem.SubItems[4].Text = elapseTime + remainTime;
                                // Group-separated whole bytes, e.g. "2,000,000/8,000,000" for done
                                // and left in an en-US culture; the left part is dropped once the
                                // file is complete.
                                string progressText = string.Format("{0:n0}", transferredOffset);
                                if (transferredOffset < task.FileSize)
                                {
                                    progressText = progressText + string.Format("/{0:n0}", task.FileSize - transferredOffset);
                                }
                                viewItem.SubItems[5].Text = progressText;

                                // Picks the largest unit whose value is at least 1: 1,572,864
                                // gives "1.50MB/s", 512,000 gives "500.00KB/s" and 512 gives
                                // "512.00B/s".
                                double speed = task.TransferRate;
                                double tmp = speed / 1024d / 1024d;
                                string speedText = string.Format("{0:0.00}MB/s", tmp);

                                if (tmp < 1d)
                                {
                                    tmp = speed / 1024d;
                                    speedText = string.Format("{0:0.00}KB/s", tmp);
                                    if (tmp < 1d)
                                    {
                                        tmp = speed;
                                        speedText = string.Format("{0:0.00}B/s", tmp);
                                    }
                                }
                                viewItem.SubItems[6].Text = speedText;

                                viewItem.SubItems[7].Text = task.UserName;
                                viewItem.SubItems[8].Text = task.ProcessName;

                                viewItem.SubItems[2].Text = task.Percent + "%";                                                         

                            } //asyncTask.TaskId task                         
                        } //for
                    } //lock
                } //else InvokeRequired
            }
            catch (Exception ex)
            {
                EventManager.WriteMessage(177, "UpdateInProgessTaskItem", EventLevel.Error, "Update in progress task list view failed with error:" + ex.Message);
            }
        }

        /// <summary>
        /// Adds a row on the first update for a TaskId, then fills it in the same call; a null task
        /// skips the add and only prunes stale rows.
        /// </summary>
        public void UpdateInProgressTaskView(AsyncTask task)
        {
            try
            {
                if (listView_InProgressTask.InvokeRequired)
                {
                    listView_InProgressTask.Invoke(new ShowTaskStatusDlgt(UpdateInProgressTaskView), new object[] { task });
                }
                else
                {
                    if (task != null && listView_InProgressTask.Items.ContainsKey(task.TaskId) == false)
                    {
                        AddItemToInprogressTaskView(task);
                    }
                    UpdateInProgressTaskItem(task);
 
                }
            }
            catch (Exception ex)
            {
                EventManager.WriteMessage(228, "UpdateStatus", EventLevel.Error, "Update status failed with error:" + ex.Message);
            }
        }

        /// <summary>
        /// The TaskId check under the lock keeps one row per task even if adds arrive twice.
        /// </summary>
        private void AddItemToInprogressTaskView(AsyncTask asyncTask)
        {
            if (listView_InProgressTask.InvokeRequired)
            {
                listView_InProgressTask.Invoke(new ShowTaskStatusDlgt(AddItemToInprogressTaskView), new object[] { asyncTask });
                return;     
            }
            
            try
            {
                lock (listView_InProgressTask)
                {
                    if (listView_InProgressTask.Items.ContainsKey(asyncTask.TaskId))
                    {
                        return;
                    }

                    // One cell per column, so the indexed writes in UpdateInProgressTaskItem land
                    // on existing subitems.
                    string[] itemText = new string[listView_InProgressTask.Columns.Count];

                    ProgressBar progressBar = new ProgressBar();
                    progressBar.ForeColor = Color.DarkBlue;
                    progressBar.BackColor = Color.LightGray;
                    progressBar.Value = 0;

                    itemText[0] = asyncTask.LocalFileName;
                    // The Progress cell shows the task's Info until UpdateInProgressTaskItem
                    // writes the percentage.
                    itemText[2] = asyncTask.Info;

                    ListViewItem viewItem = new ListViewItem(itemText, 0);
                    viewItem.Tag = asyncTask;
                    // Name is the row key that ContainsKey and RemoveByKey look up.
                    viewItem.Name = asyncTask.TaskId;
                    listView_InProgressTask.Items.Add(viewItem);
                }
            }
            catch (Exception ex)
            {
                EventManager.WriteMessage(333, "AddAsyncTaskToMessageForm", EventLevel.Error, ex.Message);
            }         
        }

        public void ReLoadCompletedTasks()
        {
            try
            {
                DateTime selectedDateTime = dateTimePicker_CompletedTask.Value;
                string transactionLogFileName = GlobalConfig.GetTransactionLogFileName(selectedDateTime);
                // Cleared before the file check, so a date without a log shows an empty list
                // rather than the previous date's rows.
                ResetCompletedTaskView();
                if (File.Exists(transactionLogFileName) == false)
                {
                    EventManager.WriteMessage(42, "ReLoadCompletedTasks", EventLevel.Warning, "Selected log file name:" + transactionLogFileName + " doesn't exist.");
                    return;
                }

                ArrayList items = new ArrayList();
                int maxTaskRecords = GlobalConfig.MaxTaskRecords;
                int oldPage = 0;
                int page = 0;

                // Pages are found by counting lines from the top, so every reload rereads the file
                // from the first line.
                currentLogIndex = 0;
                string[] transactionLogs = System.IO.File.ReadAllLines(transactionLogFileName);
                // Stops at end of file or once N rows are collected.
                while (currentLogIndex < transactionLogs.Length && items.Count < maxTaskRecords)
                {
                    bool match = false;                                    
                    string completedText = transactionLogs[currentLogIndex++];
                    try
                    {
                        // In page mode a line matches when its block number page equals
                        // currentPage - 1; in search mode it matches on content.
                        if (currentPage > 0)
                        {
                            if (page == currentPage - 1)
                            {
                                match = true;
                            }
                        }
                        else if (searchText.Length > 0 && IsMatch(completedText))
                        {
                            match = true;
                        }

                        if (match)
                        {
                            AsyncTask task = MessageEncoder.DecodeAsyncTask(completedText, true);
                            if (task != null)
                            {
                                ListViewItem viewItem = GetTaskViewItem(task);
                                items.Add(viewItem);
                            }
                        }

                        // At end of file with nothing collected and no search, the page asked for
                        // did not exist or was 0, so reading restarts at the last block, the page
                        // whose start oldPage holds, and the loop carries on reading it.
                        if (currentLogIndex == transactionLogs.Length)
                        {
                            if (items.Count == 0 && searchText.Length == 0)
                            {
                                if (page != currentPage - 1 || currentPage == 0)
                                {
                                    currentLogIndex = oldPage;
                                    currentPage = page + 1;
                                }
                            }
                        }
                        // This is true when currentLogIndex is a multiple of N, so oldPage holds
                        // the start of the current N-line block. With N=50, index 100 sets oldPage
                        // to 100. It follows the end-of-log rewind, which goes back to the start of
                        // the last block even when the log ends on a block boundary.
                        if (currentLogIndex / maxTaskRecords * maxTaskRecords == currentLogIndex)
                        {
                            oldPage = currentLogIndex;
                        }
                        page = oldPage / maxTaskRecords;
                    }
                    catch (Exception exception)
                    {
                        EventManager.WriteMessage(105, "ReLoadCompletedTasks", EventLevel.Error, "Decode completed task failed with error:" + exception.Message + ",completed task:" + completedText);
                        // A line that fails to decode is logged and skipped; reading goes on with
                        // the next line.
                        continue;
                    }
                }
                // The page number is the page of the last line read: with N=2 and reading stopped
                // at index 4, it is 2.
                currentPage = (currentLogIndex - 1) / maxTaskRecords + 1;
                // With nothing found, the list keeps only its headers.
                if (items.Count <= 0) return;              

                ListViewItem[] viewItems = new ListViewItem[items.Count];
                for (int i = 0; i < items.Count; i++)
                {
                    viewItems[i] = (ListViewItem)items[i];
                }
                listView_CompletedTask.Items.AddRange(viewItems);
                // Scrolls to the last added row; the early return above guarantees one exists.
                listView_CompletedTask.EnsureVisible(listView_CompletedTask.Items.Count - 1);
            }
            catch (Exception ex)
            {
                EventManager.WriteMessage(165, "ReLoadCompletedTasks", EventLevel.Error, "ReLoadCompletedTasks failed with error:" + ex.Message);
            }
        }

        /// <summary>
        /// Builds a completed-list row in CompletedItems column order; its Tag holds the TaskId
        /// string, unlike running rows, which hold the AsyncTask.
        /// </summary>
        private ListViewItem GetTaskViewItem(AsyncTask task)
        {            
            string[] itemText = new string[listView_CompletedTask.Columns.Count];       
            itemText[0] = currentLogIndex.ToString();
            itemText[1] = task.TaskType.ToString();
            itemText[2] = task.StartOffset + "-" + (task.StartOffset + task.TransferredSize);
            // 24-hour times with milliseconds.
            itemText[3] = task.StartTime.ToString("HH:mm:ss.fff");
            itemText[4] = task.EndTime.ToString("HH:mm:ss.fff");
            itemText[5] = task.FileSize.ToString();

            double speed = task.TransferRate;
            double tmp = speed / 1024d / 1024d;
            string speedText = string.Format("{0:0.00}MB/s", tmp);
            if (tmp < 1d)
            {
                tmp = speed / 1024d;

                speedText = string.Format("{0:0.00}KB/s", tmp);
                if (tmp < 1d)
                {
                    tmp = speed;
                    speedText = string.Format("{0:0.00}B/s", tmp);
                }
            }
            itemText[6] = speedText;
            itemText[7] = task.LocalFileName;
            itemText[8] = task.RemoteFileName;
            itemText[9] = task.UserName;
            itemText[10] = task.ProcessName;
            // State and LastError share one cell, separated by ';'.
            itemText[11] = task.State+";"+task.LastError;
            ListViewItem item = new ListViewItem(itemText, 0);
            item.Tag = task.TaskId;
            return item;
        }
    }

}
