using System.Security.Cryptography;
using GameLauncherCore;

namespace GameLauncher.Tests.Core;

public class DownloadTests
{
    private const string FilePath = "App/Game/Default/Data/a.bin";

    private long received, resumed;

    private static byte[] Data(int size)
    {
        var data = new byte[size];
        new Random(size).NextBytes(data);
        return data;
    }

    private static string Md5(byte[] data) => Convert.ToHexStringLower(MD5.HashData(data));

    private ParallelDownloader Downloader(Action<long> onChunk = null) => new ParallelDownloader
    {
        BytesReceived = bytes =>
        {
            received += bytes;
            onChunk?.Invoke(bytes);
        },
        BytesResumed = bytes => resumed += bytes,
    };

    private static DownloadRequest Request(string url, string path, byte[] data) =>
        new DownloadRequest { Url = url, Path = path, ExpectedSize = data.Length, ExpectedMd5 = Md5(data) };

    private sealed class Listener : IDownloadListener
    {
        public long Bytes;
        public void DownloadedBytes(long bytes) => Interlocked.Add(ref Bytes, bytes);
    }

    [Fact]
    public async Task ParallelDownloader_DownloadsWholeFileIntoNewFolder()
    {
        using var host = new TestHost();
        byte[] data = Data(300_000);
        string url = host.Put(FilePath, data);
        string path = Path.Combine(CoreLibraryTests.Temp(), "Game", "Data", "a.bin");
        var downloader = Downloader();

        await downloader.DownloadAsync(Request(url, path, data), CancellationToken.None);

        Assert.Equal(data, File.ReadAllBytes(path));
        Assert.False(File.Exists(path + ".tmp"));
        Assert.Equal("whole", downloader.LastMode);
        Assert.Equal((data.Length, 0L), (received, resumed));
    }

    [Fact]
    public async Task ParallelDownloader_ResumesLeftTmp()
    {
        using var host = new TestHost();
        byte[] data = Data(300_000);
        string url = host.Put(FilePath, data);
        string path = Path.Combine(CoreLibraryTests.Temp(), "a.bin");
        File.WriteAllBytes(path + ".tmp", data[..100_000]);
        var downloader = Downloader();

        await downloader.DownloadAsync(Request(url, path, data), CancellationToken.None);

        Assert.Equal(data, File.ReadAllBytes(path));
        Assert.Equal("resumed", downloader.LastMode);
        Assert.Equal((200_000L, 100_000L), (received, resumed));

        // A whole .tmp of a file whose size is not known: nothing lies past its end, so it is fetched again.
        File.WriteAllBytes(path + ".tmp", data);
        await Downloader().DownloadAsync(new DownloadRequest { Url = url, Path = path, ExpectedMd5 = Md5(data) }, CancellationToken.None);
        Assert.Equal(data, File.ReadAllBytes(path));
        Assert.False(File.Exists(path + ".tmp"));
    }

    [Fact]
    public async Task ParallelDownloader_MissingOnEveryMirrorIsPermanent()
    {
        using var first = new TestHost();
        using var second = new TestHost();
        HostMirrors.Set(first.Url, second.Url);
        try
        {
            string path = Path.Combine(CoreLibraryTests.Temp(), "a.bin");
            var request = new DownloadRequest { Url = first.Url + FilePath, Path = path, ExpectedSize = 3 };

            var error = await Assert.ThrowsAsync<PermanentPatchDownloadException>(() => Downloader().DownloadAsync(request, CancellationToken.None));

            Assert.Equal(PatchFailReason.FileDoesNotExistOnServer, error.Reason);
            Assert.Equal((1, 1), (first.Hits(FilePath), second.Hits(FilePath)));
            Assert.False(File.Exists(path));
        }
        finally
        {
            HostMirrors.Set();
        }
    }

    [Fact]
    public async Task ParallelDownloader_FallsBackToNextMirrorAndThrowsLastNetworkError()
    {
        var down = new TestHost();
        down.Dispose();
        using var mirror = new TestHost();
        byte[] data = Data(1000);
        mirror.Put(FilePath, data);
        HostMirrors.Set(down.Url, mirror.Url);
        try
        {
            string path = Path.Combine(CoreLibraryTests.Temp(), "a.bin");
            await Downloader().DownloadAsync(Request(down.Url + FilePath, path, data), CancellationToken.None);
            Assert.Equal(data, File.ReadAllBytes(path));
            Assert.Equal(1, mirror.Hits(FilePath));

            mirror.Dispose();
            await Assert.ThrowsAsync<HttpRequestException>(() => Downloader().DownloadAsync(Request(down.Url + FilePath, path + "2", data), CancellationToken.None));
        }
        finally
        {
            HostMirrors.Set();
        }
    }

