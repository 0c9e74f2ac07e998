/*
 * Keeps a text record of verified game files, with each file's size, last-write ticks and manifest
 * hash, so a later check can skip verification when nothing has changed. PathFor derives a
 * per-folder record name under the state directory. Write builds the record from the manifest list
 * and the files' current metadata. Matches rereads it and compares the header lines, the entry set
 * and each file's live metadata. Forget deletes the record; Write calls it on any failure, so a
 * stale record is not left behind to match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GameLauncherCore;

/// <summary>
/// Record of game files that already passed verification: size, last write time and the
/// manifest hash of each file, tied to one game folder, version and writer. Any difference in
/// path, version, file set, size, timestamp or hash is a mismatch. The record is written to a
/// temp file first and then moved into place.
/// </summary>
public static class VerifiedFilesRecord
{
    /// <summary>
    /// Every record starts with this line; a record with a different first line never matches.
    /// </summary>
    private const string Header = "rallavik-verified-files 1";

    public static string PathFor(string stateDirectory, string gameRoot)
    {
        // Uppercasing gives folders that differ only in case the same record file, and Matches
        // also compares the folder line ignoring case.
        string key = Normalize(gameRoot).ToUpperInvariant();
        byte[] hash;
        using (var sha256 = SHA256.Create())
            hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(key));
        var name = new StringBuilder("verified-");
        // The name uses the first 8 hash bytes as 16 lowercase hex characters, giving "verified-"
        // plus 16 hex digits plus ".txt".
        for (int index = 0; index < 8; index++)
            name.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        return Path.Combine(stateDirectory, "verified-files", name.Append(".txt").ToString());
    }

    public static bool Write(
        string recordPath,
        string gameRoot,
        string version,
        string writer,
        IReadOnlyList<VersionItem> files)
    {
        // With no record path or no file list, the method returns false and writes nothing.
        if (string.IsNullOrEmpty(recordPath) || files == null) return false;
        string temp = recordPath + ".tmp";
        try
        {
            string game = Normalize(gameRoot);
            var text = new StringBuilder();
            // The layout is the header, version, writer and folder lines, then one tab-separated
            // line per file; a null version or writer is stored empty, matching the ?? "" in
            // Matches.
            text.Append(Header).Append('\n')
                .Append(version ?? "").Append('\n')
                .Append(writer ?? "").Append('\n')
                .Append(game).Append('\n');
            for (int index = 0; index < files.Count; index++)
            {
                VersionItem item = files[index];
                var info = new FileInfo(Path.Combine(game, item.Path));
                if (!info.Exists || info.Length != item.FileSize)
                {
                    // A missing file or one of the wrong size invalidates any existing record.
                    Forget(recordPath);
                    return false;
                }
                // The path goes last so that Split with a count of 4 in Matches keeps any tab
                // inside the path in the final field.
                text.Append(item.FileSize.ToString(CultureInfo.InvariantCulture)).Append('\t')
                    .Append(info.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture)).Append('\t')
                    .Append(item.Md5Hash ?? "").Append('\t')
                    .Append(item.Path).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(recordPath));
            File.WriteAllText(temp, text.ToString(), new UTF8Encoding(false));
            // The full text goes to the .tmp file first and is then moved over any existing
            // record, so a partly written file is only ever the temp file.
            File.Move(temp, recordPath, true);
            return true;
        }
        catch (Exception)
        {
            // Failure cleanup: the temp file is removed and the old record is forgotten, so a
            // failed write never leaves a record that could still match.
            try { File.Delete(temp); }
            catch (Exception) { }
            Forget(recordPath);
            return false;
        }
    }

    public static bool Matches(
        string recordPath,
        string gameRoot,
        string version,
        string writer,
        IReadOnlyList<VersionItem> files)
    {
        if (string.IsNullOrEmpty(recordPath) || files == null) return false;
        try
        {
            if (!File.Exists(recordPath)) return false;
            string[] lines = File.ReadAllLines(recordPath, Encoding.UTF8);
            string game = Normalize(gameRoot);
            // The first four lines must equal the header, version, writer and normalized folder.
            if (lines.Length < 4 || lines[0] != Header || lines[1] != (version ?? "") ||
                lines[2] != (writer ?? "") || !string.Equals(lines[3], game, StringComparison.OrdinalIgnoreCase))
                return false;
            var records = new Dictionary<string, string[]>(StringComparer.Ordinal);
            for (int line = 4; line < lines.Length; line++)
            {
                // Empty lines, such as a trailing one, are skipped.
                if (lines[line].Length == 0) continue;
                string[] fields = lines[line].Split('\t', 4);
                // A row without four fields, or a path listed twice, rejects the whole record.
                if (fields.Length != 4 || records.ContainsKey(fields[3])) return false;
                records.Add(fields[3], fields);
            }
            // A record with more or fewer entries than the manifest fails.
            if (records.Count != files.Count) return false;
            for (int index = 0; index < files.Count; index++)
            {
                VersionItem item = files[index];
                if (!records.TryGetValue(item.Path, out string[] row)) return false;
                // NumberStyles.None accepts digits only, with no sign, spaces or separators.
                if (!long.TryParse(row[0], NumberStyles.None, CultureInfo.InvariantCulture, out long size) ||
                    size != item.FileSize)
                    return false;
                if (!long.TryParse(row[1], NumberStyles.None, CultureInfo.InvariantCulture, out long modified))
                    return false;
                // Hashes are compared ignoring case, so upper- and lowercase hex both match.
                if (!string.Equals(row[2], item.Md5Hash ?? "", StringComparison.OrdinalIgnoreCase))
                    return false;
                var info = new FileInfo(Path.Combine(game, item.Path));
                // The file on disk must still have the recorded size and exactly the recorded
                // write ticks, so a changed timestamp alone fails the match.
                if (!info.Exists || info.Length != size || info.LastWriteTimeUtc.Ticks != modified)
                    return false;
            }
            return true;
        }
        catch (Exception)
        {
            // Any read or parse error counts as a mismatch.
            return false;
        }
    }

    public static void Forget(string recordPath)
    {
        if (string.IsNullOrEmpty(recordPath)) return;
        // A delete that fails is ignored.
        try { File.Delete(recordPath); }
        catch (Exception) { }
    }

    /// <summary>
    /// A null root means the current directory, and trailing separators are trimmed so "C:\Games\"
    /// and "C:\Games" give the same key and folder line.
    /// </summary>
    private static string Normalize(string gameRoot) =>
        Path.GetFullPath(gameRoot ?? ".").TrimEnd(
            Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
}
