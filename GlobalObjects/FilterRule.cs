using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ZalvaVia.GlobalObjects
{
    /// <summary>
    /// Decides which files a job uploads. FilePatterns holds wildcards such as "*.txt;*.doc";
    /// SkipUnchanged skips a file whose cloud copy is at least as new, and DeleteUploaded deletes
    /// such a file instead.
    /// </summary>
    public class FilterRule
    {
        public string Name = string.Empty;
        public string FilePatterns = "*";
        public bool SkipUnchanged;
        public bool DeleteUploaded;

        public bool IsFileSyncDateNeeded()
        {
            return SkipUnchanged || DeleteUploaded;
        }

        public bool IsSkipFile(string fileName, DateTime cloudDate)
        {
            return !IsPatternMatched(Path.GetFileName(fileName)) || (SkipUnchanged && IsCloudCopyCurrent(fileName, cloudDate));
        }

        public bool IsDeleteFile(string fileName, DateTime cloudDate)
        {
            return DeleteUploaded && IsCloudCopyCurrent(fileName, cloudDate);
        }

        static bool IsCloudCopyCurrent(string fileName, DateTime cloudDate)
        {
            return cloudDate != DateTime.MinValue && cloudDate >= File.GetLastWriteTime(fileName);
        }

        bool IsPatternMatched(string name)
        {
            foreach (string pattern in FilePatterns.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string regex = "^" + Regex.Escape(pattern.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                if (Regex.IsMatch(name, regex, RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
