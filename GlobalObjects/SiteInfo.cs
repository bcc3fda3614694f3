namespace ZalvaVia.GlobalObjects
{
    /// <summary>
    /// A local folder mapped to a folder of a cloud. CloudProvider names the provider class and
    /// FilterRule the rule that real-time uploads of this site go through.
    /// </summary>
    public class SiteInfo
    {
        public string SiteName = string.Empty;
        public string LocalPath = string.Empty;
        public string RemotePath = string.Empty;
        public string CloudProvider = string.Empty;
        public string FilterRule = string.Empty;
    }

    /// <summary>
    /// One entry of a cloud folder listing. LastWriteTime is a Windows file time.
    /// </summary>
    public class FileEntry
    {
        public string FileName = string.Empty;
        public long FileSize;
        public long LastWriteTime;
        public int FileAttributes;
    }
}
