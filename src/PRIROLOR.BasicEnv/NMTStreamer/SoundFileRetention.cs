/*
 * Removes stored sound data in two passes over the dated subdirectories of a Sound folder. Start
 * first deletes each subdirectory whose name does not parse as a yyyyMMdd date or whose date is
 * older than the retention period, and collects the rest in a list sorted by date. If any remain,
 * it then deletes the oldest ones one at a time while free space on the volume is below a kilobyte
 * limit and the oldest one left is at least two days old. DeletePath does the recursive removal
 * for both passes. Abort sets a flag that Start and DeletePath check between entries.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using MelroRen;

namespace NMTStreamer
{
    public class SoundFileRetention
    {
        /// <summary>
        /// Retention period in days; the first pass deletes directories dated before the current
        /// UTC time minus this many days.
        /// </summary>
        private uint m_days;
        private string m_soundStoragePath;
        /// <summary>
        /// Set by Abort and cleared at the beginning of Start, so an Abort issued before Start has
        /// no effect.
        /// </summary>
        private bool m_abort;
        /// <summary>
        /// Free-space threshold in KB used by the second pass of Start.
        /// </summary>
        private long m_spaceLimitKB;

        public SoundFileRetention(uint RetentionPeriodDays, string storagePath)
        {
            m_days = RetentionPeriodDays;
            m_soundStoragePath = Path.Combine(storagePath, "Sound");
            m_abort = false;

            // With AvailableFreeSpaceRequiredGB at 1.0 this is 1 × 1024 × 1024 + 138240 = 1186816
            // KB, since Math.Max of the two constants is always 138240.
            m_spaceLimitKB = Convert.ToInt64(StreamerManager.AvailableFreeSpaceRequiredGB*1024.0*1024.0 + Math.Max(138240, 115200));
        }

        public void Abort()
        {
            m_abort = true;
        }

        public void Start()
        {
            try
            {
                m_abort = false;
                DateTime now = DateTime.UtcNow;
                Directory.CreateDirectory(m_soundStoragePath);

                // Start by sorting all directories
                SortedList SortedDirectories = new SortedList();
                string[] Directories = Directory.GetDirectories(m_soundStoragePath);

                // Get all directories older than specified retention, then delete them
                int deletedDirectories = 0;
                int deletedFiles = 0;

                foreach (string dirpath in Directories)
                {
                    // Abort on request
                    if (m_abort)
                        break;

                    string dir = Path.GetFileName(dirpath);
                    int year = 0;
                    int month = 0;
                    int day = 0;
                    // The first eight characters of the name are read as year, month and day. A
                    // shorter name, non-digits or an impossible date throws, which sends the
                    // directory to the catch below, where it is deleted.
                    try
                    {
                        year = Int32.Parse(dir.Substring(0, 4));
                        month = Int32.Parse(dir.Substring(4, 2));
                        day = Int32.Parse(dir.Substring(6, 2));
                        // The directory date is midnight UTC, but the cutoff keeps the current
                        // time of day. With m_days = 7, a directory dated exactly seven days back
                        // is already older than the cutoff and is deleted.
                        DateTime dirdate = new DateTime(year, month, day, 0, 0, 0, 0, DateTimeKind.Utc);

                        // Add directories to sorted list if in range or delete
                        if (dirdate < now.AddDays(-m_days))
                            DeletePath(Path.Combine(m_soundStoragePath, dir), ref deletedDirectories, ref deletedFiles);
                        else
                            SortedDirectories.Add(dirdate, dir);

                    }
                    catch (Exception)
                    {
                        // Also reached when SortedList.Add throws because another name gave the
                        // same date; that directory is then deleted as unexpected. Its counts are
                        // kept apart from the retention totals logged after the loop.
                        int unexpectedFiles = 0;
                        int unexpectedDirectories = 0;
                        DeletePath(Path.Combine(m_soundStoragePath, dir), ref unexpectedDirectories, ref unexpectedFiles);
                        FileLog.WriteLine(this, FileLog.Category.E, String.Format("Deleting unexpected directory {0} and {1} files therein", dir, unexpectedFiles));
                    }

                }
                FileLog.WriteLine(this, FileLog.Category.I, String.Format("Deleted {0} directories and {1} files older than {2} days", deletedDirectories, deletedFiles, m_days));

                // The second pass runs only when some dated directories survived the first one.
                if (SortedDirectories.Count > 0)
                {
                    long freeKBytes;
                    bool deletedDataFile = false;
                    int freedDirectories = 0;
                    int freedFiles = 0;
                    // Each iteration re-reads free space and deletes at most the directory at
                    // index 0, which is the oldest because SortedList keeps DateTime keys in
                    // ascending order. The loop ends when free space reaches m_spaceLimitKB, when
                    // the oldest remaining directory is within two days of now (deletedDataFile
                    // false), or when the list is empty.
                    do
                    {
                        // Abort on request
                        if (m_abort)
                            break;

                        // Check disk state
                        long freeBytesAvailable = 0, totalNumberOfBytes = 0;
                        if (!(Diskspace.FreeBytesAvailable(m_soundStoragePath, ref freeBytesAvailable, ref totalNumberOfBytes)))
                            throw new IOException("FreeBytesAvailable failed");
                        freeKBytes = freeBytesAvailable / 1024;

                        if (SortedDirectories.Count == 0)
                        {
                            FileLog.WriteLine(this, FileLog.Category.E, "Unable to free more diskspace");
                            break;
                        }

                        // Delete one directory (unless it is too new - two days)
                        if (freeKBytes < m_spaceLimitKB)
                        {
                            string dir = (string)SortedDirectories.GetByIndex(0);
                            DateTime dt = (DateTime)SortedDirectories.GetKey(0);
                            if (dt < now.AddDays(-2))
                            {
                                SortedDirectories.RemoveAt(0);
                                DeletePath(Path.Combine(m_soundStoragePath, dir), ref freedDirectories, ref freedFiles);
                                deletedDataFile = true;
                            }
                            else
                                deletedDataFile = false;
                        }

                    } while ((freeKBytes < m_spaceLimitKB) && (deletedDataFile != false));

                    // Check disk state
                    long totalFree = 0, showBytesAvailable = 0;
                    // Measured again so the log reports the free space left after the deletions.
                    if (!(Diskspace.FreeBytesAvailable(m_soundStoragePath, ref totalFree, ref showBytesAvailable)))
                        throw new IOException("FreeBytesAvailable failed");
                    freeKBytes = totalFree / 1024;

                    FileLog.WriteLine(
                        this,
                        FileLog.Category.I,
  String.Format("Deleted {0} directories and {1} files. Free storage {2} MB. Storage limit {3} MB",
                                      freedDirectories, freedFiles, freeKBytes / 1024, m_spaceLimitKB / 1024));
                }

            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, FileLog.Category.E, ex.ToString());
                // The error is logged and then rethrown, so callers of Start still see the
                // exception.
                throw (ex);
            }
        }

        // Recursive delete of directories and files
        public void DeletePath(string path, ref int deletedDirectories, ref int deletedFiles)
        {
            // Deletes the files of path, recurses into each subdirectory, then removes path
            // itself. The ref counters accumulate across the recursion, so one pair sums a whole
            // tree, and every removed directory counts, path included. A missing path returns
            // without counting anything.
            try
            {
                if (!Directory.Exists(path))
                    return;

                string[] files = Directory.GetFiles(path);

                foreach (string file in files)
                {
                    // Abort on request
                    if (m_abort)
                        break;
                    // Each file and each subdirectory waits 200 ms first, so a directory with 50
                    // files takes at least 10 s to clear.
                    Thread.Sleep(200);
                    File.Delete(file);
                    deletedFiles++;
                }

                string[] directories = Directory.GetDirectories(path);

                foreach (string directory in directories)
                {
                    // Abort on request
                    if (m_abort)
                        break;
                    Thread.Sleep(200);
                    DeletePath(directory, ref deletedDirectories, ref deletedFiles);
                }

                // After an abort breaks out of the loops above, entries can remain, and
                // Directory.Delete then throws on the non-empty directory; the catch logs the
                // exception and rethrows it to the caller.
                Directory.Delete(path);
                deletedDirectories++;

            }
            catch (Exception e)
            {
                FileLog.WriteLine(this, FileLog.Category.E, "DeletePath " + path + " exception " + e.ToString());
                throw (e);
            }
        }

    }
}
