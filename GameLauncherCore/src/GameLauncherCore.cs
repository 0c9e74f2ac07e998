using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Xml.Serialization;

namespace GameLauncherCore
{
    public static class DiskSpaceEstimator
    {
        public struct FileChange
        {
            public long NewSize;
            public long OldSize;
            public long DownloadSize;

            public FileChange(long newSize, long oldSize, long downloadSize)
            {
                NewSize = newSize;
                OldSize = oldSize;
                DownloadSize = downloadSize;
            }
        }

        public const long SafetyMargin = 512L * 1024 * 1024;

        // files[] is in manifest order, which is the order the updater writes
        // and deletes. A delta file's patch is consumed as the file is
        // rewritten, so the bytes in flight at any moment are one delete plus
        // one write, and what is already on disk is never on disk a second time.
        public static long StreamingTargetPeak(IList<FileChange> files)
        {
            long peak = 0;
            long current = 0;
            for (int i = 0; i < files.Count; i++)
            {
                var f = files[i];
                peak = Math.Max(peak, current + f.NewSize);
                current += f.NewSize - f.OldSize;
            }
            return peak;
        }

        // Each DownloadFile holds its .tmp from open to flush, and the cap only
        // throttles at the moment a downloader asks for a file. So the peak is
        // that many of the manifest's largest download files together; it does
        // not shrink with the length of the patch list.
        public static long InFlightCachePeak(IList<FileChange> files, int filesInFlight)
        {
            if (filesInFlight < 1) filesInFlight = 1;
            var sizes = new List<long>(files.Count);
            for (int i = 0; i < files.Count; i++)
                if (files[i].DownloadSize > 0) sizes.Add(files[i].DownloadSize);
            sizes.Sort((s1, s2) => s2.CompareTo(s1));
            long sum = 0;
            for (int i = 0; i < sizes.Count && i < filesInFlight; i++)
                sum += sizes[i];
            return sum;
        }

        public static long InPlaceTargetGrowth(IList<FileChange> files)
        {
            long growth = 0;
            for (int i = 0; i < files.Count; i++)
            {
                long g = files[i].NewSize - files[i].OldSize;
                if (g > 0) growth += g;
            }
            return growth;
        }

        public static long IncrementalCachePeak(long largestPatchSize, long changedFilesSize, long largestChangedFile)
        {
            long modifiedFileBytes = Math.Min(changedFilesSize, 2L * largestPatchSize);
            return largestPatchSize + 2L * modifiedFileBytes + largestChangedFile;
        }

        public static List<KeyValuePair<string, long>> RequiredPerDrive(
            string rootDrive, long rootNeed, string cacheDrive, long cacheNeed)
        {
            var result = new List<KeyValuePair<string, long>>(2);
            if (String.Equals(rootDrive, cacheDrive, StringComparison.OrdinalIgnoreCase))
            {
                result.Add(new KeyValuePair<string, long>(
                    rootDrive, Math.Max(0L, rootNeed) + Math.Max(0L, cacheNeed) + SafetyMargin));
            }
            else
            {
                result.Add(new KeyValuePair<string, long>(rootDrive, Math.Max(0L, rootNeed) + SafetyMargin));
                result.Add(new KeyValuePair<string, long>(cacheDrive, Math.Max(0L, cacheNeed) + SafetyMargin));
            }
            return result;
        }
    }

    // Remembers the MD5 already computed for each file under a root, keyed on
    // what was hashed (path, size, write time) and filed next to the root as
    // <project>_filecache.data, so a file that has not changed since the last
    // verify is not read again. The path alone is not enough: a self-patch
    // needs the hash of a file it is in the middle of replacing, and that is
    // the old bytes only while length and write time still describe them.
    //
    // Files producing an unknown answer (locked, unreadable) are not cached:
    // the verify that wasn't trusted once must keep running every time.
    //
    // On reload every entry is stale. A lookup that asks for fresh entries
    // only accepts those set again in this process.
    internal sealed class FileHashCache
    {
        private struct Entry
        {
            public long Size;
            public long WriteTicks;
            public string Md5;
            public bool Fresh;
        }

