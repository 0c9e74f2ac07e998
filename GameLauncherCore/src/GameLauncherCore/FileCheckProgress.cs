/*
 * Tracks how many bytes of a file check are done and pushes this object to the PatchManager's
 * SetProgress only as often as the display needs. Report keeps CheckedSize rising and no larger
 * than TotalSize.
 */
namespace GameLauncherCore
{
    public class FileCheckProgress : IOperationProgress
    {
        private readonly PatchManager comms;
        private long lastReportTicks;

        public long CheckedSize { get; private set; }
        public long TotalSize { get; private set; }
        public bool FullVerify { get; private set; }

        public int Percentage
        {
            get
            {
                // Nothing to check counts as done; otherwise integer math gives 33 for 333 of
                // 1000.
                if (TotalSize <= 0)
                    return 100;

                return (int)Math.Min(100, (CheckedSize * 100) / TotalSize);
            }
        }

        public string ProgressInfo => $"Checking files {PatchUtils.ToMegabytes(CheckedSize)}MB/{PatchUtils.ToMegabytes(TotalSize)}MB";
        public string ProgressNoFileInfo => ProgressInfo;

        private long lastReported = -1;

        internal FileCheckProgress(PatchManager comms, long totalSize, bool fullVerify)
        {
            this.comms = comms;
            TotalSize = totalSize;
            FullVerify = fullVerify;
            lastReportTicks = Environment.TickCount64;
            comms.SetProgress(this);
        }

        internal void Report(long checkedSize, bool force = false)
        {
            lock (this)
            {
                // Lower or equal values are ignored unless forced, so late reports cannot move
                // progress backwards.
                if (checkedSize <= CheckedSize && !force)
                    return;

                CheckedSize = Math.Min(TotalSize, Math.Max(CheckedSize, checkedSize));
                long now = Environment.TickCount64;
                // A push is skipped only when the report is unforced and unfinished, and is both
                // under TotalSize/200 past the last push and within 250 ms of it. With a 2,000 MB
                // total, a 10 MB step or a quarter second is enough for a push.
                if (!force && CheckedSize < TotalSize
                           && CheckedSize - lastReported < TotalSize / 200
                           && now - lastReportTicks < 250)
                    return;

                lastReported = CheckedSize;
                lastReportTicks = now;
            }

            comms.SetProgress(this);
        }
    }
}
