/*
 * Deletes files in the top level of the download cache folder, either all of them or those last
 * written before an age limit. Subfolders are not visited.
 */
using System;
using System.IO;

namespace ZalvaVia.GlobalObjects
{
    /// <summary>
    /// Keeps the download cache folder, where downloads are written before they are moved into place.
    /// </summary>
    public static class FileUtils
    {
        public static void ClearCachedFiles()
        {
            // Every file's write time is earlier than DateTime.MaxValue, so every file in the
            // folder is deleted.
            DeleteCachedFiles(DateTime.MaxValue);
        }

        public static void DeleteExpiredCachedFiles()
        {
            // With CachedFilesExpiredInHours at 24, only files last written more than 24 hours ago
            // are removed.
            DeleteCachedFiles(DateTime.Now.AddHours(-GlobalConfig.CachedFilesExpiredInHours));
        }

        static void DeleteCachedFiles(DateTime olderThan)
        {
            try
            {
                // A failure on any file ends the whole pass and is logged with id 30. Files not
                // yet reached stay until the next call.
                foreach (string file in Directory.GetFiles(GlobalConfig.CachedFilesFolder))
                {
                    if (File.GetLastWriteTime(file) < olderThan)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception e)
            {
                EventManager.WriteMessage(30, "DeleteCachedFiles", EventLevel.Error, "Delete cached files in " + GlobalConfig.CachedFilesFolder + " failed with error:" + e.Message);
            }
        }
    }
}
