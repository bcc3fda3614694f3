// Stand-in for the cloud storage service, which can't be had here: it keeps the cloud as a folder
// tree under GlobalConfig.CloudRootFolder on this machine, a cloud path "/a/b" being the folder
// <CloudRootFolder>/a/b. Sites name it with <CloudProvider>FolderCloudProvider</CloudProvider>.
using System.Collections.Generic;
using System.IO;
using ZalvaVia.GlobalObjects;

namespace ZalvaVia.Provider
{
    public class FolderCloudProvider : CloudProvider
    {
        public FolderCloudProvider(SiteInfo siteInfo) : base(siteInfo)
        {
        }

        static string GetPath(string cloudPath)
        {
            return Path.Combine(GlobalConfig.CloudRootFolder, cloudPath.Replace('\\', '/').Trim('/').Replace('/', Path.DirectorySeparatorChar));
        }

        protected override void ListFolder(string cloudPath, List<FileEntry> files, List<FileEntry> folders)
        {
            if (!Directory.Exists(GlobalConfig.CloudRootFolder))
            {
                throw new IOException("Cloud storage " + GlobalConfig.CloudRootFolder + " doesn't exist.");
            }
            DirectoryInfo folder = new DirectoryInfo(GetPath(cloudPath));
            if (!folder.Exists)
            {
                return;
            }
            foreach (FileSystemInfo entry in folder.GetFileSystemInfos())
            {
                FileEntry fileEntry = new FileEntry();
                fileEntry.FileName = entry.Name;
                fileEntry.LastWriteTime = entry.LastWriteTime.ToFileTime();
                fileEntry.FileAttributes = (int)entry.Attributes;
                if (entry is FileInfo)
                {
                    fileEntry.FileSize = ((FileInfo)entry).Length;
                    files.Add(fileEntry);
                }
                else
                {
                    folders.Add(fileEntry);
                }
            }
        }

        protected override void WriteBlock(string cloudPath, long offset, byte[] buffer, int count)
        {
            string path = GetPath(cloudPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = new FileStream(path, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
            {
                file.Position = offset;
                file.Write(buffer, 0, count);
            }
        }

        protected override int ReadBlock(string cloudPath, long offset, byte[] buffer)
        {
            using (FileStream file = new FileStream(GetPath(cloudPath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                file.Position = offset;
                int count = 0, read;
                while (count < buffer.Length && (read = file.Read(buffer, count, buffer.Length - count)) > 0)
                {
                    count += read;
                }
                return count;
            }
        }

        protected override void DeleteEntry(string cloudPath)
        {
            string path = GetPath(cloudPath);
            if (cloudPath.EndsWith("/"))
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
