/*
 * Checks the message server and the utilities around it: commands sent through
 * WCFService.SendMessage, task statuses passed to registered clients, the display delegate and the
 * tray's thread, Windows event log entries, cached-file cleanup, DateForm input and EaseSerialize
 * round trips. Many tests cannot see a result directly, so they write a GUID-marked text and then
 * poll the Application event log for it with FindLogEntry. Tests that replace static hooks such as
 * MessageServer.showTaskStatusDlgt, notifyIcon_fileAgent or the settings file put the old value
 * back in a finally block. Form tests run on a separate STA thread through RunOnUiThread.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZalvaVia.GlobalObjects;
using ZalvaVia.JobManager;
using ZalvaVia.MessageManager;
using ZalvaVia.Provider;
using ZalvaVia.SiteManager;

namespace ZalvaVia.Tests
{
    /// <summary>
    /// Joining the "Program" collection makes xUnit run these tests one at a time with JobTests and
    /// share the same ProgramFixture.
    /// </summary>
    [Collection("Program")]
    public class MessageTests
    {
        readonly ProgramFixture program;

        public MessageTests(ProgramFixture program) { this.program = program; }

        /// <summary>
        /// Polls for up to milliSeconds (5000 by default) and fails the test if no entry contains
        /// text. Read errors are ignored and the scan is retried on the next poll.
        /// </summary>
        static EventLogEntry FindLogEntry(string text, int milliSeconds = 5000)
        {
            EventLogEntry found = null;
            ProgramFixture.WaitFor(delegate
            {
                try
                {
                    using (EventLog log = new EventLog("Application"))
                    {
                        // The scan runs from the newest entry back and stops at the first match,
                        // so a text logged by several runs yields the latest entry; unique GUIDs
                        // in the texts keep older runs from matching.
                        for (int i = log.Entries.Count - 1; i >= 0 && found == null; i--)
                        {
                            if (log.Entries[i].Message.Contains(text)) found = log.Entries[i];
                        }
                    }
                }
                catch (Exception) { } // an entry that another thread is still writing
                return found != null;
            }, milliSeconds);
            Assert.True(found != null, "No event log entry holds: " + text);
            return found;
        }

        [Fact]
        public void RegisterClientRegistersOnce()
        {
            // A fresh address keeps a client registered by another run from producing the "already
            // registered" warning.
            string client = "net.pipe://localhost/Client" + Guid.NewGuid().ToString("N");

            Assert.True(new WCFService().SendMessage("RegisterClient|" + client));
            Assert.Equal(EventLogEntryType.Information, FindLogEntry("Register client " + client + " to message server.").EntryType);

            // Registering the same address again logs a warning instead of adding a second entry.
            new WCFService().SendMessage("RegisterClient|" + client);
            Assert.Equal(EventLogEntryType.Warning, FindLogEntry("Register client " + client + " already registered.").EntryType);
        }

        [Fact]
        public void StatusesGoToTheNextClientOnceTheFirstIsDropped()
        {
            string first = "net.pipe://localhost/First" + Guid.NewGuid().ToString("N");
            string second = "net.pipe://localhost/Second" + Guid.NewGuid().ToString("N");
            MessageServer.ShowTaskStatusDlgt previous = MessageServer.showTaskStatusDlgt;
            // The display delegate is cleared for this run and restored in finally, so no test's
            // delegate receives these 400 statuses.
            MessageServer.showTaskStatusDlgt = null;
            try
            {
                new WCFService().SendMessage("RegisterClient|" + first);
                new WCFService().SendMessage("RegisterClient|" + second);
                // No client answers here, so each is dropped after its failed sends; a client
                // registered by another test may still be ahead of them.
                for (int i = 0; i < 400; i++)
                {
                    // 400 statuses give enough failed sends to drop both clients; each log wait
                    // below allows up to a minute.
                    MessageServer.AddInProgressTaskStatus(new AsyncTask(TaskType.Upload, program.Site, "/local/c" + i, "/Share/c" + i, 1, DateTime.Now, 0, 0, "user", "proc"));
                }
                FindLogEntry("Remove client " + first + " from register list", 60000);
                FindLogEntry("Remove client " + second + " from register list", 60000);
            }
            finally
            {
                MessageServer.showTaskStatusDlgt = previous;
            }
        }

        [Fact]
        public void TaskStatusReachesTheDisplayDelegate()
        {
            AsyncTask task = new AsyncTask(TaskType.Download, program.Site, "/local/a.txt", "/Share/a.txt", 300, DateTime.Now, FileAttributes.Normal, 100, "user", "proc");
            task.State = TaskState.Downloading;
            task.Percent = 66;
            // The encoded string is the reference the decoded task is compared against.
            string status = MessageEncoder.EncodeAsyncTaskToString(task, false);
            AsyncTask shown = null;
            MessageServer.ShowTaskStatusDlgt previous = MessageServer.showTaskStatusDlgt;
            MessageServer.showTaskStatusDlgt = delegate(AsyncTask t) { if (t != null && t.TaskId == task.TaskId) shown = t; };
            try
            {
                Assert.True(new WCFService().SendMessage("SendTaskStatusToClient|" + status));
                Assert.True(ProgramFixture.WaitFor(() => shown != null));
                // The delegate gets a new task decoded from the message, not the original object.
                Assert.NotSame(task, shown);
                // Encoding the decoded task gives the same string, so these fields survive the
                // round trip.
                Assert.Equal(status, MessageEncoder.EncodeAsyncTaskToString(shown, false));
            }
            finally
            {
                MessageServer.showTaskStatusDlgt = previous;
            }
        }

        [Fact]
        public void StatusesAreShownOnTheTraysThread()
        {
            NotifyIcon tray = new NotifyIcon();
            // The menu is created on the window thread, which makes that thread the tray's.
            Thread trayThread = ProgramFixture.RunWindowThread(() => tray.ContextMenuStrip = new ContextMenuStrip());
            AsyncTask task = new AsyncTask(TaskType.Upload, program.Site, "/local/t.txt", "/Share/t.txt", 1, DateTime.Now, 0, 0, "user", "proc");
            task.State = TaskState.Downloading; // a new task would also animate the icon
            Thread shownOn = null;
            MessageServer.ShowTaskStatusDlgt previous = MessageServer.showTaskStatusDlgt;
            MessageServer.showTaskStatusDlgt = delegate(AsyncTask t) { if (t != null && t.TaskId == task.TaskId) shownOn = Thread.CurrentThread; };
            MessageServer.notifyIcon_fileAgent = tray;
            try
            {
                MessageServer.AddInProgressTaskStatus(task);
                Assert.True(ProgramFixture.WaitFor(() => shownOn != null));
                // The status reaches the delegate on the tray's thread, not on the thread that
                // called AddInProgressTaskStatus.
                Assert.Same(trayThread, shownOn);
            }
            finally
            {
                MessageServer.notifyIcon_fileAgent = null;
                MessageServer.showTaskStatusDlgt = previous;
            }
        }

        [Fact]
        public void ResetConfigReloadsTheSettingsFile()
        {
            // The original settings are kept in memory and written back in finally, even if an
            // assertion fails.
            string settings = File.ReadAllText(GlobalConfig.ConfigFileName);
            string site = "<Site><SiteName>Second</SiteName><LocalPath>data/Second</LocalPath><RemotePath>/Second</RemotePath>"
                + "<CloudProvider>FolderCloudProvider</CloudProvider><FilterRule>Default</FilterRule></Site>";
            try
            {
                // The second site is inserted just before the closing root tag.
                File.WriteAllText(GlobalConfig.ConfigFileName, settings.Replace("</ZalvaViaSettings>", site + "</ZalvaViaSettings>"));
                Assert.True(new WCFService().SendMessage("ResetConfig|"));
                SiteInfo second = CloudUtil.GetSiteInfoBySiteName("Second");
                Assert.NotNull(second);
                Assert.Equal("/Second", second.RemotePath);
                // Reloading the settings also creates the new site's local folder.
                Assert.True(Directory.Exists(second.LocalPath));
            }
            finally
            {
                File.WriteAllText(GlobalConfig.ConfigFileName, settings);
                new WCFService().SendMessage("ResetConfig|");
            }
            // After the original file is reloaded, the extra site is gone again.
            Assert.Null(CloudUtil.GetSiteInfoBySiteName("Second"));
        }

        [Fact]
        public void DecodeMessageSplitsTheCommandAndAnUnknownOneIsLogged()
        {
            NamedPipeCommand command;
            string text;
            // The command is the text before the first "|"; the rest is kept whole, later "|"
            // included, and the trailing "\0" is dropped.
            WCFServer.DecodeMessage("SendTaskStatusToClient|a|b\0", out command, out text);
            Assert.Equal(NamedPipeCommand.SendTaskStatusToClient, command);
            Assert.Equal("a|b", text);

            // An unknown command name decodes to InvalidCommand with empty text.
            WCFServer.DecodeMessage("Bogus|x", out command, out text);
            Assert.Equal(NamedPipeCommand.InvalidCommand, command);
            Assert.Equal(string.Empty, text);

            string message = "Bogus|" + Guid.NewGuid().ToString("N");
            Assert.True(new WCFService().SendMessage(message));
            // SendMessage still returns true for an unknown command, which is logged as an error
            // with the full message.
            Assert.Equal(EventLogEntryType.Error, FindLogEntry("NamedPipe received invalid command:" + message).EntryType);
        }

        [Fact]
        public void SendMessageToCloudServerFailsWithoutANamedPipeClient()
        {
            string text = "Ping|" + Guid.NewGuid().ToString("N");
            // No cloud server pipe is listening here, so the send returns false and logs a
            // warning.
            Assert.False(MessageHandler.SendMessageToCloudServer(text));
            Assert.Equal(EventLogEntryType.Warning, FindLogEntry("SendMessage:" + text + " to cloud server failed with error:").EntryType);
        }

        [Fact]
        public void EventLogEntryTypeFollowsTheLevel()
        {
            EventLevel[] levels = { EventLevel.Error, EventLevel.Warning, EventLevel.Information, EventLevel.Verbose, EventLevel.Debug };
            // Verbose and Debug have no entry type of their own and are written as Information.
            EventLogEntryType[] types = { EventLogEntryType.Error, EventLogEntryType.Warning, EventLogEntryType.Information,
                EventLogEntryType.Information, EventLogEntryType.Information };
            for (int i = 0; i < levels.Length; i++)
            {
                string text = levels[i] + " " + Guid.NewGuid().ToString("N");
                EventManager.WriteMessage(321, "MessageTests", levels[i], text);
                EventLogEntry entry = FindLogEntry(text);
                Assert.Equal(types[i], entry.EntryType);
                // The number given to WriteMessage becomes the entry's InstanceId, and the module
                // name is written into the message text.
                Assert.Equal(321L, entry.InstanceId);
                Assert.Contains("ModuleName:MessageTests", entry.Message);
            }
        }

        [Fact]
        public void CachedFilesAreDroppedWhenExpiredOrCleared()
        {
            string folder = GlobalConfig.CachedFilesFolder;
            string expired = ProgramFixture.WriteFile(Path.Combine(folder, "expired.tmp"), "old");
            string recent = ProgramFixture.WriteFile(Path.Combine(folder, "recent.tmp"), "new");
            // One file is an hour past the expiry and the other an hour short of it; with 24
            // hours, for example, they are 25 and 23 hours old.
            File.SetLastWriteTime(expired, DateTime.Now.AddHours(-GlobalConfig.CachedFilesExpiredInHours - 1));
            File.SetLastWriteTime(recent, DateTime.Now.AddHours(-GlobalConfig.CachedFilesExpiredInHours + 1));

            FileUtils.DeleteExpiredCachedFiles();
            Assert.False(File.Exists(expired));
            Assert.True(File.Exists(recent));

            FileUtils.ClearCachedFiles();
            // Clearing removes every file in the folder, including the recent one that survived
            // expiry.
            Assert.Empty(Directory.GetFiles(folder));
        }

        /// <summary>
        /// Forms need an STA thread; an exception is caught there and thrown again on the test
        /// thread so the test fails with it. The thread is a background thread and the test waits
        /// at most 30 seconds for it.
        /// </summary>
        static void RunOnUiThread(ThreadStart action)
        {
            Exception error = null;
            Thread thread = new Thread(delegate() { try { action(); } catch (Exception e) { error = e; } });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(30000), "The form did not return.");
            if (error != null) throw new Exception(error.Message, error);
        }

        [Fact]
        public void DateFormAcceptsOnlyAFutureTime()
        {
            RunOnUiThread(delegate
            {
                using (DateForm form = new DateForm("Run at"))
                {
                    form.Show();
                    DateTimePicker picker = (DateTimePicker)form.Controls["dateTimePicker_SetDate"];
                    Button ok = (Button)form.Controls["button_SetDate"];

                    // The picker holds the time the form opened, which is past by now: an error box.
                    string boxCaption = null;
                    // PerformClick does not return while the error box is open; the box's modal
                    // loop keeps processing this thread's messages, so the timer can find and
                    // close it.
                    System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 };
                    closer.Tick += delegate
                    {
                        foreach (Form open in Application.OpenForms)
                        {
                            if (open != form && open.Modal)
                            {
                                boxCaption = open.Text;
                                closer.Stop();
                                open.Close();
                                break;
                            }
                        }
                    };
                    closer.Start();
                    ok.PerformClick();
                    closer.Dispose();
                    Assert.Equal("Set date time", boxCaption);
                    // After the error, date keeps its initial MinValue and the form stays open.
                    Assert.Equal(DateTime.MinValue, form.date);
                    Assert.True(form.Visible);

                    DateTime future = DateTime.Now.AddHours(1);
                    picker.Value = future;
                    ok.PerformClick();
                    // A time one hour ahead is accepted: date takes it and the form closes.
                    Assert.Equal(future, form.date);
                    Assert.True(form.IsDisposed || !form.Visible);
                }
            });
        }

        const EaseSerialize.SerializationFormat Binary = EaseSerialize.SerializationFormat.Binary;

        [Fact]
        public void EaseSerializeReadsBackWhatItWrote()
        {
            string lastError;
            object read;
            SortedList list = new SortedList(), listRead;
            list["b"] = 2;
            list["a"] = 1;
            Queue queue = new Queue(new object[] { "x", "y" }), queueRead;
            object[] written = { new[] { "one", "two" }, list, queue };
            string[] files = { "object.bin", "list.bin", "queue.bin" };
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.Combine(program.Root, files[i]);
                Assert.True(EaseSerialize.SerializeObject(written[i], files[i], Binary, true, out lastError), lastError);
            }
            // Passing false when object.bin already exists makes the write fail, while the first
            // writes, which passed true, succeeded.
            Assert.False(EaseSerialize.SerializeObject("other", files[0], Binary, false, out lastError));
            Assert.True(EaseSerialize.DeSerializeObject(files[0], Binary, out read, out lastError), lastError);
            Assert.True(EaseSerialize.DeSerializeObject(files[1], Binary, out listRead, out lastError), lastError);
            Assert.True(EaseSerialize.DeSerializeObject(files[2], Binary, out queueRead, out lastError), lastError);
            Assert.Equal(written[0], read);
            // SortedList holds its keys in order, so a and b compare in the same order after
            // reading.
            Assert.Equal(list.Keys, listRead.Keys);
            Assert.Equal(queue.ToArray(), queueRead.ToArray());

            // The three objects are written back to back into one stream and read back in the same
            // order from the start.
            using (MemoryStream stream = new MemoryStream())
            {
                foreach (object value in written)
                {
                    Assert.True(EaseSerialize.SerializeObject(value, stream, Binary, out lastError), lastError);
                }
                stream.Position = 0;
                Assert.True(EaseSerialize.DeSerializeObject(stream, Binary, out read, out lastError), lastError);
                Assert.True(EaseSerialize.DeSerializeObject(stream, Binary, out listRead, out lastError), lastError);
                Assert.True(EaseSerialize.DeSerializeObject(stream, Binary, out queueRead, out lastError), lastError);
                Assert.Equal(written[0], read);
                Assert.Equal(list.Keys, listRead.Keys);
                Assert.Equal(queue.ToArray(), queueRead.ToArray());
            }

            string missing = Path.Combine(program.Root, "missing.bin");
            // A missing file gives false, and lastError names the path.
            Assert.False(EaseSerialize.DeSerializeObject(missing, Binary, out read, out lastError));
            Assert.Contains(missing, lastError);

            // The bytes are read as XML, and repeated Site elements become rows of a table named
            // Site, so row 1 is B.
            DataSet dataSet = EaseSerialize.Deserialize(Encoding.UTF8.GetBytes("<S><Site><Name>A</Name></Site><Site><Name>B</Name></Site></S>"));
            Assert.Equal("B", dataSet.Tables["Site"].Rows[1]["Name"]);
            // Bytes that are not XML give null rather than an exception.
            Assert.Null(EaseSerialize.Deserialize(Encoding.UTF8.GetBytes("not xml")));
        }
    }
}
