using System.Globalization;
using GameLauncherCore;

namespace GameLauncher.Tests.Core;

public class CoreLibraryTests
{
    private const double MB = 1024 * 1024;

    internal static string Temp() => Directory.CreateTempSubdirectory("core").FullName;

    private sealed class Totals(long done, long total) : IDownloadTotals
    {
        public long BytesDownloaded => done;
        public long BytesToDownload => total;
    }

    private sealed class Host : IPlayHost
    {
        public string CurrentServerId { get; set; } = "eu";
        public bool IsSwitchingServer => false;
        public bool IsPatchRunning { get; set; }
        public int Holds, Starts;
        public TaskCompletionSource<bool> SignIn = new TaskCompletionSource<bool>();
        public void HoldServerChoice() => Holds++;
        public void ReleaseServerChoice() => Holds--;
        public Task<bool> WaitForSignInAsync() => SignIn.Task;
        public void StartGame() => Starts++;
    }

    [Fact]
    public void AccountPill_NameAndInitial()
    {
        var name = AccountPill.NameOf("  @émile ");
        Assert.Equal("@émile", name.Label);
        Assert.Equal("É", name.Initial);
        Assert.Equal(AccountPill.NoName, AccountPill.NameOf(" ").Label);
        Assert.Equal("?", AccountPill.NameOf(null).Initial);
    }

    [Fact]
    public void DownloadPause_OnlyForPatchingAndCancelledRuns()
    {
        Assert.True(DownloadPause.CanPause(true, PatchOperation.Patching));
        Assert.False(DownloadPause.CanPause(true, PatchOperation.ApplyPatch));
        Assert.True(DownloadPause.EndedByPause(true, PatchResult.Failed, PatchFailReason.Cancelled));
        Assert.False(DownloadPause.EndedByPause(true, PatchResult.Failed, PatchFailReason.DownloadError));
        Assert.False(DownloadPause.EndedByPause(false, PatchResult.Failed, PatchFailReason.Cancelled));
    }

    [Fact]
    public void DownloadProgressText_DescribesDownloads()
    {
        var totals = new Totals((long)(340 * MB), (long)(1000 * MB));
        Assert.Equal("340 MB of 1000 MB · 1.8 MB/s · about 6 min left",
                     DownloadProgressText.Describe(PatchStage.DownloadingFiles, totals, 1.8 * MB));
        var parts = DownloadProgressText.DescribeParts(PatchStage.UpdatingFiles, totals, 1.8 * MB);
        Assert.Equal("340 MB of 1000 MB · 1.8 MB/s", parts.Left);
        Assert.Equal("about 6 min left", parts.Right);

        Assert.Equal(DownloadProgressText.Unpacking, DownloadProgressText.Describe(PatchStage.ExtractingFilesFromArchive, null, null));
        Assert.Null(DownloadProgressText.Describe(PatchStage.VerifyingPatchFiles, totals, 1.8 * MB));
        Assert.Null(DownloadProgressText.DescribeParts(PatchStage.DownloadingFiles, new Totals(10, 10), 1.0));
        Assert.Equal("1 KB", DownloadProgressText.Size(1));
        Assert.Equal("about 1 h 5 min left", DownloadProgressText.TimeLeft(3900));
    }

    [Fact]
    public void DownloadSpeedEstimator_MeasuresOverWindowAndResetsOnRestart()
    {
        var speed = new DownloadSpeedEstimator();
        speed.Add(TimeSpan.Zero, 0);
        speed.Add(TimeSpan.FromSeconds(0.5), 500_000);
        Assert.Null(speed.BytesPerSecond);
        speed.Add(TimeSpan.FromSeconds(2), 2_000_000);
        Assert.Equal(1_000_000, speed.BytesPerSecond);

        speed.Add(TimeSpan.FromSeconds(3), 100);
        Assert.Null(speed.BytesPerSecond);
    }