    [Fact]
    public async Task ParallelDownloader_CorruptDownloadIsDeleted()
    {
        using var host = new TestHost();
        byte[] data = Data(1000);
        string url = host.Put(FilePath, data);
        string path = Path.Combine(CoreLibraryTests.Temp(), "a.bin");

        var wrongHash = Request(url, path, data);
        wrongHash.ExpectedMd5 = Md5(Data(10));
        await Assert.ThrowsAsync<CorruptDownloadException>(() => Downloader().DownloadAsync(wrongHash, CancellationToken.None));
        Assert.False(File.Exists(path + ".tmp"));
        Assert.False(File.Exists(path));
    }

    [Fact]
    public async Task ParallelDownloader_CancelKeepsTmpForResume()
    {
        using var host = new TestHost();
        byte[] data = Data(4_000_000);
        string url = host.Put(FilePath, data);
        string path = Path.Combine(CoreLibraryTests.Temp(), "a.bin");
        using var cts = new CancellationTokenSource();

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Downloader(_ => cts.Cancel()).DownloadAsync(Request(url, path, data), cts.Token));

        Assert.False(File.Exists(path));
        Assert.InRange(new FileInfo(path + ".tmp").Length, 1, data.Length - 1);
    }

    [Fact]
    public async Task DownloadBatch_ReportsEachOutcomeAndLogs()
    {
        using var host = new TestHost();
        LauncherStorage.Initialize(CoreLibraryTests.Temp());
        byte[] data = Data(300_000);
        string url = host.Put(FilePath, data);
        string folder = CoreLibraryTests.Temp();
        var events = new PatcherAsyncListener();
        int progress = 0;
        events.OnOverallProgressChanged += _ => Interlocked.Increment(ref progress);
        var listener = new Listener();

        DownloadOutcome[] outcomes;
        using (var batch = new DownloadBatch(new PatchManager(events), listener, data.Length, 2))
        {
            var corrupt = Request(url, Path.Combine(folder, "corrupt.bin"), data);
            corrupt.ExpectedMd5 = Md5(Data(10));
            outcomes = await Task.WhenAll(
                batch.Enqueue(Request(url, Path.Combine(folder, "a.bin"), data), "a.bin"),
                batch.Enqueue(Request(host.Url + "App/missing.bin", Path.Combine(folder, "missing.bin"), data), "missing.bin"),
                batch.Enqueue(corrupt, "corrupt.bin"));
        }

        Assert.Equal(new[] { DownloadOutcome.Success, DownloadOutcome.Failed, DownloadOutcome.Corrupt }, outcomes);
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "a.bin")));
        Assert.Equal(2L * data.Length, listener.Bytes);
        Assert.True(progress > 0);
        string log = File.ReadAllText(Path.Combine(LauncherStorage.LogsDirectory, "patcher_log.txt"));
        Assert.Contains("a.bin: 0.3 MB in", log);
        Assert.Contains("(whole)", log);
        Assert.Contains("missing.bin: " + host.Url + "App/missing.bin does not exist on the server", log);
    }

    [Fact]
    public async Task DownloadBatch_StopsWhenTheEngineCancels()
    {
        using var host = new TestHost();
        LauncherStorage.Initialize(CoreLibraryTests.Temp());
        byte[] data = Data(2_000_000);
        string url = host.Put(FilePath, data);
        string path = Path.Combine(CoreLibraryTests.Temp(), "a.bin");
        var comms = new PatchManager(null);
        try
        {
            DownloadThrottle.BytesPerSecond = 500_000;
            using var batch = new DownloadBatch(comms, null, data.Length, 1);
            Task<DownloadOutcome> running = batch.Enqueue(Request(url, path, data), "a.bin");
            comms.Cancel = true;

            Assert.Equal(DownloadOutcome.Cancelled, await running.WaitAsync(TimeSpan.FromSeconds(3)));
            Assert.Equal(DownloadOutcome.Cancelled, await batch.Enqueue(Request(url, path, data), "a.bin"));
            Assert.False(File.Exists(path));
        }
        finally
        {
            DownloadThrottle.BytesPerSecond = 0;
        }
    }
}
