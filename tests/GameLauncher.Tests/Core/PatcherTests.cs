using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using GameLauncherCore;

namespace GameLauncher.Tests.Core;

// The patch engine driven as PatcherFunctions drives it, against a host serving a manifest and files made here.
public sealed class PatcherTests : IDisposable
{
    private const string GameManifest = "App/Game/Alpha/VersionInfo.info";

    private static readonly Dictionary<string, string> GameFiles = new()
    {
        ["Game.sh"] = "#!/bin/sh\necho game\n",
        ["Data/level1.dat"] = new string('a', 5000),
        ["Data/level2.dat"] = new string('b', 3000),
    };

    private readonly TestHost host = new TestHost();
    private readonly string launcherFolder = Directory.CreateTempSubdirectory("launcher").FullName;
    private readonly string gameRoot;

    public PatcherTests()
    {
        LauncherStorage.Initialize(launcherFolder);
        gameRoot = Path.Combine(launcherFolder, "Apps", "Game", "Alpha");
    }

    public void Dispose()
    {
        host.Dispose();
        try { Directory.Delete(launcherFolder, true); } catch (Exception) { }
    }

    // Serves the files beside the manifest, with their sizes and MD5s listed in it.
    private void Publish(string manifestPath, string name, string version, Dictionary<string, string> files, string ignored = "")
    {
        string folder = manifestPath.Substring(0, manifestPath.LastIndexOf('/') + 1);
        StringBuilder list = new StringBuilder();
        foreach (var (path, text) in files)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            host.Put(folder + path, data);
            list.Append($"<File Path=\"{path}\" FileSize=\"{data.Length}\" Md5Hash=\"{Md5(data)}\" />");
        }
        host.Put(manifestPath, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<VersionInfo><Name>" + name + "</Name><Version>" + version +
                               "</Version><IgnoredPaths>" + (ignored == "" ? "" : "<Path>" + ignored + "</Path>") +
                               "</IgnoredPaths><Files>" + list + "</Files></VersionInfo>");
    }

    private static void Install(string root, Dictionary<string, string> files, string version)
    {
        foreach (var (path, text) in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, path)));
            File.WriteAllText(Path.Combine(root, path), text);
        }
        File.WriteAllText(Path.Combine(root, "App_version.data"), version);
    }

    private static string Md5(byte[] data) => Convert.ToHexStringLower(MD5.HashData(data));

    private static string Md5Of(string path) => Md5(File.ReadAllBytes(path));

    // Records what the engine raises; each OnFinish releases one wait.
    private sealed class Recorder
    {
        public readonly PatcherAsyncListener Listener = new PatcherAsyncListener();
        public readonly List<PatchStage> Stages = new List<PatchStage>();
        public readonly List<string> Logs = new List<string>();
        public readonly List<string> Statuses = new List<string>();
        public (int, int) Downloaded, Processed;
        public bool RunningAtFinish = true;
        public GameLauncherPatcher Patcher;
        private readonly SemaphoreSlim finished = new SemaphoreSlim(0);

        public Recorder(string root, string url, bool useAbsoluteStartPath)
        {
            Patcher = new GameLauncherPatcher(root, url, useAbsoluteStartPath).SetListener(Listener);
            Listener.OnPatchStageChanged += stage => { lock (Stages) Stages.Add(stage); };
            Listener.OnLogReceived += log => { lock (Logs) Logs.Add(log); };
            Listener.OnPublishStatusReceived += status => { lock (Statuses) Statuses.Add(status); };
            Listener.OnFilesDownloadedCountChanged += (done, total) => Downloaded = (done, total);
            Listener.OnFilesProcessedCountChanged += (done, total) => Processed = (done, total);
            Listener.OnFinish += () =>
            {
                RunningAtFinish = Patcher.IsRunning;
                finished.Release();
            };
        }

        public Recorder Do(Func<GameLauncherPatcher, bool> operation)
        {
            Assert.True(operation(Patcher));
            Wait();
            return this;
        }

        public void Wait() => Assert.True(finished.Wait(TimeSpan.FromSeconds(30)), "OnFinish was not raised");

        public string ErrorLine()
        {
            lock (Logs)
                return Assert.Single(Logs, log => log.Contains("ERROR"));
        }
    }

    private Recorder Game(bool installed = true) => new Recorder(gameRoot, host.Url + GameManifest, installed);

    [Fact]
    public void CheckForUpdates_ComparesVersionAndVerifiesFiles()
    {
        Publish(GameManifest, "App", "1.0.0", GameFiles);
        Install(gameRoot, GameFiles, "1.0.0");

        var upToDate = Game().Do(p => p.CheckForUpdates(true));
        Assert.Equal(PatchResult.AlreadyUpToDate, upToDate.Patcher.Result);
        Assert.Equal(PatchOperation.CheckForUpdates, upToDate.Patcher.Operation);
        Assert.Equal("1.0.0", upToDate.Patcher.NewVersion);
        Assert.Equal((3, 3), upToDate.Processed);
        Assert.Equal(new[] { PatchStage.FetchingBuildManifest, PatchStage.VerifyingPatchFiles }, upToDate.Stages);
        Assert.Contains(Localization.Get(LocalizationID.GettingVersionInfo), upToDate.Statuses);

        // Same size, other bytes: only the MD5 tells.
        File.WriteAllText(Path.Combine(gameRoot, "Data/level2.dat"), new string('c', 3000));
        Assert.Equal(PatchResult.AlreadyUpToDate, Game().Do(p => p.CheckForUpdates(false)).Patcher.Result);
        Assert.Equal(PatchResult.Success, Game().Do(p => p.CheckForUpdates(true)).Patcher.Result);

        Publish(GameManifest, "App", "1.1.0", GameFiles);
        var newer = Game().Do(p => p.CheckForUpdates(false));
        Assert.Equal(PatchResult.Success, newer.Patcher.Result);
        Assert.Equal("1.1.0", newer.Patcher.NewVersion);
    }

    [Fact]
    public void Run_InstallsIntoAnEmptyFolder()
    {
        Publish(GameManifest, "App", "1.0.0", GameFiles);

        var run = Game(installed: false).Do(p => p.Run(false));

        Assert.Equal(PatchResult.Success, run.Patcher.Result);
        Assert.Equal(PatchOperation.Patching, run.Patcher.Operation);
        Assert.False(run.RunningAtFinish);
        foreach (var (path, text) in GameFiles)
            Assert.Equal(Md5(Encoding.UTF8.GetBytes(text)), Md5Of(Path.Combine(gameRoot, path)));
        Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(gameRoot, "App_version.data")));
        Assert.Equal((3, 3), run.Downloaded);
        Assert.Equal((3, 3), run.Processed);
        Assert.Equal(new[] { PatchStage.FetchingBuildManifest, PatchStage.VerifyingPatchFiles, PatchStage.CheckingFreeDiskSpace,
                             PatchStage.DownloadPatchFiles, PatchStage.ApplyingPatch }, run.Stages);
        Assert.Contains(Localization.Get(LocalizationID.DownloadingFiles), run.Statuses);
        Assert.DoesNotContain(run.Logs, log => log.Contains("ERROR"));
    }

    [Fact]
    public void Run_RepairsOnlyTheDamagedFile_AndLeavesIgnoredPathsAlone()
    {
        var files = new Dictionary<string, string>(GameFiles) { ["Saves/slot1.sav"] = "server save" };
        Publish(GameManifest, "App", "1.0.0", files, "Saves/");
        Install(gameRoot, files, "1.0.0");
        File.WriteAllText(Path.Combine(gameRoot, "Saves/slot1.sav"), "player's own save");
        File.WriteAllText(Path.Combine(gameRoot, "Data/level1.dat"), "damaged");

        var repair = Game().Do(p => p.Run(false));

        Assert.Equal(PatchResult.Success, repair.Patcher.Result);
        Assert.Equal(new string('a', 5000), File.ReadAllText(Path.Combine(gameRoot, "Data/level1.dat")));
        Assert.Equal(1, host.Hits("App/Game/Alpha/Data/level1.dat"));
        Assert.Equal(0, host.Hits("App/Game/Alpha/Data/level2.dat") + host.Hits("App/Game/Alpha/Game.sh"));
        Assert.Equal(0, host.Hits("App/Game/Alpha/Saves/slot1.sav"));
        Assert.Equal("player's own save", File.ReadAllText(Path.Combine(gameRoot, "Saves/slot1.sav")));
        Assert.Equal((3, 3), repair.Processed);

        // Nothing left to download and the version is current.
        Assert.Equal(PatchResult.AlreadyUpToDate, Game().Do(p => p.Run(false)).Patcher.Result);
    }

    [Fact]
    public void Cancel_EndsARunningDownloadAsCancelled()
    {
        Publish(GameManifest, "App", "1.0.0", GameFiles);
        var run = Game(installed: false);
        run.Listener.OnPatchStageChanged += stage =>
        {
            if (stage == PatchStage.DownloadPatchFiles)
                run.Patcher.Cancel();
        };

        run.Do(p => p.Run(false));

        Assert.Equal(PatchResult.Failed, run.Patcher.Result);
        Assert.Equal(PatchFailReason.Cancelled, run.Patcher.FailReason);
        Assert.Contains(PatchErrorCodes.ForReason(PatchFailReason.Cancelled), run.ErrorLine());
        Assert.False(File.Exists(Path.Combine(gameRoot, "App_version.data")));
    }

    [Fact]
    public void Failures_ReportTheirReasonAndOneErrorLine()
    {
        var missingManifest = Game().Do(p => p.CheckForUpdates(false));
        Assert.Equal(PatchResult.Failed, missingManifest.Patcher.Result);
        Assert.Equal(PatchFailReason.CantVerifyVersionInfo, missingManifest.Patcher.FailReason);
        string code = PatchErrorCodes.ForReason(PatchFailReason.CantVerifyVersionInfo);
        Assert.Contains(code + ": " + PatchErrorCodes.Description(code, false), missingManifest.ErrorLine());

        Publish(GameManifest, "App", "1.0.0", GameFiles);
        File.Delete(Path.Combine(host.Root, "App/Game/Alpha/Data/level2.dat"));
        var missingFile = Game(installed: false).Do(p => p.Run(false));
        Assert.Equal(PatchFailReason.FileDoesNotExistOnServer, missingFile.Patcher.FailReason);
        Assert.Contains(PatchErrorCodes.ForReason(PatchFailReason.FileDoesNotExistOnServer), missingFile.ErrorLine());
        Assert.False(File.Exists(Path.Combine(gameRoot, "App_version.data")));

        // A listed path that leads out of the game's folder: nothing is written there.
        host.Put("App/Game/outside.txt", "x");
        host.Put(GameManifest, "<VersionInfo><Name>App</Name><Version>1.0.0</Version><Files><File Path=\"../outside.txt\" FileSize=\"1\" /></Files></VersionInfo>");
        Assert.Equal(PatchFailReason.FileIsNotValidOnServer, Game(installed: false).Do(p => p.Run(false)).Patcher.FailReason);
        Assert.False(File.Exists(Path.Combine(gameRoot, "..", "outside.txt")));

        host.Put(GameManifest, "<VersionInfo><Name>App");
        Assert.Equal(PatchFailReason.XmlDeserializeError, Game().Do(p => p.CheckForUpdates(false)).Patcher.FailReason);

        // A host that announces each file's full length, sends part of it and closes the connection.
        var dropping = new TcpListener(IPAddress.Loopback, 0);
        dropping.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using TcpClient client = await dropping.AcceptTcpClientAsync();
                using var stream = client.GetStream();
                string body = new StreamReader(stream).ReadLine().Contains(".info")
                    ? "<VersionInfo><Name>App</Name><Version>1.0.0</Version><Files><File Path=\"a\" FileSize=\"5000\" /></Files></VersionInfo>" : "x";
                await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {(body == "x" ? 5000 : body.Length)}\r\nConnection: close\r\n\r\n{body}"));
            }
        });
        var dropped = new Recorder(gameRoot, $"http://127.0.0.1:{((IPEndPoint)dropping.LocalEndpoint).Port}/VersionInfo.info", false).Do(p => p.Run(false));
        dropping.Stop();
        Assert.Equal(PatchFailReason.DownloadError, dropped.Patcher.FailReason);
    }

    [Fact]
    public void SelfPatch_StagesTheLauncherFiles_ThenNeedsTheSelfPatcher()
    {
        var files = new Dictionary<string, string> { ["Launcher.dll"] = "new launcher", ["Apps/Game/Alpha/Game.sh"] = "not the launcher's" };
        Publish("Launcher/VersionInfo.info", "Launcher", "2.0.0", files);
        File.WriteAllText(Path.Combine(LauncherStorage.VersionsDirectory, "Launcher_version.data"), "1.0.0");
        File.WriteAllText(Path.Combine(launcherFolder, "Launcher.dll"), "old launcher");

        var run = new Recorder(launcherFolder, host.Url + "Launcher/VersionInfo.info", false);
        run.Listener.OnVersionInfoFetched += info => PatchUtils.AddIgnoredPath(info, "Apps/");
        // As PatcherFunctions does: the hand-over starts from inside OnFinish.
        // (the second OnFinish only comes when ApplySelfPatch could start).
        run.Listener.OnFinish += () =>
        {
            if (run.Patcher.Operation == PatchOperation.ApplyPatch && run.Patcher.Result == PatchResult.Success)
                run.Patcher.ApplySelfPatch(Path.Combine(launcherFolder, "SelfPatcher"), "Launcher");
        };

        run.Do(p => p.Run(true));
        run.Wait();

        string staged = GameLauncherPatcher.SelfPatchFolder;
        Assert.Equal("new launcher", File.ReadAllText(Path.Combine(staged, "Launcher.dll")));
        Assert.Equal("2.0.0", File.ReadAllText(Path.Combine(staged, "LauncherData", "Versions", "Launcher_version.data")));
        Assert.False(Directory.Exists(Path.Combine(staged, "Apps")));
        Assert.Equal("old launcher", File.ReadAllText(Path.Combine(launcherFolder, "Launcher.dll")));
        Assert.Equal("1.0.0", PatchUtils.GetCurrentAppVersion());
        Assert.Equal((1, 1), run.Downloaded);
        Assert.Contains(PatchStage.FetchingSelfPatchManifest, run.Stages);
        Assert.Contains(PatchStage.VerifyingSelfPatchFiles, run.Stages);

        Assert.Equal(PatchOperation.ApplySelfPatch, run.Patcher.Operation);
        Assert.Equal(PatchResult.Failed, run.Patcher.Result);
        Assert.Equal(PatchFailReason.SelfPatcherNotFound, run.Patcher.FailReason);
        Assert.Contains(PatchErrorCodes.ForReason(PatchFailReason.SelfPatcherNotFound), run.ErrorLine());
    }
}