    [Fact]
    public async Task DownloadThrottle_HoldsToTheRateAndCancels()
    {
        try
        {
            DownloadThrottle.BytesPerSecond = 200_000;
            await DownloadThrottle.WaitAsync(50_000, CancellationToken.None);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < 3; i++)
                await DownloadThrottle.WaitAsync(50_000, CancellationToken.None);
            Assert.InRange(clock.Elapsed.TotalSeconds, 0.4, 5);

            using var cts = new CancellationTokenSource(50);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => DownloadThrottle.WaitAsync(1_000_000, cts.Token));
        }
        finally
        {
            DownloadThrottle.BytesPerSecond = -1;
        }
        Assert.Equal(0, DownloadThrottle.BytesPerSecond);
        Assert.True(DownloadThrottle.WaitAsync(int.MaxValue, CancellationToken.None).IsCompletedSuccessfully);
    }

    [Fact]
    public async Task LauncherStartupGate_OpensAfterUpdateCheck()
    {
        var gate = new LauncherStartupGate();
        int changes = 0;
        gate.Changed += () => changes++;
        Assert.False(gate.CanStartGame);

        bool restart = await gate.RunAsync((g, _) =>
        {
            g.Report("Downloading");
            g.MarkUpdateFound();
            Assert.Equal(LauncherStartupGate.StartupPhase.Updating, g.Phase);
            return Task.FromResult(false);
        }, CancellationToken.None);

        Assert.False(restart);
        Assert.True(gate.CanStartGame);
        Assert.Equal(LauncherStartupGate.StartupPhase.Ready, gate.Phase);
        Assert.Equal(3, changes);

        var failing = new LauncherStartupGate();
        await Assert.ThrowsAsync<HttpRequestException>(() => failing.RunAsync((_, _) => throw new HttpRequestException(), default));
        Assert.True(failing.CanStartGame);
    }

    [Fact]
    public async Task LauncherStartupGate_RestartWaitsForHolds()
    {
        var gate = new LauncherStartupGate();
        Assert.True(gate.TryHoldRestart(out IDisposable hold));
        Task beforeRestart = null;

        Assert.True(await gate.RunAsync((g, token) =>
        {
            beforeRestart = g.BeforeRestartAsync(token);
            return Task.FromResult(true);
        }, default));

        Assert.False(gate.CanStartGame);
        Assert.Equal(LauncherStartupGate.StartupPhase.Restarting, gate.Phase);
        Assert.False(beforeRestart.IsCompleted);
        Assert.False(gate.TryHoldRestart(out _));
        hold.Dispose();
        hold.Dispose();
        await beforeRestart.WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void LetterSpacing_SpreadsBetweenCharacters()
    {
        Assert.Equal("A\u200A\u200AB", LetterSpacing.Spread("AB", 2));
        string spread = LetterSpacing.Spread("😀A", 1);
        Assert.Equal("😀\u200AA", spread);
        Assert.Equal("😀A", LetterSpacing.Plain(spread));
        Assert.Equal("", LetterSpacing.Spread(null, 1));
    }

    [Fact]
    public void NewsArt_ChoosesPicturesAndDates()
    {
        Assert.Equal(NewsArt.Hero, NewsArt.Feature(" "));
        Assert.Equal(NewsArt.Hero, NewsArt.Feature("https://host/launcher/hero.png"));
        Assert.Equal("https://host/news/a.png", NewsArt.Feature("https://host/news/a.png"));
        Assert.Equal(NewsArt.Cards[1], NewsArt.Card(null, -6));

        var july = new DateTime(2026, 7, 16);
        Assert.Equal("TIMELESS LEGACY  ·  16 JULY", NewsArt.Eyebrow(" Timeless Legacy ", july, null));

        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.DateTimeFormat.AbbreviatedMonthGenitiveNames = culture.DateTimeFormat.AbbreviatedMonthNames =
            Enumerable.Range(1, 13).Select(m => m < 13 ? "M" + m + "." : "").ToArray();
        Assert.Equal("16 M7", NewsArt.CardDate(july, culture));
        Assert.Equal("", NewsArt.CardDate(null, culture));

        Assert.True(NewsArt.ShowSubtitle("Season 3", "New maps"));
        Assert.False(NewsArt.ShowSubtitle("Season 3: new maps", "New Maps"));
    }

    [Fact]
    public async Task NewsFeedCache_SharesRunningDownloadsAndKeepsFiles()
    {
        var answer = new TaskCompletionSource<string>();
        int calls = 0;
        var cache = new NewsFeedCache(_ =>
        {
            Interlocked.Increment(ref calls);
            return answer.Task;
        });
        Task<string> first = cache.DownloadAsync("http://127.0.0.1/News/a/en_US.json");
        Assert.Same(first, cache.DownloadAsync("http://127.0.0.1/News/a/en_US.json"));
        answer.SetResult("{\"News\":[]}");
        Assert.Equal("{\"News\":[]}", await first);
        Assert.Equal(1, calls);

        Assert.Null(await new NewsFeedCache(_ => throw new HttpRequestException()).DownloadAsync("x"));

        string path = NewsFeedCache.FileFor(Temp(), "My Game", "eu_1", "en_US");
        Assert.Equal("news_My-Game_eu-1_en-US.json", Path.GetFileName(path));
        Assert.Null(await NewsFeedCache.ReadAsync(path));
        Assert.True(await NewsFeedCache.WriteAsync(path, "{}"));
        Assert.Equal("{}", await NewsFeedCache.ReadAsync(path));
        Assert.False(File.Exists(path + ".tmp"));

        Assert.True(NewsFeedCache.NeedsRedraw("{}", "{\"a\":1}"));
        Assert.False(NewsFeedCache.NeedsRedraw("{}", "{}"));
    }

    [Fact]
    public async Task PlayInFlight_LaunchesOnceAfterSignIn()
    {
        var play = new PlayInFlight();
        var host = new Host();
        Task<PlayOutcome> run = play.RunAsync(host);
        Assert.True(play.IsBusy);
        Assert.Equal(1, host.Holds);
        Assert.Equal(PlayOutcome.Refused, await play.RunAsync(host));

        host.SignIn.SetResult(true);
        Assert.Equal(PlayOutcome.Launched, await run);
        Assert.Equal(1, host.Starts);
        Assert.Equal(0, host.Holds);
        Assert.False(play.IsBusy);
    }

    [Fact]
    public async Task PlayInFlight_DoesNotLaunchWhenThingsChangedDuringSignIn()
    {
        async Task<PlayOutcome> Play(Action<Host> during, bool signedIn)
        {
            var host = new Host();
            Task<PlayOutcome> run = new PlayInFlight().RunAsync(host);
            during(host);
            host.SignIn.SetResult(signedIn);
            PlayOutcome outcome = await run;
            Assert.Equal(0, host.Starts);
            return outcome;
        }

        Assert.Equal(PlayOutcome.Stopped, await Play(_ => { }, false));
        Assert.Equal(PlayOutcome.ServerChanged, await Play(h => h.CurrentServerId = "us", true));
        Assert.Equal(PlayOutcome.Updating, await Play(h => h.IsPatchRunning = true, true));
    }

    [Fact]
    public async Task SharedPrompt_OneDialogAtATime()
    {
        var prompt = new SharedPrompt();
        var answer = new TaskCompletionSource<bool>();
        int shown = 0;
        Task<bool> first = prompt.ShowPanelAsync(() =>
        {
            shown++;
            return answer.Task;
        });
        Task<bool> second = prompt.ShowAsync(() => ++shown > 0);
        Assert.Same(first, second);
        Assert.True(prompt.IsOpen);
        answer.SetResult(true);
        Assert.True(await second);
        Assert.Equal(1, shown);
        Assert.False(prompt.IsOpen);

        Assert.False(await prompt.ShowPanelAsync(() => Task.FromCanceled<bool>(new CancellationToken(true))));
        await Assert.ThrowsAsync<InvalidOperationException>(() => prompt.ShowAsync(() => throw new InvalidOperationException()));
        Assert.False(prompt.IsOpen);
    }

    [Fact]
    public void HostMirrors_CandidatesAndCacheKeys()
    {
        try
        {
            HostMirrors.Set("http://a.test/", "http://b.test/");
            Assert.Equal(new[] { "http://a.test/App/x.bin", "http://b.test/App/x.bin" }, HostMirrors.Candidates("http://b.test/App/x.bin"));
            Assert.Equal(new[] { "http://c.test/x.bin" }, HostMirrors.Candidates("http://c.test/x.bin"));

            const string md5 = "0123456789ABCDEF0123456789ABCDEF";
            Assert.Equal("http://a.test/x.bin?gl_hash=0123456789abcdef0123456789abcdef#f", HostMirrors.WithContentHash("http://a.test/x.bin#f", md5));
            Assert.Equal("http://c.test/x.bin", HostMirrors.WithContentHash("http://c.test/x.bin", md5));
            Assert.Equal("http://a.test/x.bin", HostMirrors.WithContentHash("http://a.test/x.bin", "z123456789abcdef0123456789abcdef"));

            Assert.StartsWith("http://a.test/VersionInfo.info?t=", HostMirrors.NoCache("http://a.test/VersionInfo.info"));
            Assert.Equal("http://a.test/x.bin", HostMirrors.NoCache("http://a.test/x.bin"));
        }
        finally
        {
            HostMirrors.Set();
        }
    }

    [Fact]
    public void LauncherStorage_MovesLegacyFilesIntoLauncherData()
    {
        string root = Temp();
        File.WriteAllText(Path.Combine(root, "settings.json"), "{\"Language\":\"de_DE\"}");
        File.WriteAllText(Path.Combine(root, "Launcher_version.data"), "1.2.3");
        File.WriteAllText(Path.Combine(root, "news_a.json"), "{}");
        Directory.CreateDirectory(Path.Combine(root, "temp_Downloads", "App"));
        File.WriteAllText(Path.Combine(root, "temp_Downloads", "App", "a.bin.tmp"), "part");

        LauncherStorage.Initialize(root);

        Assert.True(LauncherStorage.IsLauncherRoot(root + Path.DirectorySeparatorChar));
        string settings = Path.Combine(LauncherStorage.SettingsDirectory, "settings.json");
        Assert.Equal("{\"Language\":\"de_DE\"}", File.ReadAllText(settings));
        Assert.Equal("1.2.3", PatchUtils.GetCurrentAppVersion());
        Assert.True(File.Exists(Path.Combine(LauncherStorage.ContentDirectory, "news_a.json")));
        Assert.Equal("part", File.ReadAllText(Path.Combine(LauncherStorage.DownloadsDirectory, "App", "a.bin.tmp")));
        Assert.Equal(new[] { "LauncherData" }, Directory.GetFileSystemEntries(root).Select(Path.GetFileName));

        // A valid legacy file replaces a corrupt one; a valid one in place wins over the legacy copy. Both keep the loser.
        File.WriteAllText(settings, "{ broken");
        File.WriteAllText(Path.Combine(root, "settings.json"), "{\"Language\":\"fr_FR\"}");
        LauncherStorage.Initialize(root);
        Assert.Equal("{\"Language\":\"fr_FR\"}", File.ReadAllText(settings));
        File.WriteAllText(Path.Combine(root, "settings.json"), "{}");
        LauncherStorage.Initialize(root);
        Assert.Equal("{\"Language\":\"fr_FR\"}", File.ReadAllText(settings));
        Assert.False(File.Exists(Path.Combine(root, "settings.json")));
        Assert.Equal(2, Directory.GetFiles(LauncherStorage.LegacyDirectory).Length);
    }

    [Fact]
    public void PatchUtils_ASecondLauncherFindsTheFolderLocked()
    {
        // The first launcher on a folder holds its lock; a second one finds it held.
        LauncherStorage.Initialize(Temp());
        Assert.False(PatchUtils.SingleInstanceCheck());
        Assert.True(PatchUtils.SingleInstanceCheck());
    }

    [Fact]
    public void PatchErrorCodes_ReasonsCodesAndTexts()
    {
        Assert.Equal(PatchFailReason.FileDoesNotExistOnServer,
                     PatchErrorCodes.ReasonForException(new PermanentPatchDownloadException("gone", PatchFailReason.FileDoesNotExistOnServer)));
        Assert.Equal(PatchFailReason.DownloadError, PatchErrorCodes.ReasonForException(new HttpRequestException()));
        Assert.Equal(PatchFailReason.RequiresAdminPriviledges, PatchErrorCodes.ReasonForException(new UnauthorizedAccessException()));
        Assert.Equal(PatchFailReason.InsufficientSpace, PatchErrorCodes.ReasonForException(new IOException("full", unchecked((int)0x80070070))));
        Assert.Equal(PatchFailReason.FileWriteError, PatchErrorCodes.ReasonForException(new IOException()));
        Assert.Equal(PatchFailReason.Unknown, PatchErrorCodes.ReasonForException(new InvalidOperationException()));

        string code = PatchErrorCodes.ForReason(PatchFailReason.FileDoesNotExistOnServer);
        Assert.Equal("MELVENO-2002", code);
        Assert.Equal("Patch file missing on server. Contact support with this code.", PatchErrorCodes.Description(code, false));
        Assert.Equal("MELVENO-9000", PatchErrorCodes.ForReason(PatchFailReason.Unknown));
        Assert.StartsWith("Unexpected error", PatchErrorCodes.Description("MELVENO-9000", false));
    }

    [Fact]
    public void VerifiedFilesRecord_MatchesOnlyTheVerifiedState()
    {
        string game = Temp(), state = Temp(), exe = Path.Combine(game, "Game.sh");
        File.WriteAllText(exe, "run");
        var files = new List<VersionItem> { new VersionItem { Path = "Game.sh", FileSize = 3, Md5Hash = "abc" } };
        string record = VerifiedFilesRecord.PathFor(state, game);
        Assert.Equal(record, VerifiedFilesRecord.PathFor(state, game + Path.DirectorySeparatorChar));

        Assert.True(VerifiedFilesRecord.Write(record, game, "1.0", "launcher", files));
        Assert.True(VerifiedFilesRecord.Matches(record, game, "1.0", "launcher", files));
        Assert.False(VerifiedFilesRecord.Matches(record, game, "1.1", "launcher", files));
        File.SetLastWriteTimeUtc(exe, new DateTime(2020, 1, 1));
        Assert.False(VerifiedFilesRecord.Matches(record, game, "1.0", "launcher", files));

        files[0].FileSize = 4;
        Assert.False(VerifiedFilesRecord.Write(record, game, "1.0", "launcher", files));
        Assert.False(File.Exists(record));
    }

    [Fact]
    public void DiskSpaceEstimator_Peaks()
    {
        var files = new[]
        {
            new DiskSpaceEstimator.FileChange(100, 50, 30),
            new DiskSpaceEstimator.FileChange(10, 80, 0),
            new DiskSpaceEstimator.FileChange(200, 0, 200),
        };
        Assert.Equal(180, DiskSpaceEstimator.StreamingTargetPeak(files));
        Assert.Equal(200, DiskSpaceEstimator.InFlightCachePeak(files, 0));
        Assert.Equal(230, DiskSpaceEstimator.InFlightCachePeak(files, 5));
        Assert.Equal(250, DiskSpaceEstimator.InPlaceTargetGrowth(files));
        Assert.Equal(90, DiskSpaceEstimator.IncrementalCachePeak(10, 100, 40));

        const long margin = DiskSpaceEstimator.SafetyMargin;
        var same = DiskSpaceEstimator.RequiredPerDrive("C:\\", 100, "c:\\", 50);
        Assert.Equal(new[] { new KeyValuePair<string, long>("C:\\", 150 + margin) }, same);
        var apart = DiskSpaceEstimator.RequiredPerDrive("/", 100, "/mnt", -5);
        Assert.Equal(new[] { new KeyValuePair<string, long>("/", 100 + margin), new KeyValuePair<string, long>("/mnt", margin) }, apart);
    }

    [Fact]
    public void Localization_TranslatesFormatsAndFallsBack()
    {
        try
        {
            Localization.SetLanguage("de_DE");
            Assert.Equal("Spielen", Localization.Get(LocalizationID.MainUI_MainButtonState_Play));
            Assert.Equal("FEHLER: Game.sh existiert nicht", Localization.Get(LocalizationID.E_XDoesNotExist, "Game.sh"));
            Assert.Equal("Cancelling...", Localization.Get(LocalizationID.cancelling));

            Localization.SetLanguage("xx_XX");
            Assert.Equal("en_US", Localization.CurrentLanguage);
            Assert.Equal("Play", Localization.Get(LocalizationID.MainUI_MainButtonState_Play));
        }
        finally
        {
            Localization.SetLanguage("en_US");
        }
    }

    [Fact]
    public void VersionInfo_ReadsManifestAndComparesVersions()
    {
        var version = (VersionCode)"1.0.12";
        Assert.True(version > (VersionCode)"1.0.9");
        Assert.Equal(0, ((VersionCode)"1.0").CompareTo((VersionCode)"1.0.0"));
        Assert.False(((VersionCode)"1.x").IsValid);
        Assert.False(((VersionCode)"").IsValid);
        Assert.True((VersionCode)"bad" < version);
        Assert.Equal("1.0.12", version.ToString());

        Assert.Throws<InvalidOperationException>(() => VersionInfo.Parse("<VersionInfo><Name>App</Nam></VersionInfo>"));
    }
}
