/*
 * Moves the launcher's loose state files out of the install folder into a LauncherData tree, and
 * exposes that tree's folders. Initialize runs under the sync lock: it clears the warnings, moves
 * settings, cached content, logs, the version file and the old downloads folder, sets Initialized,
 * then appends any warnings to a log. Every move goes through MoveLegacyFile, whose conflict and
 * failure policy depends on Kind, and Retry absorbs short-lived locks. The directory properties
 * build paths from the current root and create the folder on each read, so reading one before
 * Initialize creates it under the executable's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace GameLauncherCore
{
    // Keeps mutable launcher state under LauncherData in the install folder.
    public static class LauncherStorage
    {
        /// <summary>
        /// Picks how a move settles a conflict and how loudly it fails. Preference failures throw,
        /// while Version and Plain failures only add a warning. Plain files never get the copy
        /// fallback.
        /// </summary>
        private enum Kind
        {
            Plain,
            Preference,
            Version
        }

        /// <summary>
        /// Retry makes at most 5 attempts and sleeps 200 ms after each of the first 4 failures, so
        /// one action can wait about 800 ms before giving up.
        /// </summary>
        private const int MoveAttempts = 5;
        private const int RetryDelayMs = 200;
        private static readonly object sync = new object();
        /// <summary>
        /// Filled only by Initialize and the helpers it calls, all inside the sync lock, and
        /// cleared at the start of each Initialize.
        /// </summary>
        private static readonly List<string> warnings = new List<string>();

        /// <summary>
        /// Defaults to the running executable's folder. Path.GetDirectoryName returns null when
        /// ProcessPath is null, which falls back to AppContext.BaseDirectory. Initialize replaces
        /// this value with a full path.
        /// </summary>
        private static string root =
            Path.GetDirectoryName(Environment.ProcessPath) ?? AppContext.BaseDirectory;

        /// <summary>
        /// Set only after every move either succeeded or was downgraded to a warning. A Preference
        /// failure throws out of Initialize and leaves this false.
        /// </summary>
        public static bool Initialized { get; private set; }
        public static string RootDirectory => root;
        /// <summary>
        /// Every read calls Ensure, so asking for the path also creates the folder.
        /// </summary>
        public static string DataDirectory => Ensure("LauncherData");
        public static string SettingsDirectory => Ensure("LauncherData", "Settings");
        public static string CacheDirectory => Ensure("LauncherData", "Cache");
        public static string ContentDirectory => Ensure("LauncherData", "Cache", "Content");
        public static string DownloadsDirectory => Ensure("LauncherData", "Cache", "Downloads");
        public static string LogsDirectory => Ensure("LauncherData", "Logs");
        public static string VersionsDirectory => Ensure("LauncherData", "Versions");
        public static string LegacyDirectory => Ensure("LauncherData", "Legacy");

        public static IReadOnlyList<string> MigrationWarnings
        {
            get
            {
                // ToArray hands out a snapshot, so a later Initialize that clears the list does
                // not change what a caller already holds.
                lock (sync)
                    return warnings.ToArray();
            }
        }

        private static string Ensure(params string[] parts)
        {
            var path = root;
            foreach (var part in parts)
                path = Path.Combine(path, part);
            Directory.CreateDirectory(path);
            return path;
        }

        // True when path is the install folder (post-Initialize). False before
        // Initialize or for anywhere else.
        public static bool IsLauncherRoot(string path)
        {
            if (!Initialized)
                return false;
            // Both sides lose trailing separators and are compared ignoring case, so "...\Game\"
            // and "...\GAME" match. The argument is made absolute first; root already is.
            return string.Equals(
                Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar,
                    Path.AltDirectorySeparatorChar),
                root.TrimEnd(Path.DirectorySeparatorChar,
                    Path.AltDirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);
        }

        public static void Initialize(string installationDirectory = null)
        {
            lock (sync)
            {
                // A null argument keeps the current root but still normalizes it. All later moves
                // and directory properties resolve under this value.
                root = Path.GetFullPath(installationDirectory ?? root);
                warnings.Clear();

                foreach (var name in new[]
                         {
                             "settings.json", "settings.json.bak",
                             "games.json", "games.json.bak", "design_overrides.json"
                         })
                {
                    // Uses the Preference kind, so a failure here throws and aborts Initialize
                    // before Initialized is set.
                    MoveLegacyFile(
                        Path.Combine(root, name),
                        Path.Combine(SettingsDirectory, name),
                        Kind.Preference);
                }
                foreach (var name in new[] { "news_*.json", "forum_*.xml" })
                {
                    // The wildcard matches only files directly in the install folder; subfolders
                    // are not searched.
                    foreach (var path in
                             Directory.GetFiles(root, name, SearchOption.TopDirectoryOnly))
                    {
                        MoveLegacyFile(
                            path,
                            Path.Combine(ContentDirectory, Path.GetFileName(path)),
                            Kind.Plain);
                    }
                }
                foreach (var name in new[] { "patcher_log.txt", "gamelauncher_error_log.txt" })
                {
                    MoveLegacyFile(
                        Path.Combine(root, name),
                        Path.Combine(LogsDirectory, name),
                        Kind.Plain);
                }
                MoveLegacyFile(
                    Path.Combine(root, "Launcher_version.data"),
                    Path.Combine(VersionsDirectory, "Launcher_version.data"),
                    Kind.Version);

                var legacyDownloads = Path.Combine(root, "temp_Downloads");
                // A link is left alone so that the recursive move cannot empty the folder it
                // points to.
                if (Directory.Exists(legacyDownloads) && !IsReparsePoint(legacyDownloads))
                    MoveLegacyDirectory(legacyDownloads, DownloadsDirectory);

                Initialized = true;
                // Runs after the flag is set and inside the lock, so the log lands in the new
                // root's Logs folder.
                WriteWarnings();
            }
        }

        /// <summary>
        /// Moves the files first, then recurses into subfolders, mirroring the tree under
        /// destination. The source folder is removed only once it is empty, so any file left behind
        /// keeps it in place.
        /// </summary>
        private static void MoveLegacyDirectory(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
                MoveLegacyFile(file, Path.Combine(destination, Path.GetFileName(file)), Kind.Plain);
            foreach (var directory in Directory.GetDirectories(source))
            {
                if (IsReparsePoint(directory))
                {
                    // Never recursively move a link target or its contents.
                    warnings.Add("Skipped link: " + directory);
                    continue;
                }
                MoveLegacyDirectory(
                    directory,
                    Path.Combine(destination, Path.GetFileName(directory)));
            }
            try
            {
                if (Directory.GetFileSystemEntries(source).Length == 0)
                    Directory.Delete(source);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Handles one file. A missing source does nothing. If the destination exists with
        /// identical bytes, the source is dropped; otherwise LegacyWins decides whether the source
        /// is parked under Legacy or replaces the destination. With no destination, a rename is
        /// tried first, then a shared-read copy for non-Plain kinds.
        /// </summary>
        private static void MoveLegacyFile(string source, string destination, Kind kind)
        {
            if (!File.Exists(source))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);

            if (File.Exists(destination))
            {
                if (SameContent(source, destination))
                {
                    if (!Retry(() => DeleteFile(source)))
                        warnings.Add("Duplicate left in place: " + source);
                    return;
                }
                if (!LegacyWins(source, destination, kind))
                {
                    // The existing file wins; keep the old one recoverable under Legacy.
                    if (!Retry(() => File.Move(source, LegacyPath(source))))
                        warnings.Add("Conflicting copy left in place: " + source);
                    return;
                }
                // File.Replace puts the source's content at destination, moves the old destination
                // to the Legacy backup path and removes the source, all in one call.
                if (!Retry(() => File.Replace(source, destination, LegacyPath(destination), true)))
                    Fail(source, kind, "could not replace " + destination);
                return;
            }

            if (Retry(() => File.Move(source, destination)))
                return;
            // Rename failed: exact copy, then old one out.
            if (kind != Kind.Plain && CopyShared(source, destination))
            {
                if (!Retry(() => DeleteFile(source)))
                    warnings.Add("Copied, original still locked: " + source);
                return;
            }
            Fail(source, kind, "is locked or not accessible");
        }

        /// <summary>
        /// Preference wins only when the destination does not parse as a JSON object or array and
        /// the source does. Version wins whenever the source reads as a valid version, whatever the
        /// destination holds. Plain never wins, so the existing file is kept.
        /// </summary>
        private static bool LegacyWins(string source, string destination, Kind kind)
        {
            // A valid legacy preference replaces a corrupt target; a valid legacy version always wins.
            return kind switch
            {
                Kind.Preference => !IsJsonDocument(destination) && IsJsonDocument(source),
                Kind.Version => ReadVersion(source).IsValid,
                _ => false
            };
        }

        private static void Fail(string source, Kind kind, string reason)
        {
            var message = Path.GetFileName(source) + " " + reason + " (" + source + ")";
            if (kind == Kind.Preference)
                throw new IOException(message);
            warnings.Add(message);
        }

        private static bool Retry(Action action)
        {
            // FileNotFoundException counts as success because the file is already gone. Other IO
            // and access errors retry until MoveAttempts is reached. Any other exception type
            // propagates to the caller.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return true;
                }
                catch (FileNotFoundException)
                {
                    return true;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    if (attempt >= MoveAttempts)
                        return false;
                    Thread.Sleep(RetryDelayMs);
                }
            }
        }

        // Shared reads, then temp + atomic move.
        private static bool CopyShared(string source, string destination)
        {
            // The unique temp name next to destination is opened with CreateNew, so no existing
            // file is overwritten. The final File.Move does not overwrite either, and returns
            // false if the destination appeared in the meantime.
            var temp = destination + ".migrating-" + Guid.NewGuid().ToString("N");
            try
            {
                // ReadWrite and Delete sharing let this read succeed while another handle has the
                // file open for writing.
                using (var input = new FileStream(
                           source, FileMode.Open, FileAccess.Read,
                           FileShare.ReadWrite | FileShare.Delete))
                using (var output = new FileStream(temp, FileMode.CreateNew, FileAccess.Write))
                {
                    input.CopyTo(output);
                }
                File.Move(temp, destination);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
            finally
            {
                // After a successful move the temp file is already gone. Otherwise this deletes a
                // partial copy.
                try
                {
                    if (File.Exists(temp))
                        File.Delete(temp);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
            }
        }

        private static void DeleteFile(string path)
        {
            if (!File.Exists(path))
                return;
            // Clearing the attributes first lets read-only files be deleted, which File.Delete
            // otherwise refuses.
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }

        private static string LegacyPath(string path)
        {
            return Path.Combine(
                LegacyDirectory,
                Path.GetFileName(path) + "." +
                DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "-" +
                Guid.NewGuid().ToString("N")[..8] + ".bak");
        }

        private static bool SameContent(string first, string second)
        {
            try
            {
                using var a = new FileStream(first, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete);
                using var b = new FileStream(second, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete);
                // Different lengths settle the answer without reading. Each chunk read from a is
                // matched by reading the same count from b, looping because Read may return fewer
                // bytes than requested.
                if (a.Length != b.Length)
                    return false;
                var one = new byte[81920];
                var two = new byte[81920];
                while (true)
                {
                    var count = a.Read(one, 0, one.Length);
                    if (count == 0)
                        return true;
                    for (var offset = 0; offset < count;)
                    {
                        var other = b.Read(two, offset, count - offset);
                        if (other == 0)
                            return false;
                        offset += other;
                    }
                    if (!one.AsSpan(0, count).SequenceEqual(two.AsSpan(0, count)))
                        return false;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // Any open or read error reports the files as different. This sends the caller to
                // the conflict path instead of deleting the source.
                return false;
            }
        }

        private static bool IsJsonDocument(string path)
        {
            try
            {
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete);
                // Trailing commas and comments are tolerated. Only an object or array root counts,
                // so a file holding just a number or null is treated as corrupt, as is a missing
                // or unreadable file.
                using var document = System.Text.Json.JsonDocument.Parse(stream,
                    new System.Text.Json.JsonDocumentOptions
                    {
                        AllowTrailingCommas = true,
                        CommentHandling = System.Text.Json.JsonCommentHandling.Skip
                    });
                return document.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object ||
                    document.RootElement.ValueKind == System.Text.Json.JsonValueKind.Array;
            }
            catch (Exception e) when (e is System.Text.Json.JsonException || e is IOException ||
                e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static VersionCode ReadVersion(string path)
        {
            try
            {
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete);
                using var reader = new StreamReader(stream);
                // Converts the whole text through VersionCode's explicit string conversion. Read
                // errors yield default(VersionCode), and LegacyWins then checks IsValid on it.
                return (VersionCode)reader.ReadToEnd();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return default(VersionCode);
            }
        }

        private static bool IsReparsePoint(string path)
        {
            // Symbolic links and junctions carry the ReparsePoint attribute.
            return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
        }

        private static void WriteWarnings()
        {
            // Appends one block per Initialize: a local timestamp line followed by each warning.
            // Write errors are swallowed so that logging cannot make Initialize fail.
            if (warnings.Count == 0)
                return;
            try
            {
                File.AppendAllLines(
                    Path.Combine(LogsDirectory, "storage_migration.txt"),
                    new[] { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }.Concat(warnings));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
        }
    }
}
