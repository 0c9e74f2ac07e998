using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace GameLauncherCore
{
    // The patch engine: checks a root folder against the manifest VersionInfo.info at versionInfoURL, downloads the
    // files that are missing or wrong (from the manifest's folder + each file's Path) and puts them in place. A game is
    // patched in its root; the launcher's files are staged for the SelfPatcher, which copies them over the launcher.
    public class GameLauncherPatcher
    {
        private const string LAUNCHER_NAME = "Launcher";
        private const int DOWNLOAD_CONCURRENCY = 4;

        private static readonly HttpClient http = new HttpClient();

        private readonly string root;
        private readonly string versionInfoURL;
        private readonly object sync = new object();
        private PatcherAsyncListener listener;
        private PatchManager comms;
        private CancellationTokenSource cts = new CancellationTokenSource();

        // The staged tree of a self-patching run: the launcher folder's layout, handed to the SelfPatcher.
        internal static string SelfPatchFolder => Path.Combine(LauncherStorage.DownloadsDirectory, "SelfPatch");

        // useAbsoluteStartPath: rootPath is taken as given (a relative one against the current directory);
        // otherwise a relative rootPath is resolved against the launcher's own folder.
        public GameLauncherPatcher(string rootPath, string versionInfoURL, bool useAbsoluteStartPath)
        {
            root = useAbsoluteStartPath ? Path.GetFullPath(rootPath) : Path.GetFullPath(rootPath, AppContext.BaseDirectory);
            this.versionInfoURL = versionInfoURL;
        }

        public GameLauncherPatcher SetListener(PatcherAsyncListener listener)
        {
            this.listener = listener;
            return this;
        }

        public bool IsRunning { get; private set; }
        public PatchOperation Operation { get; private set; }
        public PatchResult Result { get; private set; }
        public PatchFailReason FailReason { get; private set; }
        public string NewVersion { get; private set; } = "";

        public void Cancel()
        {
            lock (sync)
            {
                if (!IsRunning)
                    return;
                comms.Cancel = true;
                cts.Cancel();
            }
        }

        public bool CheckForUpdates(bool verifyFiles)
        {
            return Start(PatchOperation.CheckForUpdates, async () =>
            {
                bool self = LauncherStorage.IsLauncherRoot(root);
                VersionInfo info = await FetchManifestAsync(self);
                VersionCode installed = InstalledVersion(info);
                if (!installed.IsValid || installed < (VersionCode)info.Version)
                    return PatchResult.Success;
                if (verifyFiles && FindOutdatedFiles(info, self, 100f).Count > 0)
                    return PatchResult.Success;
                return PatchResult.AlreadyUpToDate;
            });
        }

        public bool Run(bool selfPatching)
        {
            return Start(selfPatching ? PatchOperation.ApplyPatch : PatchOperation.Patching, async () =>
            {
                VersionInfo info = await FetchManifestAsync(selfPatching);
                List<VersionItem> outdated = FindOutdatedFiles(info, selfPatching, 30f);
                if (outdated.Count == 0 && InstalledVersion(info).CompareTo((VersionCode)info.Version) == 0)
                    return PatchResult.AlreadyUpToDate;

                string folder = selfPatching ? SelfPatchFolder : DownloadFolder();
                if (selfPatching && Directory.Exists(folder))
                    Directory.Delete(folder, true);
                if (outdated.Count > 0)
                {
                    CheckFreeSpace(outdated, folder);
                    await DownloadAsync(outdated, folder);
                }

                if (selfPatching)
                {
                    // The staged tree carries the launcher's new version file where LauncherStorage keeps it.
                    WriteVersionFile(Path.Combine(folder, "LauncherData", "Versions"), info);
                    return PatchResult.Success;
                }

                SetStage(PatchStage.ApplyingPatch);
                PublishStatus(Localization.Get(LocalizationID.UpdatingX, info.Name));
                FileHashCache cache = new FileHashCache(root, info.Name);
                foreach (VersionItem file in outdated)
                {
                    string target = LocalPath(root, file.Path);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Move(LocalPath(folder, file.Path), target, true);
                    // The downloader checked the size and MD5 of what it fetched.
                    cache.Set(target, file.Md5Hash);
                }
                cache.Save();
                WriteVersionFile(root, info);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                comms.LogToFile($"{info.Name} {info.Version}: {outdated.Count} file(s) updated in {root}");
                return PatchResult.Success;
            });
        }

        // Starts <selfPatcherExecutable> <stagedFolder> <launcherFolder> <launcherPid> <postSelfPatchExecutable>
        // and ends this process; the SelfPatcher copies the staged tree over the launcher folder and starts the last.
        public bool ApplySelfPatch(string selfPatcherExecutable, string postSelfPatchExecutable)
        {
            return Start(PatchOperation.ApplySelfPatch, () =>
            {
                SetStage(PatchStage.ApplySelfPatch);
                if (string.IsNullOrEmpty(selfPatcherExecutable) || !File.Exists(selfPatcherExecutable))
                    throw new PatchFailure(PatchFailReason.SelfPatcherNotFound, selfPatcherExecutable);

                ProcessStartInfo start = new ProcessStartInfo(selfPatcherExecutable)
                {
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(selfPatcherExecutable)),
                    ArgumentList = { SelfPatchFolder, root, Environment.ProcessId.ToString(), postSelfPatchExecutable ?? "" }
                };
                comms.LogToFile("Starting the SelfPatcher: " + selfPatcherExecutable);
                Process.Start(start);
                Environment.Exit(0);
                return Task.FromResult(PatchResult.Success);
            });
        }

        // Runs an operation off the calling thread; Result, FailReason and IsRunning are final before OnFinish.
        private bool Start(PatchOperation operation, Func<Task<PatchResult>> body)
        {
            lock (sync)
            {
                if (IsRunning)
                    return false;
                IsRunning = true;
                Operation = operation;
                Result = PatchResult.Failed;
                FailReason = PatchFailReason.None;
                comms = new PatchManager(listener);
                cts = new CancellationTokenSource();
            }

            Task.Run(async () =>
            {
                PatchResult result = PatchResult.Failed;
                PatchFailReason reason = PatchFailReason.None;
                string detail = null;
                try
                {
                    comms.SetOverallRange(0, 100);
                    result = await body();
                }
                catch (PatchFailure failure)
                {
                    reason = failure.Reason;
                    detail = failure.Detail;
                }
                // One raised while the files are checked side by side.
                catch (AggregateException e) when (e.InnerException is PatchFailure failure)
                {
                    reason = failure.Reason;
                    detail = failure.Detail;
                }
                catch (Exception e)
                {
                    if (!comms.Cancel)
                        comms.LogToFile(e);
                    reason = PatchErrorCodes.ReasonForException(e);
                }

                if (result == PatchResult.Failed)
                {
                    if (comms.Cancel)
                        reason = PatchFailReason.Cancelled;
                    string code = PatchErrorCodes.ForReason(reason);
                    comms.LogToFile($"ERROR {code}: {PatchErrorCodes.Description(code, false)}" + (detail == null ? "" : " (" + detail + ")"));
                }

                lock (sync)
                {
                    Result = result;
                    FailReason = reason;
                    IsRunning = false;
                }
                listener?.Finish();
            });
            return true;
        }

        private async Task<VersionInfo> FetchManifestAsync(bool self)
        {
            SetStage(self ? PatchStage.FetchingSelfPatchManifest : PatchStage.FetchingBuildManifest);
            PublishStatus(Localization.Get(LocalizationID.GettingVersionInfo));

            string xml;
            try
            {
                using HttpResponseMessage response = await http.GetAsync(HostMirrors.NoCache(versionInfoURL), cts.Token);
                if (!response.IsSuccessStatusCode)
                    throw new PatchFailure(PatchFailReason.CantVerifyVersionInfo, $"{versionInfoURL}: {(int)response.StatusCode}");
                xml = await response.Content.ReadAsStringAsync(cts.Token);
            }
            catch (HttpRequestException e)
            {
                throw new PatchFailure(PatchFailReason.DownloadError, $"{versionInfoURL}: {e.Message}");
            }

            VersionInfo info;
            try
            {
                info = VersionInfo.Parse(xml);
            }
            catch (InvalidOperationException e)
            {
                throw new PatchFailure(PatchFailReason.XmlDeserializeError, e.Message);
            }

            VersionCode version = (VersionCode)info.Version;
            if (!version.IsValid || version < InstalledVersion(info))
                throw new PatchFailure(PatchFailReason.InvalidVersionCode, info.Version);

            NewVersion = info.Version;
            comms.LogToFile($"{info.Name} {info.Version}: {info.Files.Count} file(s) in the manifest");
            // The listener may add ignored paths: the file list is read after this.
            listener?.VersionInfoFetched(info);
            return info;
        }

        // Checks each listed file that is not under an ignored path: size first, then MD5 (cached per root).
        private List<VersionItem> FindOutdatedFiles(VersionInfo info, bool self, float overallSpan)
        {
            SetStage(self ? PatchStage.VerifyingSelfPatchFiles : PatchStage.VerifyingPatchFiles);
            PublishStatus(Localization.Get(Operation == PatchOperation.CheckForUpdates
                ? LocalizationID.CheckingForUpdates : LocalizationID.CalculatingFilesToDownload));

            List<VersionItem> files = info.Files.Where(f => !IsIgnored(info, f.Path)).ToList();
            comms.SetOverallRange(0, overallSpan);
            FileCheckProgress progress = new FileCheckProgress(comms, files.Sum(f => f.FileSize), true);
            FileHashCache cache = new FileHashCache(root, info.Name);
            ConcurrentDictionary<VersionItem, bool> outdated = new ConcurrentDictionary<VersionItem, bool>();
            object countLock = new object();
            long checkedSize = 0;
            int done = 0;

            Parallel.ForEach(files, new ParallelOptions
            {
                MaxDegreeOfParallelism = DriveProbe.HashThreadsFor(root),
                CancellationToken = cts.Token
            }, file =>
            {
                if (!IsIntact(cache, LocalPath(root, file.Path), file))
                    outdated[file] = true;
                progress.Report(Interlocked.Add(ref checkedSize, file.FileSize));
                lock (countLock)
                    listener?.FilesProcessedCountChanged(++done, files.Count);
            });
            cache.Save();

            comms.LogToFile($"{files.Count - outdated.Count}/{files.Count} file(s) up to date in {root}");
            return files.Where(outdated.ContainsKey).ToList();
        }

        private static bool IsIntact(FileHashCache cache, string path, VersionItem item)
        {
            FileInfo file = new FileInfo(path);
            if (!file.Exists || file.Length != item.FileSize)
                return false;
            if (!cache.TryGet(file, false, out string md5))
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    md5 = Convert.ToHexStringLower(MD5.HashData(stream));
                cache.Set(file, md5);
            }
            return string.Equals(md5, item.Md5Hash, StringComparison.OrdinalIgnoreCase);
        }

        private void CheckFreeSpace(List<VersionItem> files, string folder)
        {
            SetStage(PatchStage.CheckingFreeDiskSpace);
            PublishStatus(Localization.Get(LocalizationID.CheckingFreeDiskSpace));

            List<DiskSpaceEstimator.FileChange> changes = files.Select(f =>
            {
                FileInfo old = new FileInfo(LocalPath(root, f.Path));
                return new DiskSpaceEstimator.FileChange(f.FileSize, old.Exists ? old.Length : 0, f.FileSize);
            }).ToList();

            foreach (KeyValuePair<string, long> need in DiskSpaceEstimator.RequiredPerDrive(
                         DriveOf(root), DiskSpaceEstimator.InPlaceTargetGrowth(changes),
                         DriveOf(folder), changes.Sum(c => c.DownloadSize)))
            {
                long free = new DriveInfo(need.Key).AvailableFreeSpace;
                if (free < need.Value)
                    throw new PatchFailure(PatchFailReason.InsufficientSpace,
                        $"{PatchUtils.ToMegabytes(need.Value)}MB needed on {need.Key}, {PatchUtils.ToMegabytes(free)}MB free");
            }
        }

        // The mounted drive that holds path (the longest matching drive root).
        private static string DriveOf(string path)
        {
            string full = PatchUtils.GetPathWithTrailingSeparatorChar(Path.GetFullPath(path));
            return DriveInfo.GetDrives().Select(d => d.Name)
                            .Where(name => full.StartsWith(PatchUtils.GetPathWithTrailingSeparatorChar(name), StringComparison.OrdinalIgnoreCase))
                            .OrderByDescending(name => name.Length)
                            .FirstOrDefault() ?? Path.GetPathRoot(full);
        }

        private async Task DownloadAsync(List<VersionItem> files, string folder)
        {
            SetStage(PatchStage.DownloadPatchFiles);
            PublishStatus(Localization.Get(LocalizationID.DownloadingFiles));
            comms.SetOverallRange(30, 70);

            string baseUrl = versionInfoURL.Substring(0, versionInfoURL.LastIndexOf('/') + 1);
            object countLock = new object();
            int done = 0;
            listener?.FilesDownloadedCountChanged(0, files.Count);

            DownloadOutcome[] outcomes;
            using (DownloadBatch batch = new DownloadBatch(comms, null, files.Sum(f => f.FileSize), DOWNLOAD_CONCURRENCY))
            {
                outcomes = await Task.WhenAll(files.Select(async file =>
                {
                    DownloadOutcome outcome = await batch.Enqueue(new DownloadRequest
                    {
                        Url = baseUrl + string.Join("/", Normalize(file.Path).Split('/').Select(Uri.EscapeDataString)),
                        Path = LocalPath(folder, file.Path),
                        ExpectedSize = file.FileSize,
                        ExpectedMd5 = file.Md5Hash?.ToLowerInvariant()
                    }, file.Path);

                    if (outcome == DownloadOutcome.Success)
                    {
                        lock (countLock)
                            listener?.FilesDownloadedCountChanged(++done, files.Count);
                    }
                    else
                    {
                        // One file that cannot be had fails the run: stop the others.
                        batch.Cancel();
                    }
                    return outcome;
                }));
            }

            if (comms.Cancel)
                throw new OperationCanceledException();
            if (outcomes.Contains(DownloadOutcome.Corrupt))
                throw new PatchFailure(PatchFailReason.CorruptDownloadError, null);
            if (outcomes.Any(o => o != DownloadOutcome.Success))
                throw new PatchFailure(comms.LastError == null ? PatchFailReason.DownloadError
                                           : PatchErrorCodes.ReasonForException(comms.LastError), comms.LastError?.Message);
        }

        // For a game <root>/<Name>_version.data; for the launcher LauncherStorage.VersionsDirectory/Launcher_version.data.
        private VersionCode InstalledVersion(VersionInfo info)
        {
            if (info.Name == LAUNCHER_NAME)
                return (VersionCode)PatchUtils.GetCurrentAppVersion();
            string path = Path.Combine(root, info.Name + "_version.data");
            return File.Exists(path) ? (VersionCode)File.ReadAllText(path) : default;
        }

        private static void WriteVersionFile(string folder, VersionInfo info)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, info.Name + "_version.data"), info.Version);
        }

        // A game's downloads wait in a folder of their own per root before they are moved in.
        private string DownloadFolder() =>
            Path.Combine(LauncherStorage.DownloadsDirectory,
                         Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(root))).Substring(0, 12));

        private static bool IsIgnored(VersionInfo info, string path)
        {
            string normalized = Normalize(path);
            return info.IgnoredPaths.Any(prefix => !string.IsNullOrEmpty(prefix) && normalized.StartsWith(Normalize(prefix), StringComparison.Ordinal));
        }

        private static string Normalize(string path) => path.Replace('\\', '/').TrimStart('/');

        // A listed path stays inside its folder: one that leads out of it is no valid file of the manifest.
        private static string LocalPath(string folder, string path)
        {
            string local = Path.GetFullPath(Path.Combine(folder, Normalize(path).Replace('/', Path.DirectorySeparatorChar)));
            if (!local.StartsWith(PatchUtils.GetPathWithTrailingSeparatorChar(Path.GetFullPath(folder)), StringComparison.Ordinal))
                throw new PatchFailure(PatchFailReason.FileIsNotValidOnServer, path);
            return local;
        }

        private void SetStage(PatchStage stage) => listener?.PatchStageChanged(stage);

        private void PublishStatus(string status) => listener?.PublishStatus(status);

        private sealed class PatchFailure : Exception
        {
            public PatchFailReason Reason { get; }
            public string Detail { get; }

            public PatchFailure(PatchFailReason reason, string detail) : base(reason.ToString())
            {
                Reason = reason;
                Detail = detail;
            }
        }
    }
}
