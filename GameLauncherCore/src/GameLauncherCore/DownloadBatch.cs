/*
 * Runs a batch of downloads with bounded concurrency and reports their combined progress. Enqueue
 * waits for a semaphore slot, drives a ParallelDownloader and maps how it ends to a
 * DownloadOutcome, while the downloader's byte callbacks add to shared counters with Interlocked.
 * A 200 ms timer calls Tick to read those counters, pass new bytes to the listener, smooth the
 * speed and update the aggregate progress. Dispose comes last: it stops the timer, flushes a final
 * tick and then blocks further ticks.
 */
using System.Diagnostics;

namespace GameLauncherCore
{
    internal sealed class DownloadBatch : IDisposable
    {
        private const int TICK_MILLIS = 200;

        private readonly PatchManager comms;
        private readonly IDownloadListener listener;
        private readonly SemaphoreSlim slots;
        private readonly AggregateDownloadProgress progress;
        private readonly Timer timer;
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly object tickLock = new object();
        private readonly Stopwatch clock = Stopwatch.StartNew();

        private long received, resumed, reportedToListener, speedBytes;
        private double speedSeconds;
        private double speed;
        private int active;
        private bool disposed;

        public DownloadBatch(PatchManager comms, IDownloadListener listener, long totalBytes, int concurrency)
        {
            this.comms = comms;
            this.listener = listener;
            // A concurrency of zero or less still allows one download at a time.
            slots = new SemaphoreSlim(Math.Max(1, concurrency));

            // Without progress logging no progress object exists, and Tick skips that update.
            if (comms.LogProgress)
                progress = new AggregateDownloadProgress(comms, totalBytes);

            timer = new Timer(_ => Tick(), null, TICK_MILLIS, TICK_MILLIS);
        }

        public CancellationToken Token => cts.Token;

        public void Cancel()
        {
            try
            {
                cts.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public Task<DownloadOutcome> Enqueue(DownloadRequest request, string displayName)
        {
            return Task.Run(async () =>
            {
                try
                {
                    await slots.WaitAsync(cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Cancelled while waiting means no slot was taken, so this returns before the
                    // finally block that releases one.
                    return DownloadOutcome.Cancelled;
                }

                Interlocked.Increment(ref active);

                Stopwatch sw = Stopwatch.StartNew();
                ParallelDownloader downloader = new ParallelDownloader
                {
                    BytesReceived = bytes => Interlocked.Add(ref received, bytes),
                    BytesResumed = bytes =>
                                   {
                                       Interlocked.Add(ref received, bytes);
                                       Interlocked.Add(ref resumed, bytes);
                                   },
                    Log = message => comms.LogToFile(message),
                };

                try
                {
                    await downloader.DownloadAsync(request, cts.Token).ConfigureAwait(false);

                    comms.LogToFile(string.Format("{0}: {1:F1} MB in {2:F1} s ({3})", displayName,
                                                  request.ExpectedSize / 1048576.0,
                                                  sw.Elapsed.TotalSeconds, downloader.LastMode));

                    return DownloadOutcome.Success;
                }
                catch (OperationCanceledException)
                {
                    return DownloadOutcome.Cancelled;
                }
                catch (CorruptDownloadException ex)
                {
                    comms.LogToFile(ex);
                    return DownloadOutcome.Corrupt;
                }
                catch (Exception ex)
                {
                    comms.LogToFile(displayName + ": " + ex.Message);
                    comms.LogToFile(ex);
                    return DownloadOutcome.Failed;
                }
                finally
                {
                    // This runs for every outcome once a slot was taken, which keeps the active
                    // count and the semaphore balanced.
                    Interlocked.Decrement(ref active);
                    slots.Release();
                }
            });
        }

        private void Tick()
        {
            lock (tickLock)
            {
                if (disposed)
                    return;

                // A cancel request on the PatchManager is polled here, so it reaches running
                // downloads within about one tick.
                if (comms.Cancel)
                    Cancel();

                long total = Interlocked.Read(ref received);
                long gross = total - reportedToListener;
                reportedToListener = total;

                double elapsed = clock.Elapsed.TotalSeconds;
                clock.Restart();

                // Resumed bytes are subtracted and the tally is reset, so data already on disk
                // does not inflate the speed.
                speedBytes += Math.Max(0, gross - Interlocked.Exchange(ref resumed, 0));
                speedSeconds += elapsed;
                // Bytes and time build up until at least half a second has passed, about every
                // third 200 ms tick. The first window sets the speed directly and later ones blend
                // into it: 1,000,000 B/s followed by a window at 2,000,000 B/s gives 1,400,000.
                if (speedSeconds >= 0.5)
                {
                    double instant = speedBytes / speedSeconds;
                    speed = speed <= 0 ? instant : speed * 0.6 + instant * 0.4;
                    speedBytes = 0;
                    speedSeconds = 0;
                }

                if (gross != 0 && listener != null)
                    listener.DownloadedBytes(gross);

                if (progress != null)
                    progress.UpdateValues((long)speed, total, Volatile.Read(ref active));
            }
        }

        public void Dispose()
        {
            // Waits up to two seconds for a running timer callback to finish; the Tick after it
            // flushes bytes not yet reported.
            using (ManualResetEvent done = new ManualResetEvent(false))
                if (timer.Dispose(done))
                    done.WaitOne(2000);

            Tick();

            lock (tickLock)
                disposed = true;
        }
    }
}
