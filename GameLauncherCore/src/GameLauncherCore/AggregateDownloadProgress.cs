/*
 * Holds the combined figures for a set of concurrent downloads and turns them into a percentage
 * and display text. The owner creates it with the total byte count, then pushes speed, bytes done
 * and active count through UpdateValues. Both the constructor and every update hand the object to
 * the PatchManager's SetProgress so the display refreshes.
 */
namespace GameLauncherCore
{
    public class AggregateDownloadProgress : IOperationProgress
    {
        private readonly PatchManager comms;

        public long Speed { get; private set; }
        public long DownloadedSize { get; private set; }
        public long TotalSize { get; private set; }
        public int ActiveDownloads { get; private set; }

        /// <summary>
        /// Below 1048576 bytes per second the speed is shown in KB/s, otherwise in MB/s.
        /// </summary>
        public string SpeedPretty => Speed < 1048576 ? PatchUtils.ToKilobytes(Speed) + "KB/s"
                                                     : PatchUtils.ToMegabytes(Speed) + "MB/s";

        public int Percentage
        {
            get
            {
                // A zero or unknown total gives 0 instead of dividing by zero; otherwise 750 of
                // 1000 bytes gives 75, and overshoot is capped at 100.
                if (TotalSize <= 0)
                    return 0;

                return (int)Math.Min(100, DownloadedSize / (double)TotalSize * 100);
            }
        }

        public string ProgressInfo => Localization.Get(LocalizationID.DownloadingXProgressInfo,
                                                       ActiveDownloads + "x",
                                                       PatchUtils.ToMegabytes(DownloadedSize),
                                                       PatchUtils.ToMegabytes(TotalSize),
                                                       SpeedPretty);

        public string ProgressNoFileInfo => $"{PatchUtils.ToMegabytes(DownloadedSize)}MB/{PatchUtils.ToMegabytes(TotalSize)}MB ({SpeedPretty})";

        internal AggregateDownloadProgress(PatchManager comms, long totalSize)
        {
            this.comms = comms;
            TotalSize = totalSize;
            comms.SetProgress(this);
        }

        internal void UpdateValues(long speed, long downloadedSize, int activeDownloads)
        {
            Speed = speed;
            DownloadedSize = Math.Max(0, downloadedSize);
            ActiveDownloads = activeDownloads;
            comms.SetProgress(this);
        }
    }
}
