namespace GameLauncherCore
{
    // What the engine's listener is told of the progress: the current operation's percentage and the whole run's.
    public sealed class PatcherProgress
    {
        public float SinglePercentage { get; internal set; }
        public float OverallPercentage { get; internal set; }
        public string OverallProgressNoFileInfo { get; internal set; } = "";
    }

    // The engine's events, raised on the engine's thread.
    public class PatcherAsyncListener
    {
        public event Action<string> OnLogReceived;
        public event Action<string> OnPublishStatusReceived;
        public event Action<PatchStage> OnPatchStageChanged;
        public event Action<PatcherProgress> OnSingleProgressChanged;
        public event Action<PatcherProgress> OnOverallProgressChanged;
        public event Action<int, int> OnFilesDownloadedCountChanged;
        public event Action<int, int> OnFilesProcessedCountChanged;
        public event Action<VersionInfo> OnVersionInfoFetched;
        public event Action OnFinish;

        internal void LogReceived(string log) => OnLogReceived?.Invoke(log);
        internal void PublishStatus(string status) => OnPublishStatusReceived?.Invoke(status);
        internal void PatchStageChanged(PatchStage stage) => OnPatchStageChanged?.Invoke(stage);
        internal void FilesDownloadedCountChanged(int done, int total) => OnFilesDownloadedCountChanged?.Invoke(done, total);
        internal void FilesProcessedCountChanged(int done, int total) => OnFilesProcessedCountChanged?.Invoke(done, total);
        internal void VersionInfoFetched(VersionInfo info) => OnVersionInfoFetched?.Invoke(info);
        internal void Finish() => OnFinish?.Invoke();

        internal void ProgressChanged(PatcherProgress progress)
        {
            OnSingleProgressChanged?.Invoke(progress);
            OnOverallProgressChanged?.Invoke(progress);
        }
    }

    // The engine's messenger: the parts it is built from log, report progress and poll for cancellation here.
    public sealed class PatchManager
    {
        private readonly PatcherAsyncListener listener;
        private readonly object logLock = new object();
        private volatile bool cancel;
        private float overallStart, overallSpan = 100f;

        public PatchManager(PatcherAsyncListener listener)
        {
            this.listener = listener;
        }

        public bool LogProgress { get; set; } = true;

        public bool Cancel
        {
            get => cancel;
            set => cancel = value;
        }

        // The part of the whole run that the next operation's progress fills, in percent.
        public void SetOverallRange(float start, float span)
        {
            overallStart = start;
            overallSpan = span;
        }

        public void SetProgress(IOperationProgress progress)
        {
            float single = Math.Clamp(progress.Percentage, 0, 100);
            listener?.ProgressChanged(new PatcherProgress
            {
                SinglePercentage = single,
                OverallPercentage = overallStart + overallSpan * single / 100f,
                OverallProgressNoFileInfo = progress.ProgressNoFileInfo
            });
        }

        public void LogToFile(string message)
        {
            lock (logLock)
            {
                try
                {
                    File.AppendAllText(Path.Combine(LauncherStorage.LogsDirectory, "patcher_log.txt"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
            }
            listener?.LogReceived(message);
        }

        // The last error the parts logged, so the engine can tell why a download failed.
        internal Exception LastError { get; private set; }

        public void LogToFile(Exception error)
        {
            LastError = error;
            LogToFile(error.ToString());
        }
    }
}
