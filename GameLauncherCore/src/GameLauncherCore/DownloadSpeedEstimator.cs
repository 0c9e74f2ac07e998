using System;

namespace GameLauncherCore;

// A smoothed download speed, in bytes per second, fed from the bytes-downloaded count the runtime
// reports — so the launcher can say how fast a patch is moving, not only how much of it is done.
public sealed class DownloadSpeedEstimator
{
    private readonly TimeSpan window;
    private readonly TimeSpan minimumSpan;

    // A queue, so the window can be trimmed from its oldest end.
    private readonly System.Collections.Generic.Queue<System.Collections.Generic.KeyValuePair<TimeSpan, long>> samples = new();

    // The last sample added; the speed is measured backwards from it.
    private System.Collections.Generic.KeyValuePair<TimeSpan, long> newest;
    private bool any;

    // A five-second window, measured over at least one second.
    public DownloadSpeedEstimator()
        : this(TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(1)) { }

    public DownloadSpeedEstimator(TimeSpan window, TimeSpan minimumSpan)
    {
        this.window = window;
        this.minimumSpan = minimumSpan;
    }

    // One sample: how many bytes this attempt has written, at how long into it.
    //
    // A byte count or a time that moved **backwards** means the attempt began again, so the samples
    // before it are dropped.
    public void Add(TimeSpan at, long totalBytes)
    {
        // Only a value that went back resets the window. An equal time or byte count is kept as a
        // new sample.
        if (any && (totalBytes < newest.Value || at < newest.Key)) Reset();

        newest = new System.Collections.Generic.KeyValuePair<TimeSpan, long>(at, totalBytes);
        any = true;

        samples.Enqueue(newest);
        // Two are kept regardless, so a slow patch still has a speed to show.
        while (samples.Count > 2 && at - samples.Peek().Key > window) samples.Dequeue();
    }

    // Bytes per second over the window, or null before there are two samples far enough apart.
    //
    // Null rather than zero: a speed the estimator cannot yet justify is not shown.
    public double? BytesPerSecond
    {
        get
        {
            if (!any || samples.Count < 2) return null;

            var oldest = samples.Peek();
            var span = newest.Key - oldest.Key;
            if (span < minimumSpan) return null;

            var gained = newest.Value - oldest.Value;
            // No gain gives null, so a stalled download shows no speed rather than zero.
            if (gained <= 0) return null;

            // For example, 1,000,000 bytes gained over 2 s gives 500,000 bytes per second.
            return gained / span.TotalSeconds;
        }
    }

    // What a new attempt starts from — its bytes count from zero again, not from where the last one got to.
    public void Reset()
    {
        samples.Clear();
        // `newest` is left as it was. Clearing `any` is what makes Add ignore it.
        any = false;
    }
}
