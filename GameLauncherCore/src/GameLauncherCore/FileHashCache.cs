using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Text;

namespace GameLauncherCore
{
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
}
