using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZalvaVia.GlobalObjects;
using ZalvaVia.Tasks;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalvaVia.Tests
{
    /// <summary>
    /// The program as Program.Main joins it, on the shipped settings file copied into a folder
    /// of its own, so every folder and the cloud stand-in live there.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ZalvaViaTests-" + Guid.NewGuid().ToString("N"));

        public ProgramFixture()
        {
            Directory.CreateDirectory(Root);
            // Mono writes the event log as files only with MONO_EVENTLOG_TYPE=local:<folder>.
            if (Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE") == null)
            {
                Directory.CreateDirectory(Path.Combine(Root, "eventlog"));
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Root, "eventlog"));
            }
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZalvaViaSettings.xml"), Path.Combine(Root, "ZalvaViaSettings.xml"));
            GlobalConfig.ConfigFileName = Path.Combine(Root, "ZalvaViaSettings.xml");
            GlobalConfig.LoadConfigInfo();
            TaskManager.Start();
            UploadTaskManager.Start();
        }

        public SiteInfo Site
        {
            get { return (SiteInfo)GlobalConfig.SiteInfos["Local"]; }
        }

        public string CloudPath(string remotePath)
        {
            return Path.Combine(GlobalConfig.CloudRootFolder, remotePath.TrimStart('/'));
        }

        public static string WriteFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public static bool WaitFor(Func<bool> condition, int milliSeconds = 15000)
        {
            for (int waited = 0; !condition() && waited < milliSeconds; waited += 50)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>
        /// A thread that makes the control's window, as the tray's thread makes its menu's, and
        /// runs its message loop until the tests end. A menu must also be built there: under Mono
        /// it has its window once it is built.
        /// </summary>
        public static Thread RunWindowThread(Func<Control> control)
        {
            ManualResetEvent made = new ManualResetEvent(false);
            Thread thread = new Thread(() => { IntPtr handle = control().Handle; made.Set(); Application.Run(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            made.WaitOne();
            return thread;
        }

        /// <summary>
        /// Today's transaction-log entries under a local path, read under the lock its writers
        /// hold. A worker writes a task's line just after the task reports its end, so callers wait.
        /// </summary>
        public static List<AsyncTask> Logged(string localPath)
        {
            string log = GlobalConfig.GetTransactionLogFileName(DateTime.Now);
            lock (TaskManager.completedTaskList)
            {
                return (File.Exists(log) ? File.ReadAllLines(log) : new string[0])
                    .Select(line => MessageEncoder.DecodeAsyncTask(line, true))
                    .Where(task => task != null && task.LocalFileName.StartsWith(localPath)).ToList();
            }
        }

        public void Dispose()
        {
            GlobalConfig.IsRunning = false;
            GlobalConfig.StopEvent.Set();
            TaskManager.Stop();
            UploadTaskManager.Stop();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
