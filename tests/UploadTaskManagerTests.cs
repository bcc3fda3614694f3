/*
 * Runs uploads end to end against the shared program, through both batch files dropped in the
 * real-time jobs folder and direct AddUploadFileInfo calls. Each upload's outcome is read back
 * from today's transaction log and from the fixture's cloud folder. The site's filter rule and its
 * local path decide what is uploaded and where it goes. Batch tests take the upload queue's lock
 * while the upload thread is idle, so only the test's own records are in the queue when it checks
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;
using ZalvaVia.GlobalObjects;
using ZalvaVia.Provider;
using ZalvaVia.Tasks;

namespace ZalvaVia.Tests
{
    [Collection("Program")]
    public class UploadTaskManagerTests
    {
        /// <summary>
        /// The upload thread's private static loading flag, read by reflection inside Load.
        /// </summary>
        static readonly FieldInfo isLoadingFile = typeof(UploadTaskManager).GetField("isLoadingFile", BindingFlags.NonPublic | BindingFlags.Static);

        readonly ProgramFixture program;
        public UploadTaskManagerTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void BatchAndAddedFilesAreUploadedThroughTheSiteRule()
        {
            // The site's filter rule object is changed in place to allow only *.txt, and the
            // finally block puts its patterns back.
            FilterRule rule = GlobalConfig.GetFilterRule(program.Site.FilterRule);
            string patterns = rule.FilePatterns;
            rule.FilePatterns = "*.txt";
            try
            {
                // A unique folder name keeps these files and their log entries apart from other
                // tests and earlier runs.
                string name = NewName("e2e");
                string folder = Path.Combine(program.Site.LocalPath, name);
                string included = ProgramFixture.WriteFile(Path.Combine(folder, "sub", "a.txt"), "batch " + name);
                string excluded = ProgramFixture.WriteFile(Path.Combine(folder, "b.dat"), "excluded");
                string added = ProgramFixture.WriteFile(Path.Combine(folder, "c.txt"), "added " + name);
                // This file lies outside the site's local path, so it maps to no site.
                string outside = ProgramFixture.WriteFile(Path.Combine(program.Root, "Outside", name + ".txt"), "outside");

                // The skipped files come first, so the one upload thread has handled them once the
                // file after them is logged. The \??\ prefix of a kernel path is dropped.
                string batch = WriteBatch(Join(Record(excluded), Record(outside), Record(@"\??\" + included)));
                // A new file is accepted, queued under user "tester" and process "editor".
                Assert.True(UploadTaskManager.AddUploadFileInfo("tester", "editor", added));
                // Runs once the complete batch is in the jobs folder. The wait below shows it gets
                // consumed and deleted.
                UploadTaskManager.ProcessBatchFile();

                // Both uploads must be logged and the batch file gone before anything is checked.
                Assert.True(ProgramFixture.WaitFor(() => !File.Exists(batch) && ProgramFixture.Logged(included).Count > 0 && ProgramFixture.Logged(added).Count > 0));

                // The remote folder mirrors the local subfolder under the site's RemotePath.
                string remote = program.Site.RemotePath + "/" + name;
                AsyncTask task = Assert.Single(ProgramFixture.Logged(included));
                Assert.Equal(TaskState.Succeeded, task.State);
                Assert.Equal(remote + "/sub/a.txt", task.RemoteFileName);
                // Batch entries are logged with process "system". Files added directly keep the
                // process they were added with.
                Assert.Equal("system", task.ProcessName);
                Assert.Equal(File.ReadAllText(included), File.ReadAllText(program.CloudPath(remote + "/sub/a.txt")));

                task = Assert.Single(ProgramFixture.Logged(added));
                Assert.Equal(TaskState.Succeeded, task.State);
                Assert.Equal(remote + "/c.txt", task.RemoteFileName);
                Assert.Equal("tester", task.UserName);
                Assert.Equal("editor", task.ProcessName);
                Assert.Equal(File.ReadAllText(added), File.ReadAllText(program.CloudPath(remote + "/c.txt")));

                Assert.Empty(ProgramFixture.Logged(excluded));
                Assert.Empty(ProgramFixture.Logged(outside));
                Assert.False(File.Exists(program.CloudPath(remote + "/b.dat")));
                // Searches the whole cloud folder, so the outside file went nowhere at all.
                Assert.Empty(Directory.GetFiles(GlobalConfig.CloudRootFolder, name + ".txt", SearchOption.AllDirectories));
            }
            finally
            {
                rule.FilePatterns = patterns;
            }
        }

        [Fact]
        public void AFileIsQueuedOnceUntilTheWorkerTakesIt()
        {
            string name = NewName("dup");
            string file = ProgramFixture.WriteFile(Path.Combine(program.Site.LocalPath, name, "d.txt"), "one");

            // Holding the queue's lock keeps the upload thread from taking the file in between.
            lock (UploadTaskManager.waitingUploadFileInfoQueue)
            {
                // While the test holds the lock, the file stays in the queue, so a second add of
                // the same path returns false.
                Assert.True(UploadTaskManager.AddUploadFileInfo("tester", "editor", file));
                Assert.False(UploadTaskManager.AddUploadFileInfo("tester", "editor", file));
                Assert.Single(UploadTaskManager.waitingUploadFileInfoQueue, i => i.FileName == file);
            }
            // Once the lock is released, the worker uploads the file once.
            Assert.True(ProgramFixture.WaitFor(() => ProgramFixture.Logged(file).Count == 1));

            // Once taken, the file may be queued again.
            File.WriteAllText(file, "two");
            Assert.True(UploadTaskManager.AddUploadFileInfo("tester", "editor", file));
            Assert.True(ProgramFixture.WaitFor(() => ProgramFixture.Logged(file).Count == 2));
            // The second upload replaced the cloud copy with the new content.
            Assert.Equal("two", File.ReadAllText(program.CloudPath(program.Site.RemotePath + "/" + name + "/d.txt")));
        }

        [Fact]
        public void BatchParsingStopsAtABrokenRecordAndKeepsTheRecordsBefore()
        {
            // Missing files: the upload thread drops them once queued.
            string first = Path.Combine(program.Site.LocalPath, NewName("parse"), "first.txt");
            byte[][] tails =
            {
                new byte[] { 1, 2 },                                // shorter than a record length
                Record(first + ".cut").Take(10).ToArray(),          // a record longer than the rest of the file
                Join(Record("", 40000), Record(first + ".after")),  // a name over 32768 bytes
                Record(first),                                      // the same name again is queued once
            };
            foreach (byte[] tail in tails)
            {
                string batch;
                List<string> queued;
                // Each batch is a valid record followed by a bad or repeated tail. Load still
                // reports success and keeps the record that came before.
                Assert.True(Load(Join(Record(first), tail), out batch, out queued));
                Assert.Equal(new[] { first }, queued);
                // The batch file is gone after Load, whatever its tail held.
                Assert.False(File.Exists(batch));
            }
        }

        [Fact]
        public void LocalPathsMapToTheSiteAndItsRemotePath()
        {
            SiteInfo site = program.Site;
            // Joins with a backslash, so the mapping below must turn it into a forward slash.
            string file = site.LocalPath + @"\a\b.txt";
            // Shares the site's path as a prefix but is not inside it, so matching has to stop at
            // folder boundaries.
            string sibling = site.LocalPath + "X";
            string bucketId, remotePath;

            Assert.Same(site, CloudUtil.GetSiteInfoByLocalPath(file));
            Assert.Same(site, CloudUtil.GetSiteInfoByLocalPath(site.LocalPath));
            Assert.Null(CloudUtil.GetSiteInfoByLocalPath(sibling));
            Assert.Null(CloudUtil.GetSiteInfoByLocalPath(Path.Combine(sibling, "b.txt")));

            Assert.True(CloudUtil.GetMappingInfo(site, file, out bucketId, out remotePath));
            // a\b.txt under the site maps to RemotePath/a/b.txt.
            Assert.Equal(site.RemotePath + "/a/b.txt", remotePath);
            Assert.True(CloudUtil.GetMappingInfo(site, site.LocalPath, out bucketId, out remotePath));
            Assert.Equal(site.RemotePath, remotePath);
            // Mapping fails for a path outside the site and returns false.
            Assert.False(CloudUtil.GetMappingInfo(site, Path.Combine(sibling, "b.txt"), out bucketId, out remotePath));
        }

        static string NewName(string prefix)
        {
            return prefix + "-" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// One batch record: its length, a checksum, a file time, the name's length in bytes and the UTF-16 name.
        /// </summary>
        static byte[] Record(string name, int nameLength = -1)
        {
            // The header is four fields of 4, 4, 8 and 4 bytes, so the first field, 20 + name
            // bytes, covers the whole record. For example, "a" gives 22. The checksum is written
            // as 0.
            byte[] bytes = Encoding.Unicode.GetBytes(name);
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(20 + bytes.Length);
            writer.Write(0);
            writer.Write(DateTime.Now.ToFileTime());
            // nameLength lets a record declare a length other than its real byte count. For
            // example, Record("", 40000) declares 40000 bytes but holds none.
            writer.Write(nameLength < 0 ? bytes.Length : nameLength);
            writer.Write(bytes);
            return stream.ToArray();
        }

        static byte[] Join(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        // Written under another name first, so no one loads it half written.
        static string WriteBatch(byte[] content)
        {
            // The file is named with the real-time job suffix, but the ".tmp" copy does not end
            // with that suffix, so the jobs-folder scan ignores it until the move.
            string batch = Path.Combine(GlobalConfig.RealTimeJobsFolder, NewName("batch") + GlobalConfig.GetRealtimeJobNameSuffix());
            File.WriteAllBytes(batch + ".tmp", content);
            File.Move(batch + ".tmp", batch);
            return batch;
        }

        /// <summary>
        /// Loads a batch file in place of the upload thread and returns what it queued. The thread
        /// sets its loading flag under the queue's lock, so while the test holds that lock with the
        /// flag clear the thread neither loads nor takes anything.
        /// </summary>
        static bool Load(byte[] content, out string batch, out List<string> queued)
        {
            Queue<UploadFileInfo> queue = UploadTaskManager.waitingUploadFileInfoQueue;
            // Retries every 50 ms for up to 15 s, then throws.
            for (int waited = 0; waited < 15000; waited += 50)
            {
                lock (queue)
                {
                    // Proceeds only when the queue is empty, no load is in progress and no batch
                    // is waiting. After that, everything in the queue came from this batch.
                    if (queue.Count == 0 && !(bool)isLoadingFile.GetValue(null) &&
                        Directory.GetFiles(GlobalConfig.RealTimeJobsFolder, "*" + GlobalConfig.GetRealtimeJobNameSuffix()).Length == 0)
                    {
                        batch = WriteBatch(content);
                        // Loads on the test thread while the lock is held, so the upload thread
                        // can neither load nor take entries meanwhile.
                        bool loaded = UploadTaskManager.LoadUploadFileList();
                        // Copies the queued names before the lock is released and the worker
                        // starts taking them.
                        queued = queue.Select(i => i.FileName).ToList();
                        UploadTaskManager.ProcessBatchFile();
                        return loaded;
                    }
                }
                // Between attempts, leftover batches are processed so the folder can drain.
                UploadTaskManager.ProcessBatchFile();
                Thread.Sleep(50);
            }
            throw new TimeoutException("The upload queue didn't empty.");
        }
    }
}
