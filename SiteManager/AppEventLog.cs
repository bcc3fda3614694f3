using System;
using System.Diagnostics;

namespace ZalvaVia.SiteManager
{
    /// <summary>
    /// Writes messages to the Windows application event log.
    /// </summary>
    public class AppEventLog
    {
        static string source;
        static string logName;

        /// <summary>
        /// The static constructor runs once before first use, so every entry goes to the same
        /// source under the Application log.
        /// </summary>
        static AppEventLog()
        {
            source = "Virtual Network Folder";
            logName = "Application";
        }

        /// <summary>
        /// Writes a message to the event logs - overrides to get more flexibility.
        /// </summary>
        /// <param name="sourceLocation">Where did this occur. Example:Data Access</param>
        /// <param name="message">Message/Exception</param>
        /// <param name="type">use any of the constants from this class.</param>
        /// <param name="errorNumber">Your internal error number, defaults to 0</param>
        public static void Write(string sourceLocation, string message, int type, int errorNumber)
        {
            WriteToEventLog(sourceLocation, message, type, errorNumber);
        }
        



        /// <summary>
        /// Creates the event source if needed and writes the entry with the matching entry type.
        /// </summary>
        /// <param name="sourceLocation">Where did this occur. Example:Data Access</param>
        /// <param name="message">Message/Exception</param>
        /// <param name="type">use any of the constants from this class.</param>
        /// <param name="errorNumber">Your internal error number.</param>
        static void WriteToEventLog(string sourceLocation, string message, int type, int errorNumber)
        {
            // The module name is appended after a blank line, so "Disk full" from "Data Access"
            // becomes "Disk full\n\n ModuleName:Data Access".
            message += "\n\n ModuleName:" + sourceLocation;
            short category = 0;
            try
            {
                // Creating a source needs sufficient rights. Any failure here or while writing is
                // swallowed, so logging never throws to the caller.
                if (!EventLog.SourceExists(source))
                {
                    try
                    {
                        EventLog.CreateEventSource(source, logName);
                    }
                    catch
                    {
                        //the event source may have been created between the SourceExists and the CreateEventSource calls.
                    }
                }
                // Only types 0 to 3 write anything; any other value is dropped silently. Verbose
                // (3) is written as Information.
                switch (type)
                {
                    case 0:
                        EventLog.WriteEntry(source, message, EventLogEntryType.Information, errorNumber, category);
                        break;
                    case 1:
                        EventLog.WriteEntry(source, message, EventLogEntryType.Warning, errorNumber, category);
                        break;
                    case 2:
                        EventLog.WriteEntry(source, message, EventLogEntryType.Error, errorNumber, category);
                        break;
                    case 3:
                        EventLog.WriteEntry(source, message, EventLogEntryType.Information, errorNumber, category);
                        break;
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// These values must match the switch cases in WriteToEventLog, or entries of that type
        /// stop being written.
        /// </summary>
        static public int Verbose
        {
            get { return 3; }
        }

        static public int Error
        {
            get { return 2; }
        }

        static public int Warning
        {
            get { return 1; }
        }

        static public int InfoMessage
        {
            get { return 0; }
        }
    }
}