        private const string HEADER = "DALTAVEX-FILECACHE 1";

        private readonly string root;
        private readonly string path;
        private readonly ConcurrentDictionary<string, Entry> entries =
            new ConcurrentDictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        private volatile bool dirty;

        public string FilePath { get { return path; } }

        public FileHashCache(string rootPath, string projectName)
        {
            root = PatchUtils.GetPathWithTrailingSeparatorChar(Path.GetFullPath(rootPath));
            path = root + projectName + "_filecache.data";
            Load();
        }

        public bool TryGet(FileInfo file, bool freshOnly, out string md5)
        {
            md5 = null;
            string key = KeyOf(file.FullName);
            if (key == null)
                return false;

            Entry e;
            if (!entries.TryGetValue(key, out e) || (freshOnly && !e.Fresh))
                return false;
            if (e.Size != file.Length || e.WriteTicks != file.LastWriteTimeUtc.Ticks)
                return false;

            md5 = e.Md5;
            return true;
        }

        // No FileInfo.Refresh(): the file may have been rewritten between the
        // hash and this call, and ticks + length would then describe new bytes
        // with the old hash.
        public void Set(FileInfo snapshot, string md5)
        {
            string key = KeyOf(snapshot.FullName);
            if (key == null || String.IsNullOrEmpty(md5))
                return;
            try
            {
                if (!snapshot.Exists)
                {
                    Remove(snapshot.FullName);
                    return;
                }
                entries[key] = new Entry {
                    Size = snapshot.Length,
                    WriteTicks = snapshot.LastWriteTimeUtc.Ticks,
                    Md5 = md5.ToLowerInvariant(),
                    Fresh = true
                };
                dirty = true;
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public void Set(string absolutePath, string md5)
        {
            Set(new FileInfo(absolutePath), md5);
        }

        public void Remove(string absolutePath)
        {
            string key = KeyOf(absolutePath);
            Entry dropped;
            if (key != null && entries.TryRemove(key, out dropped))
                dirty = true;
        }

        public void Save()
        {
            if (!dirty)
                return;
            dirty = false;

            string tmp = path + ".tmp";
            try
            {
                var sb = new StringBuilder(64 + entries.Count * 96);
                sb.Append(HEADER).Append('\n');

                // Drop entries whose file no longer exists. A file recreated after
                // a failure has a fresh write time, so a stale line can never match.
                var keys = new List<string>(entries.Keys);
                keys.Sort(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < keys.Count; i++)
                {
                    Entry e;
                    if (!entries.TryGetValue(keys[i], out e) || !File.Exists(root + keys[i]))
                        continue;
                    sb.Append(e.Md5).Append('\t')
                      .Append(e.Size.ToString(CultureInfo.InvariantCulture)).Append('\t')
                      .Append(e.WriteTicks.ToString(CultureInfo.InvariantCulture)).Append('\t')
                      .Append(keys[i]).Append('\n');
                }

                Directory.CreateDirectory(root);
                File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
                File.Move(tmp, path, true);
            }
            catch (Exception)
            {
                dirty = true;
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
            }
        }

        private void Load()
        {
            try
            {
                if (!File.Exists(path))
                    return;
                string[] lines = File.ReadAllLines(path, Encoding.UTF8);
                if (lines.Length == 0 || lines[0].Trim() != HEADER)
                    return;
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] parts = lines[i].Split('\t');
                    if (parts.Length != 4 || parts[0].Length != 32 || parts[3].Length == 0)
                        continue;
                    long size, ticks;
                    if (!Int64.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out size))
                        continue;
                    if (!Int64.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
                        continue;
                    string key = parts[3].Replace(PatchUtils.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                    // A key that escapes the root would let a tampered cache file
                    // vouch for bytes outside the install.
                    if (key.IndexOf("..", StringComparison.Ordinal) >= 0 || Path.IsPathRooted(key))
                        continue;
                    entries[key] = new Entry
                    {
                        Size = size,
                        WriteTicks = ticks,
                        Md5 = parts[0].ToLowerInvariant(),
                        Fresh = false
                    };
                }
            }
            catch (Exception)
            {
                entries.Clear();
            }
        }

        private string KeyOf(string absolutePath)
        {
            string full;
            try
            {
                full = Path.GetFullPath(absolutePath);
            }
            catch
            {
                return null;
            }
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || full.Length == root.Length)
                return null;
            return full.Substring(root.Length);
        }
    }

