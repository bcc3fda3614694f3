/*
 * Holds the program's settings as static fields with built-in defaults; LoadConfigInfo replaces
 * them with values from the settings file, which it reads through EaseSerialize. Folder settings
 * are resolved against the settings file's own folder and created during the load. Scalar fields
 * are assigned one at a time, while the site and rule tables are built into new lists and
 * published only after every row has been read. IsRunning and StopEvent form the stop signal that
 * Program's Exit item sets.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Threading;
using ZalvaVia.SiteManager;

namespace ZalvaVia.GlobalObjects
{
    /// <summary>
    /// The program's settings, read from one XML file beside the program: a Config row whose
    /// columns are named as the members below, a Site row for each site and a Rule row for each
    /// filter rule. Relative folders are taken from the settings file's folder.
    /// </summary>
    public static class GlobalConfig
    {
        /// <summary>
        /// The path is anchored to the application's base directory, so it does not depend on the
        /// current working directory.
        /// </summary>
        public static string ConfigFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZalvaViaSettings.xml");

        public static bool IsRunning = true;
        /// <summary>
        /// Starts unsignalled; on exit it is set together with clearing IsRunning, so threads
        /// waiting on the event wake without polling the flag.
        /// </summary>
        public static ManualResetEvent StopEvent = new ManualResetEvent(false);

        public static string ScheduleJobsFolder = string.Empty;
        public static string TransactionLogFolder = string.Empty;
        public static string RealTimeJobsFolder = string.Empty;
        public static string CachedFilesFolder = string.Empty;
        /// <summary>
        /// Where the cloud stand-in keeps its folder tree.
        /// </summary>
        public static string CloudRootFolder = string.Empty;
        public static string RealtimeJobNameSuffix = ".changed";
        public static int MaxTransactionLogFiles = 30;
        public static int MaxTaskRecords = 100;
        public static int ServiceThreads = 2;
        public static int UploadTaskThreads = 1;
        /// <summary>
        /// Size of one transfer block in bytes (1 MiB by default). It sets the upload and download
        /// buffer size and the alignment of download blocks.
        /// </summary>
        public static int BlockSize = 1048576;
        public static int DeleteNoAccessTaskInMilliSeconds = 60000;
        public static int DisplayTaskIntervalInMilliSeconds = 500;
        public static int CachedFilesExpiredInHours = 24;
        public static bool DeleteCachedFilesOnConnect;
        public static string CloudService_WCF_ServerName = string.Empty;
        public static string CloudAgent_WCF_ServerName = string.Empty;

        /// <summary>
        /// SiteInfo by site name.
        /// </summary>
        public static SortedList SiteInfos = new SortedList();
        /// <summary>
        /// FilterRule by rule name.
        /// </summary>
        public static SortedList FilterRules = new SortedList();

        /// <summary>
        /// Any exception stops the load and is logged with id 74. Fields assigned before the
        /// failing line keep their new values, later fields keep their old ones, and SiteInfos and
        /// FilterRules stay unchanged.
        /// </summary>
        public static void LoadConfigInfo()
        {
            try
            {
                DataSet dataSet = EaseSerialize.Deserialize(File.ReadAllBytes(ConfigFileName));
                string folder = Path.GetDirectoryName(Path.GetFullPath(ConfigFileName));
                // Only the first Config row is read; a missing table or row throws into the catch.
                DataRow config = dataSet.Tables["Config"].Rows[0];

                ScheduleJobsFolder = GetFolder(config, "ScheduleJobsFolder", folder);
                TransactionLogFolder = GetFolder(config, "TransactionLogFolder", folder);
                RealTimeJobsFolder = GetFolder(config, "RealTimeJobsFolder", folder);
                CachedFilesFolder = GetFolder(config, "CachedFilesFolder", folder);
                CloudRootFolder = GetFolder(config, "CloudRootFolder", folder);
                // A column that holds no value makes the string cast throw, which ends the load.
                RealtimeJobNameSuffix = (string)config["RealtimeJobNameSuffix"];
                // Numbers are stored as text and parsed here, so a malformed number also ends the
                // load.
                MaxTransactionLogFiles = int.Parse((string)config["MaxTransactionLogFiles"]);
                MaxTaskRecords = int.Parse((string)config["MaxTaskRecords"]);
                ServiceThreads = int.Parse((string)config["ServiceThreads"]);
                UploadTaskThreads = int.Parse((string)config["UploadTaskThreads"]);
                BlockSize = int.Parse((string)config["BlockSize"]);
                DeleteNoAccessTaskInMilliSeconds = int.Parse((string)config["DeleteNoAccessTaskInMilliSeconds"]);
                DisplayTaskIntervalInMilliSeconds = int.Parse((string)config["DisplayTaskIntervalInMilliSeconds"]);
                CachedFilesExpiredInHours = int.Parse((string)config["CachedFilesExpiredInHours"]);
                DeleteCachedFilesOnConnect = bool.Parse((string)config["DeleteCachedFilesOnConnect"]);
                CloudService_WCF_ServerName = (string)config["CloudService_WCF_ServerName"];
                CloudAgent_WCF_ServerName = (string)config["CloudAgent_WCF_ServerName"];

                SortedList siteInfos = new SortedList();
                foreach (DataRow row in dataSet.Tables["Site"].Rows)
                {
                    SiteInfo siteInfo = new SiteInfo();
                    siteInfo.SiteName = (string)row["SiteName"];
                    siteInfo.LocalPath = GetFolder(row, "LocalPath", folder);
                    siteInfo.RemotePath = (string)row["RemotePath"];
                    siteInfo.CloudProvider = (string)row["CloudProvider"];
                    siteInfo.FilterRule = (string)row["FilterRule"];
                    // Assigning through the indexer lets a later row with the same site name
                    // replace the earlier one instead of throwing.
                    siteInfos[siteInfo.SiteName] = siteInfo;
                }

                SortedList filterRules = new SortedList();
                foreach (DataRow row in dataSet.Tables["Rule"].Rows)
                {
                    FilterRule filterRule = new FilterRule();
                    filterRule.Name = (string)row["Name"];
                    filterRule.FilePatterns = (string)row["FilePatterns"];
                    filterRule.SkipUnchanged = bool.Parse((string)row["SkipUnchanged"]);
                    filterRule.DeleteUploaded = bool.Parse((string)row["DeleteUploaded"]);
                    filterRules[filterRule.Name] = filterRule;
                }

                // Swapping in complete lists means readers never see a half-built list of sites or
                // rules.
                SiteInfos = siteInfos;
                FilterRules = filterRules;
                EventManager.WriteMessage(70, "LoadConfigInfo", EventLevel.Information, "Loaded settings " + ConfigFileName + " with " + siteInfos.Count + " sites.");
            }
            catch (Exception e)
            {
                EventManager.WriteMessage(74, "LoadConfigInfo", EventLevel.Error, "Load settings " + ConfigFileName + " failed with error:" + e.Message);
            }
        }

        static string GetFolder(DataRow row, string name, string baseFolder)
        {
            // Path.Combine returns the second path unchanged when it is absolute, so absolute
            // folders are kept as given. A relative value such as "Cache" lands under the settings
            // file's folder.
            string path = Path.Combine(baseFolder, (string)row[name]);
            // CreateDirectory does nothing for a folder that already exists, so repeated loads are
            // harmless.
            Directory.CreateDirectory(path);
            return path;
        }

        public static string GetTransactionLogFileName(DateTime date)
        {
            // Gives one log file per calendar day, named year-month-day with a .log extension.
            return Path.Combine(TransactionLogFolder, date.ToString("yyyy-MM-dd") + ".log");
        }

        public static string GetRealtimeJobNameSuffix()
        {
            return RealtimeJobNameSuffix;
        }

        public static FilterRule GetFilterRule(string name)
        {
            // An unknown name gives null, and a null name makes SortedList throw. The as cast also
            // gives null for an entry that is not a FilterRule.
            return FilterRules[name] as FilterRule;
        }
    }
}
