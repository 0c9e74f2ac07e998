namespace GameLauncherCore
{
    internal sealed class ParallelDownloader
    {
        public Action<long> BytesReceived;
        public Action<long> BytesResumed;
        public Action<string> Log;
        public string LastMode = "";

        public Task DownloadAsync(DownloadRequest request, CancellationToken token) => throw new NotImplementedException();
    }
}