    // Cheap drive facts consulted before every parallel I/O decision. A drive
    // probed earlier in this process is taken from the cache rather than
    // probed again: a game folder does not move drives while running.
    internal static class DriveProbe
    {
        private static readonly ConcurrentDictionary<string, int> cache =
            new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public static int HashThreadsFor(string folder)
        {
            int cpu = Math.Clamp(Environment.ProcessorCount / 2, 1, 4);
            if (PatchParameters.FileHashThreads > 0)
                return Math.Clamp(PatchParameters.FileHashThreads, 1, 16);
            string root;
            try
            {
                root = Path.GetPathRoot(Path.GetFullPath(folder));
            }
            catch
            {
                return Math.Min(cpu, 2);
            }
            if (String.IsNullOrEmpty(root))
                return Math.Min(cpu, 2);
            return cache.GetOrAdd(root, d =>
            {
                bool? seekPenalty = IncursSeekPenalty(d);
                if (seekPenalty == true) return 1;
                if (seekPenalty == false) return cpu;
                return Math.Min(cpu, 2);
            });
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct STORAGE_PROPERTY_QUERY
        {
            public int PropertyId;
            public int QueryType;
            public byte AdditionalParameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DEVICE_SEEK_PENALTY_DESCRIPTOR
        {
            public uint Version;
            public uint Size;
            public byte IncursSeekPenalty;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFileW(
            string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
            uint creationDisposition, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(
            IntPtr device, uint ioControlCode, ref STORAGE_PROPERTY_QUERY inBuffer, uint inBufferSize,
            out DEVICE_SEEK_PENALTY_DESCRIPTOR outBuffer, uint outBufferSize,
            out uint bytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;
        private const int StorageDeviceSeekPenaltyProperty = 7;
        private const int PropertyStandardQuery = 0;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint OPEN_EXISTING = 3;

        // Returns whether reads on the drive pay a seek at every random
        // position (spinning media), or null when it cannot be said. The
        // device is opened without any access rights, which is enough for
        // this query.
        public static bool? IncursSeekPenalty(string driveRoot)
        {
            if (!OperatingSystem.IsWindows() || driveRoot.Length < 2 || driveRoot[1] != ':')
                return null;
            IntPtr device = IntPtr.Zero;
            try
            {
                device = CreateFileW(
                    "\\\\.\\" + driveRoot.Substring(0, 2), 0,
                    FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                if (device == IntPtr.Zero || device == INVALID_HANDLE_VALUE)
                    return null;
                var query = new STORAGE_PROPERTY_QUERY
                {
                    PropertyId = StorageDeviceSeekPenaltyProperty,
                    QueryType = PropertyStandardQuery
                };
                DEVICE_SEEK_PENALTY_DESCRIPTOR rsp;
                uint returned;
                if (!DeviceIoControl(device, IOCTL_STORAGE_QUERY_PROPERTY,
                        ref query, (uint)Marshal.SizeOf<STORAGE_PROPERTY_QUERY>(),
                        out rsp, (uint)Marshal.SizeOf<DEVICE_SEEK_PENALTY_DESCRIPTOR>(),
                        out returned, IntPtr.Zero) || returned < 9)
                    return null;
                return rsp.IncursSeekPenalty != 0;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (device != IntPtr.Zero && device != INVALID_HANDLE_VALUE)
                    CloseHandle(device);
            }
        }
    }

    public enum DownloadOutcome
    {
        Success,
        Failed,
        Corrupt,
        Cancelled
    }
}
