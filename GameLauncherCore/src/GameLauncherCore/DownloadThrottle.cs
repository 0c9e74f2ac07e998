/*
 * Limits the download rate for the whole process with one shared token bucket. A rate of zero or
 * less turns the limit off.
 */
using System.Diagnostics;

namespace GameLauncherCore
{
    public static class DownloadThrottle
    {
        private static readonly object gate = new object();
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        private static long bytesPerSecond;
        private static double tokens;
        private static double lastSeconds;

        public static long BytesPerSecond
        {
            get => Interlocked.Read(ref bytesPerSecond);
            set => Interlocked.Exchange(ref bytesPerSecond, Math.Max(0L, value));
        }

        public static async Task WaitAsync(int bytes, CancellationToken token)
        {
            while (true)
            {
                long rate = BytesPerSecond;
                if (rate <= 0)
                    return;

                double wait;
                lock (gate)
                {
                    double now = clock.Elapsed.TotalSeconds;
                    // Tokens refill at rate per second, up to a quarter second's worth or the
                    // request size if that is larger, so one big read can still pass; at 400,000
                    // B/s the cap is 100,000.
                    tokens = Math.Min(Math.Max(rate / 4.0, bytes), tokens + (now - lastSeconds) * rate);
                    lastSeconds = now;

                    if (tokens >= bytes)
                    {
                        tokens -= bytes;
                        break;
                    }

                    wait = (bytes - tokens) / rate;
                }

                // The wait is kept between 5 ms and 1 s, and the loop rereads the rate afterward,
                // so a changed limit soon takes effect.
                await Task.Delay(TimeSpan.FromSeconds(Math.Min(Math.Max(wait, 0.005), 1.0)), token)
                          .ConfigureAwait(false);
            }
        }
    }
}
