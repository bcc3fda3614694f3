/*
 * Drives the program's Task Viewer form without showing it, reaching its private controls and
 * button handlers by reflection. In-progress rows come from statuses pushed through MessageServer
 * into TaskForm.DisplayTaskStatus. Completed rows come from a transaction log written for one day
 * in the past and read in pages. A third test round-trips tasks through MessageEncoder in both its
 * log form and its message form.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZalvaVia.GlobalObjects;
using ZalvaVia.MessageManager;
using ZalvaVia.Tasks;

namespace ZalvaVia.Tests
{
    /// <summary>
    /// The Task Viewer (never shown): working tasks from MessageServer, completed tasks from the log.
    /// </summary>
    [Collection("Program")]
    public class TaskFormTests
    {
        readonly ProgramFixture program;
        /// <summary>
        /// The shared fixture has already loaded the settings and started both task managers, so
        /// the form and MessageServer work as they do in the running program.
        /// </summary>
        public TaskFormTests(ProgramFixture program) { this.program = program; }

        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// The form is read from TaskForm's private static field, so these tests act on the one
        /// instance the program itself uses.
        /// </summary>
        static readonly TaskForm form = (TaskForm)typeof(TaskForm).GetField("taskForm", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Reads a private field of that form by name, such as a list view. A wrong name makes
        /// GetField return null, and the call then fails with a NullReferenceException.
        /// </summary>
        static T Get<T>(string name) { return (T)typeof(TaskForm).GetField(name, Private).GetValue(form); }

        static void Click(string button)
        {
            // Calls the private click handler with a null sender. For example, "Next" becomes
            // toolStripButton_CompletedTaskNext_Click.
            typeof(TaskForm).GetMethod("toolStripButton_CompletedTask" + button + "_Click", Private).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        static string[] Texts(ListViewItem item)
        {
            // Gives the text of every cell in the row, the item's own text first. A missing row
            // gives null, which the row check below relies on.
            return item?.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
        }

        /// <summary>
        /// Gives the first-column text of each completed row in display order. The asserts show
        /// this is the entry's line number in the log.
        /// </summary>
        static string[] Ids() { return Get<ListView>("listView_CompletedTask").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray(); }

        AsyncTask NewTask(TaskType type, string name, long size, long startOffset, string user)
        {
            // Uses local path /local/name and remote path /Share/name, with process name "proc-"
            // followed by the user.
            return new AsyncTask(type, program.Site, "/local/" + name, "/Share/" + name, size, DateTime.Now, FileAttributes.Normal, startOffset, user, "proc-" + user);
        }

        [Fact]
        public void WorkingTaskRowsFollowTheirStatusAndStaleRowsGo()
        {
            ListView view = Get<ListView>("listView_InProgressTask");
            // The string indexer finds the row whose Name key is the task id. Rows arrive
            // asynchronously, as the WaitFor calls show, so the view is locked while it is read.
            Func<AsyncTask, string[]> row = t => { lock (view) return Texts(view.Items[t.TaskId]); };
            // Counts rows under the task's key, which shows that an update replaced the row
            // instead of adding a second one.
            Func<AsyncTask, int> rows = t => { lock (view) return view.Items.Cast<ListViewItem>().Count(i => i.Name == t.TaskId); };
            AsyncTask[] tasks = new AsyncTask[3];
            MessageServer.ShowTaskStatusDlgt previous = MessageServer.showTaskStatusDlgt;
            // Points MessageServer at the form's display method so each status added below reaches
            // the view. The finally block restores the previous delegate.
            MessageServer.showTaskStatusDlgt = TaskForm.DisplayTaskStatus;
            try
            {
                for (int i = 0; i < tasks.Length; i++)
                {
                    // Each task downloads 1000 bytes starting at offset 100, and each has its own
                    // user.
                    tasks[i] = NewTask(TaskType.Download, "w" + i + ".txt", 1000, 100, "user" + i);
                    tasks[i].TransferredSize = 150;
                    tasks[i].TransferRate = 50;
                    tasks[i].Percent = 25;
                    MessageServer.AddInProgressTaskStatus(tasks[i]);
                }
                // Waits until all three rows exist and show 25% in their third column.
                Assert.True(ProgramFixture.WaitFor(() => tasks.All(t => row(t) != null && row(t)[2] == "25%")), "rows were not shown");

                // A newer status of the same task updates its one row.
                tasks[0].TransferredSize = 400;
                tasks[0].Percent = 40;
                MessageServer.AddInProgressTaskStatus(tasks[0]);
                Assert.True(ProgramFixture.WaitFor(() => row(tasks[0])[2] == "40%"), "row was not updated");
                string[] shown = row(tasks[0]);
                // The range is the start offset through offset plus bytes transferred: 100 to 100
                // + 400 = 500. Cells 7 and 8 hold the user and the process.
                Assert.Equal(new[] { "Download /local/w0.txt", "100-500", "40%", "user0", "proc-user0" },
                    new[] { shown[0], shown[1], shown[2], shown[7], shown[8] });
                Assert.Equal(1, rows(tasks[0]));

                // Two rows not refreshed in time, one after the other, both go on the next update.
                tasks[0].EndTime = tasks[1].EndTime = DateTime.Now.AddMilliseconds(-GlobalConfig.DeleteNoAccessTaskInMilliSeconds - 1000);
                // A null status makes a pass that adds nothing. Any row whose EndTime is older
                // than the no-access limit is removed, and the extra 1000 ms keeps both tasks past
                // it.
                TaskForm.DisplayTaskStatus(null);
                // Task 2 was left alone, so only its row remains.
                Assert.Equal(new[] { 0, 0, 1 }, tasks.Select(rows).ToArray());
            }
            finally
            {
                MessageServer.showTaskStatusDlgt = previous;
                foreach (AsyncTask task in tasks.Where(t => t != null)) task.EndTime = DateTime.MinValue;
                // DateTime.MinValue is older than any cutoff, so this pass removes whatever rows
                // these tasks still have.
                TaskForm.DisplayTaskStatus(null);
            }
        }

        [Fact]
        public void CompletedTasksArePagedAndSearchedFromTheDaysLog()
        {
            // Using a day a year back keeps this log apart from today's log, which the upload
            // tests write.
            DateTime day = DateTime.Today.AddYears(-1);
            string log = GlobalConfig.GetTransactionLogFileName(day);
            // Two names contain "blue". The pattern below matches red-1, red-3 and red-6, but not
            // red-77, because ? stands for exactly one character.
            string[] names = { "red-1.txt", "blue-2.doc", "red-3.txt", "green-4.txt", "blue-5.doc", "red-6.txt", "red-77.txt", "yellow-8.txt" };
            var lines = names.Select((name, i) =>
            {
                AsyncTask task = NewTask(TaskType.Upload, name, 10 * (i + 1), 0, "user");
                task.State = TaskState.Succeeded;
                task.TransferredSize = task.FileSize;
                // Each task is a finished upload of 10 × (line number) bytes, encoded in log form.
                return MessageEncoder.EncodeAsyncTaskToString(task, true);
            }).ToList();
            lines.Add("blue|not a task"); // line 9 matches the search below but does not decode, and ends the last page on its boundary
            File.WriteAllLines(log, lines);

            DateTimePicker picker = Get<DateTimePicker>("dateTimePicker_CompletedTask");
            ToolStripTextBox search = Get<ToolStripTextBox>("toolStripTextBox_CompletedTaskSearch");
            DateTime pickerValue = picker.Value;
            int maxTaskRecords = GlobalConfig.MaxTaskRecords;
            // With three records per page, the nine log lines make exactly three pages.
            GlobalConfig.MaxTaskRecords = 3;
            try
            {
                picker.Value = day.AddDays(-1); // no log that day
                Assert.Empty(Ids());
                // The completed list keeps its 12 columns even when it has no rows.
                Assert.Equal(12, Get<ListView>("listView_CompletedTask").Columns.Count);

                // Changing the picker's date reloads the list from that day's log.
                picker.Value = day;
                Assert.Equal(new[] { "1", "2", "3" }, Ids());
                string[] first = Texts(Get<ListView>("listView_CompletedTask").Items[0]);
                // "0-10" is offset 0 through 0 + 10 bytes transferred.
                Assert.Equal(new[] { "Upload", "0-10", "/local/red-1.txt", "/Share/red-1.txt", "proc-user", "Succeeded;" },
                    new[] { first[1], first[2], first[7], first[8], first[10], first[11] });

                Click("Next");
                Assert.Equal(new[] { "4", "5", "6" }, Ids());
                Click("Next");
                Assert.Equal(new[] { "7", "8" }, Ids());
                Click("Next");
                Assert.Equal(new[] { "7", "8" }, Ids());
                Click("Previous");
                Assert.Equal(new[] { "4", "5", "6" }, Ids());
                Click("Previous");
                Assert.Equal(new[] { "1", "2", "3" }, Ids());
                Click("Last");
                Assert.Equal(new[] { "7", "8" }, Ids());
                Click("First");
                Assert.Equal(new[] { "1", "2", "3" }, Ids());

                search.Text = "BLUE";
                Click("Search");
                Assert.Equal(new[] { "2", "5" }, Ids());
                // The leading and trailing * let the pattern match a whole log line that has this
                // exact local-path field.
                search.Text = "*|/local/red-?.txt|*";
                Click("Search");
                Assert.Equal(new[] { "1", "3", "6" }, Ids());
            }
            finally
            {
                GlobalConfig.MaxTaskRecords = maxTaskRecords;
                search.Text = string.Empty;
                File.Delete(log);
                picker.Value = pickerValue;
            }
        }

        [Fact]
        public void EncoderRoundTripsBothFormsAndRejectsOtherText()
        {
            // The local and remote names contain '|', which comes back as a space after the round
            // trip.
            AsyncTask task = NewTask(TaskType.Download, "a|b.txt", 3000, 1000, "user");
            task.State = TaskState.Failed;
            task.TransferredSize = 1500;
            task.TransferRate = 750;
            task.Percent = 50;
            task.Info = "half way";
            // Includes milliseconds so the asserts check that times keep that precision in both
            // forms.
            task.StartTime = new DateTime(2020, 1, 2, 3, 4, 5, 678);
            task.EndTime = task.StartTime.AddSeconds(2);
            // Every \r, \n and '|' becomes a space, which gives "line one  line two" with two
            // spaces.
            task.LastError = "line one\r\nline|two";

            foreach (bool isLog in new[] { true, false })
            {
                string text = MessageEncoder.EncodeAsyncTaskToString(task, isLog);
                // Neither form contains a newline, so each encoded task stays on one log line.
                Assert.DoesNotContain("\n", text);
                AsyncTask read = MessageEncoder.DecodeAsyncTask(text, isLog);
                Assert.Equal(new object[] { task.TaskId, TaskType.Download, TaskState.Failed, "/local/a b.txt", "/Share/a b.txt", 3000L, 1000L, 1500L, 750L,
                        task.StartTime, task.EndTime, "user", "proc-user", "line one  line two" },
                    new object[] { read.TaskId, read.TaskType, read.State, read.LocalFileName, read.RemoteFileName, read.FileSize, read.StartOffset,
                        read.TransferredSize, read.TransferRate, read.StartTime, read.EndTime, read.UserName, read.ProcessName, read.LastError });
                // Percent and Info survive only in the message form.
                if (!isLog)
                {
                    Assert.Equal(50, read.Percent);
                    Assert.Equal("half way", read.Info);
                }
            }

            // Text that has too few fields decodes to null.
            Assert.Null(MessageEncoder.DecodeAsyncTask("a|b|c", true));
            // A size that is not a number also gives null rather than an exception.
            Assert.Null(MessageEncoder.DecodeAsyncTask(MessageEncoder.EncodeAsyncTaskToString(task, true).Replace("|3000|", "|3k|"), true));
            // Text in message form does not decode as a log entry.
            Assert.Null(MessageEncoder.DecodeAsyncTask(MessageEncoder.EncodeAsyncTaskToString(task, false), true));
        }
    }
}
