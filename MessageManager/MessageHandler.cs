/*
 * Routes messages between this process and the cloud server over WCF named pipes.
 * SendMessageToCloudServer pushes a string out through WCFClient. ProcessMessage takes strings
 * that WCFService hands it and splits them with WCFServer.DecodeMessage into a NamedPipeCommand
 * and a payload. It then feeds MessageServer's task queue or client list, or reloads GlobalConfig.
 * Both methods log failures through EventManager rather than rethrowing.
 */
using System;

using ZalvaVia.GlobalObjects;
using System.Runtime.InteropServices;

namespace ZalvaVia.MessageManager
{
    public static class MessageHandler
    {
        //http://social.microsoft.com/Forums/en/windowscompatibility/thread/5d7bb1c4-c8a1-4ae4-9b4c-87c65cc7af85
        [DllImport("Kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U4)]
        public static extern int WTSGetActiveConsoleSessionId();

        #region public methods
        /// <summary>
        /// Returns the pipe call's result, false on any failure; the lastError text from WCFClient
        /// ends up only in the log.
        /// </summary>
        public static bool SendMessageToCloudServer(String message)
        {
            bool ret = false;
            string serverName = GlobalConfig.CloudService_WCF_ServerName;
            string lastError = string.Empty;

            try
            {
                ret = WCFClient.SendMessage(serverName, message, out lastError);
                if (ret)
                {
                    EventManager.WriteMessage(60, "SendMessageToCloudServer", EventLevel.Warning,
                        "SendMessage:" + message + " to cloud server succeedced.");
                }
                else
                {
                    EventManager.WriteMessage(80, "SendMessageToCloudServer", EventLevel.Warning,
                        "SendMessage:" + message + " to cloud server failed with error:" + lastError);
                }
            }
            catch (Exception e)
            {
                // WCFClient catches its own errors, so this handles exceptions from the logging;
                // the return value stays as already set.
                EventManager.WriteMessage(84, "SendMessageToCloudServer", EventLevel.Error,
                        "SendMessage:" + message + " to cloud server failed with error:" + e.Message);
            }

            return ret;
        }

        // handle message from cloud server
        public static void ProcessMessage(String message)
        {
            // Every exception below is logged here and swallowed, so WCFService still answers true
            // to the sender.
            try
            {
                // decode message
                NamedPipeCommand command = NamedPipeCommand.InvalidCommand;
                String commandMessage = String.Empty;

                // On a bad or unknown command, DecodeMessage leaves command as InvalidCommand,
                // which falls to the default case. Example: "Ping|a|b" gives Ping with
                // commandMessage "a|b".
                WCFServer.DecodeMessage(message, out command, out commandMessage);

                EventManager.WriteMessage(73, "CloudAgent-CommandHandler", EventLevel.Verbose,
                                                "Receive command:" + command.ToString() + ", message:" + commandMessage);

                AsyncTask task = null;
                switch (command)
                {
                    case NamedPipeCommand.SendTaskStatusToClient: // from agent or cloud service
                        // A payload that does not decode to a task yields null and is dropped.
                        // Otherwise MessageServer keeps only the newest status per TaskId and
                        // wakes its status thread.
                        task = MessageEncoder.DecodeAsyncTask(commandMessage, false);
                        if (task != null)
                        {
                            MessageServer.AddInProgressTaskStatus(task);
                        }
                        break;

                    case NamedPipeCommand.RegisterClient: // from agent or cloud service
                        // The payload is the client's pipe address; a duplicate is logged and not
                        // added again.
                        MessageServer.AddRegisteredClient(commandMessage);
                        break;

                    case NamedPipeCommand.ResetConfig:
                        // Reloads settings; SendMessageToCloudServer reads the server name from
                        // GlobalConfig on each call, so its next send uses the new value.
                        GlobalConfig.LoadConfigInfo();
                        break;

                    case NamedPipeCommand.Ping: // ping from clients
                        // Pings only write to the console; the sender gets nothing back beyond the
                        // true returned by WCFService.
                        Console.WriteLine("Receive ping message:" + commandMessage);
                        break;

                    // Also catches InvalidCommand and numeric command strings outside the enum,
                    // which Enum.Parse accepts.
                    default:
                        EventManager.WriteMessage(92, "CommandHandler", EventLevel.Error, 
						"NamedPipe received invalid command:" + message);
                        break;
                }
            }
            catch (Exception e)
            {
                EventManager.WriteMessage(97, "CloudAgent-CommandHandler", EventLevel.Error,
                        "Process command message " + message + " failed:" + e.Message);
            }
        }
        #endregion
    }
}
