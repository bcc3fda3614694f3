using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;

using ZalvaVia.GlobalObjects;

namespace ZalvaVia.MessageManager
{
    public class MessageServer
    {
        public delegate void ShowTaskStatusDlgt(AsyncTask task);

        public static ShowTaskStatusDlgt showTaskStatusDlgt = null;
        private static List<String> registeredClients = new List<String>();
        static AutoResetEvent autoEvent = new AutoResetEvent(false);
        // wakes the icon animation; autoEvent wakes the status thread alone, or a status waits for its time-out
        static AutoResetEvent animationEvent = new AutoResetEvent(false);
        static Thread updateNotificationThread = null;
        static Thread updateInprogressThread = null;
        static int retryConnection = 0; //in case registered client has been exited but did deregistered 
        static int maxRetryConnection = 100; 

        // for notification icon animation
        private static int notificationAnimateTime = 0;

        private static Dictionary<string, AsyncTask> inprogressTaskList = new Dictionary<string, AsyncTask>();

        public static System.Windows.Forms.NotifyIcon notifyIcon_fileAgent = null;

        private static void PopupErrorMessage()
        {

        }

        static MessageServer()
        {
            updateNotificationThread = new Thread(new ThreadStart(UpdateNotification));
            updateNotificationThread.Name = "UpdateNotificationThread";
            updateNotificationThread.IsBackground = true;
            updateNotificationThread.Start();

            updateInprogressThread = new Thread(new ThreadStart(ProcessMessages));
            updateInprogressThread.Name = "updateInprogressThread";
            updateInprogressThread.IsBackground = true;
            updateInprogressThread.Start();
        }

        ~MessageServer()
        {
            autoEvent.Set();
        }

        private static void UpdateNotification()
        {
            while (GlobalConfig.IsRunning == true)
            {
                animationEvent.WaitOne();

                // play notification animation
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                String[] assemblyResourceNames = assembly.GetManifestResourceNames();
                int sleepInterval = 200; //200ms
                while (notificationAnimateTime > 0 && GlobalConfig.IsRunning == true)
                {
                    for (int i = 0; i < assemblyResourceNames.Length; i++)
                    {
                        if (assemblyResourceNames[i].EndsWith(".ico"))
                        {
                            using (System.IO.Stream iconStream = assembly.GetManifestResourceStream(assemblyResourceNames[i]))
                            {
                                if (iconStream != null && notifyIcon_fileAgent != null)
                                {
                                    // use embedded icon resource
                                    SetNotifyIcon(new System.Drawing.Icon(iconStream));
                                }
                            }

                            Thread.Sleep(sleepInterval);
                            notificationAnimateTime -= sleepInterval;
                        }
                    }
                }

                // reset to non-animation icon
                using (System.IO.Stream nonAnimateIconStream = assembly.GetManifestResourceStream("ZalvaVia.MessageManager.Resources.cloudservice.ico"))
                {
                    if (nonAnimateIconStream != null && notifyIcon_fileAgent != null)
                    {
                        // use embedded icon resource
                        SetNotifyIcon(new System.Drawing.Icon(nonAnimateIconStream));
                    }
                }
            }
        }

        // The tray icon is changed on the thread that shows it, the one its menu runs on: Mono's
        // tray window breaks when another thread changes it. The icon it replaces is released.
        private static void SetNotifyIcon(System.Drawing.Icon icon)
        {
            notifyIcon_fileAgent.ContextMenuStrip.BeginInvoke(new System.Windows.Forms.MethodInvoker(delegate
            {
                System.Drawing.Icon replaced = notifyIcon_fileAgent.Icon;
                notifyIcon_fileAgent.Icon = icon;
                if (replaced != null)
                {
                    replaced.Dispose();
                }
            }));
        }

        // Statuses are shown on the tray's thread, which shows the Task Viewer, also before it is
        // opened: under Mono, text is not safe on two threads at once. Without a tray they are
        // shown on this thread.
        private static void ShowTaskStatus(AsyncTask task)
        {
            System.Windows.Forms.NotifyIcon tray = notifyIcon_fileAgent;
            if (tray == null)
            {
                showTaskStatusDlgt(task);
                return;
            }
            tray.ContextMenuStrip.Invoke(showTaskStatusDlgt, task);
        }

