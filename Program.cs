using System;
using System.Threading;
using System.Windows.Forms;
using ZalvaVia.GlobalObjects;
using ZalvaVia.JobManager;
using ZalvaVia.MessageManager;
using ZalvaVia.Tasks;

namespace ZalvaVia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            GlobalConfig.LoadConfigInfo();
            WCFServer.Start(GlobalConfig.CloudService_WCF_ServerName);
            TaskManager.Start();
            UploadTaskManager.Start();

            NotifyIcon notifyIcon = new NotifyIcon();
            notifyIcon.Icon = new System.Drawing.Icon(typeof(Program).Assembly.GetManifestResourceStream("ZalvaVia.MessageManager.Resources.cloudservice.ico"));
            notifyIcon.Text = "ZalvaVia";
            notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Add("Job Manager", null, delegate { JobManagerForm.DisplayJobForm(); });
            notifyIcon.ContextMenuStrip.Items.Add("Task Viewer", null, delegate { TaskForm.DisplayTaskView(); });
            notifyIcon.ContextMenuStrip.Items.Add("Exit", null, delegate
            {
                GlobalConfig.IsRunning = false;
                GlobalConfig.StopEvent.Set();
                TaskManager.Stop();
                UploadTaskManager.Stop();
                WCFServer.Stop();
                notifyIcon.Visible = false;
                Application.Exit();
                // Mono's Application.Exit ends only the innermost message loop, that of an open
                // Job Manager or Task Viewer, so the process is ended here.
                Environment.Exit(0);
            });
            notifyIcon.Visible = true;
            // The menu's window ties it to this thread, where MessageServer changes the icon and
            // shows the task statuses.
            IntPtr menuHandle = notifyIcon.ContextMenuStrip.Handle;
            MessageServer.notifyIcon_fileAgent = notifyIcon;
            MessageServer.showTaskStatusDlgt = TaskForm.DisplayTaskStatus;

            Application.Run();
        }
    }
}
