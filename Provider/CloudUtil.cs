/*
 * Finds which configured site a local path belongs to and turns that local path into its cloud
 * path. Paths are compared without regard to case, and either slash works as a separator.
 * TestRemotePath checks that a folder lies inside a site's remote root and that the site's
 * provider can list the site's root.
 */
using System;
using System.Collections.Generic;
using ZalvaVia.GlobalObjects;

namespace ZalvaVia.Provider
{
    public static class CloudUtil
    {
        public static SiteInfo GetSiteInfoBySiteName(string siteName)
        {
            // An unknown site name gives null.
            return GlobalConfig.SiteInfos[siteName] as SiteInfo;
        }

        /// <summary>
        /// The site whose LocalPath holds the path, or null.
        /// </summary>
        public static SiteInfo GetSiteInfoByLocalPath(string localPath)
        {
            // SiteInfos is iterated in name order, so when site folders are nested, the first site
            // by name that holds the path wins.
            foreach (SiteInfo siteInfo in GlobalConfig.SiteInfos.Values)
            {
                if (GetRelativePath(siteInfo.LocalPath, localPath) != null)
                {
                    return siteInfo;
                }
            }
            return null;
        }

        public static bool IsMappedFolder(string localPath)
        {
            return GetSiteInfoByLocalPath(localPath) != null;
        }

        /// <summary>
        /// The remote path is the site's RemotePath with the path's part below LocalPath, joined with '/'.
        /// </summary>
        public static bool GetMappingInfo(SiteInfo siteInfo, string localPath, out string bucketId, out string remotePath)
        {
            // The bucket id is simply the site name.
            bucketId = siteInfo.SiteName;
            string relativePath = GetRelativePath(siteInfo.LocalPath, localPath);
            // For example, with LocalPath C:\Data and RemotePath "/backup/", the path
            // C:\Data\a\b.txt gives relative "/a/b.txt" and remote "/backup/a/b.txt". The site
            // root itself maps to RemotePath unchanged.
            remotePath = relativePath == null ? string.Empty : relativePath.Length == 0 ? siteInfo.RemotePath : siteInfo.RemotePath.TrimEnd('/') + relativePath;
            return relativePath != null;
        }

        public static bool TestRemotePath(SiteInfo siteInfo, string remoteFolder, out string errInfo)
        {
            errInfo = string.Empty;
            string root = siteInfo.RemotePath.TrimEnd('/');
            if (!remoteFolder.Equals(siteInfo.RemotePath, StringComparison.OrdinalIgnoreCase) && !remoteFolder.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase))
            {
                errInfo = "Remote folder " + remoteFolder + " is not under " + siteInfo.RemotePath + " of site " + siteInfo.SiteName + ".";
                return false;
            }
            using (CloudProvider provider = CloudBroker.GetProvider(siteInfo))
            {
                Dictionary<string, FileEntry> files = null;
                List<FileEntry> fileArray = null, folderArray = null;
                string cloudPath = string.Empty;
                // The listing covers the site's root, not remoteFolder. A null provider or a
                // failed listing both fail the test.
                if (provider == null || !provider.GetDirFileList(siteInfo.LocalPath, false, ref cloudPath, ref files, ref fileArray, ref folderArray))
                {
                    errInfo = "The cloud of site " + siteInfo.SiteName + " doesn't answer.";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The part of path below root, starting with '/', "" for root itself, or null when path is not under root.
        /// </summary>
        static string GetRelativePath(string root, string path)
        {
            root = root.Replace('\\', '/').TrimEnd('/');
            path = path.Replace('\\', '/').TrimEnd('/');
            if (path.Equals(root, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }
            // Requiring root plus "/" keeps C:/Data2 from counting as being under C:/Data.
            return path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase) ? path.Substring(root.Length) : null;
        }
    }
}