        public static void AddRegisteredClient(String registeredClient)
        {
            // the message thread sends to, adds and removes clients under the same lock
            lock (registeredClients)
            {
                if (!registeredClients.Contains(registeredClient))
                {
                    retryConnection = 0;
                    registeredClients.Add(registeredClient);
                    EventManager.WriteMessage(94, "AddRegisteredClient", EventLevel.Information, "Register client " + registeredClient + " to message server.");
                }
                else
                {
                    EventManager.WriteMessage(50, "AddRegisteredClient", EventLevel.Warning, "Register client " + registeredClient + " already registered.");
                }
            }
        }

        public static void AddInProgressTaskStatus(AsyncTask asyncTask)
        {
            // use lock to prevent multiple thread access the dictionary at the same time.
            lock (inprogressTaskList)
            {
                // remove the task from  list if this task status has been handled, while the task status is from another file agent / client
                if (inprogressTaskList.ContainsKey(asyncTask.TaskId))
                {
                    inprogressTaskList.Remove(asyncTask.TaskId); // replace this newest  task progress update
                }
                inprogressTaskList.Add(asyncTask.TaskId, asyncTask);

                // notify task is here
                autoEvent.Set();
            }
        }

        static void SendMessageToClient(String message)
        {
            lock (registeredClients)
            {
                string lastError = string.Empty;

                // if no register client, send to default client
                string serverName = GlobalConfig.CloudAgent_WCF_ServerName;
                if (registeredClients.Count > 0)
                {
                    serverName = registeredClients[0];
                }

                if (retryConnection < maxRetryConnection)
                {
                    bool success = WCFClient.SendMessage(serverName, message, out lastError);

                    if (success == false)
                    {
                        EventManager.WriteMessage(166, "DisplayInprogressTask", EventLevel.Verbose,
                            "Send progress status to cloud agent failed." + message);
                        retryConnection++;
                        if (retryConnection >= maxRetryConnection)
                        {
                            registeredClients.Remove(serverName);
                            // the next registered client gets retries of its own
                            if (registeredClients.Count > 0)
                            {
                                retryConnection = 0;
                            }
                            EventManager.WriteMessage(152, "SendMessageToClient", EventLevel.Warning,
                                                        "Remove client " + serverName + " from register list,remained number:" + registeredClients.Count);
                        }
                    }
                    else
                    {
                        // since register client is here, should clear any retry record
                        if (registeredClients.Count == 0)
                        {
                            EventManager.WriteMessage(159, "SendMessageToClient", EventLevel.Warning,
                                                        "Add client " + serverName + " to register list.");
                            registeredClients.Add(serverName);
                        }
                        retryConnection = 0;
                    }

                }
            }
        }

        static void ProcessMessages()
        {
            // clean up temp folder  on start
            if (GlobalConfig.DeleteCachedFilesOnConnect)
            {
                FileUtils.ClearCachedFiles();
            }
            else
            {
                // clean up expired  folder  on start
                FileUtils.DeleteExpiredCachedFiles();
            }

            int intervalBetweenDisplay = GlobalConfig.DisplayTaskIntervalInMilliSeconds;
            WaitHandle[] waitHandles = new WaitHandle[] { autoEvent, GlobalConfig.StopEvent };

            while (GlobalConfig.IsRunning == true)
            {
                Thread.Sleep(intervalBetweenDisplay);

                int ret = WaitHandle.WaitAny(waitHandles, GlobalConfig.DeleteNoAccessTaskInMilliSeconds);

                // popup message box
                if (ret == WaitHandle.WaitTimeout && showTaskStatusDlgt != null)
                {
                    ShowTaskStatus(null);

                }

                // get inprogress task
                AsyncTask[] tasksInProgress = new AsyncTask[0];
                lock (inprogressTaskList)
                {
                    tasksInProgress = new AsyncTask[inprogressTaskList.Count];
                    inprogressTaskList.Values.CopyTo(tasksInProgress, 0);
                    inprogressTaskList.Clear();
                }

                foreach (AsyncTask task in tasksInProgress)
                {
                    if (showTaskStatusDlgt != null)
                    {
                        // animate file agent icon when received new task
                        if (task.State == TaskState.Initialized)
                        {
                            notificationAnimateTime = 1000; // ms
                            animationEvent.Set();
                        }
                        ShowTaskStatus(task);
                    }
                    else if (registeredClients.Count > 0 || retryConnection < maxRetryConnection)
                    {
                        string message = NamedPipeCommand.SendTaskStatusToClient + "|"
                                            + MessageEncoder.EncodeAsyncTaskToString(task, false);
                        // send to registered client
                        SendMessageToClient(message);
                    }
                }
            }
        }
    }
}
