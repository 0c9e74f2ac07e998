/*
 * Runs HTTP GET downloads in the background and reports each result through a completion event, as
 * a string or as a file on disk. Start records a per-request cancellation source in the shared set
 * under the lock and fires DownloadAsync without awaiting it. DownloadAsync streams the body in 80
 * KB chunks and removes its source from the set when it ends. Cancel and Dispose copy the set
 * under the lock and cancel the copies outside it; Dispose also sets the flag that makes later
 * Start calls throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace GameLauncherCore;

/// <summary>
/// HTTP download handler. Every request, and every read of the body, must make progress within
/// the stall timeout; otherwise the download ends with a <see cref="TimeoutException"/>.
/// </summary>
internal sealed class StartupDownloadHandler : IDownloadHandler, IDisposable
{
    private readonly HttpClient client;
    private readonly TimeSpan stallTimeout;
    private readonly object requestsLock = new();
    private readonly HashSet<CancellationTokenSource> requests = new();
    private bool disposed;

    public event DownloadStringCompletedEventHandler OnDownloadStringComplete;
    public event DownloadFileCompletedEventHandler OnDownloadFileComplete;
    public event DownloadProgressChangedEventHandler OnDownloadFileProgressChange;
    public string DownloadedFilePath { get; set; }
    public string DownloadedFilename { get; set; }
    public long DownloadedFileSize { get; set; }
    public DownloadProgress Progress { get; set; }

    internal StartupDownloadHandler(HttpMessageHandler handler = null,
        TimeSpan? stallTimeout = null)
    {
        client = handler == null ? new HttpClient() : new HttpClient(handler);
        // With the client's own timeout switched off, the stall timer in DownloadAsync is the only
        // time limit this class sets.
        client.Timeout = Timeout.InfiniteTimeSpan;
        // The default stall limit is 30 seconds.
        this.stallTimeout = stallTimeout ?? TimeSpan.FromSeconds(30);
    }

    public void DownloadString(string url, object state) => Start(url, null, state);

    public void DownloadFile(string url, string path, object state) => Start(url, path, state);

    public void Cancel()
    {
        CancellationTokenSource[] active;
        lock (requestsLock)
        {
            // The set is copied under the lock and cancelled outside it, because DownloadAsync's
            // finally block takes the same lock to remove its entry.
            active = new CancellationTokenSource[requests.Count];
            requests.CopyTo(active);
        }
        CancelRequests(active);
    }

    private void Start(string url, string path, object state)
    {
        var cancellation = new CancellationTokenSource();
        lock (requestsLock)
        {
            // Checking the flag under the same lock Dispose uses means no request can join the set
            // after Dispose has taken its snapshot.
            if (disposed)
            {
                cancellation.Dispose();
                throw new ObjectDisposedException(nameof(StartupDownloadHandler));
            }
            requests.Add(cancellation);
        }

        // The task is discarded; results and errors reach callers only through the completion
        // events.
        _ = DownloadAsync(url, path, state, cancellation);
    }

    private async Task DownloadAsync(string url, string path, object state, CancellationTokenSource cancellation)
    {
        // Yielding first lets DownloadString and DownloadFile return to their caller before any
        // network work starts.
        await Task.Yield();
        Exception error = null;
        string content = null;
        // Each source is disposed when its request ends, so a concurrent Cancel may find it
        // disposed; CancelRequests absorbs that.
        using (cancellation)
        using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellation.Token))
        {
            try
            {
                // CancelAfter restarts the countdown from now, so the limit covers the request up
                // to the response headers.
                timeout.CancelAfter(stallTimeout);
                using var response = await client.GetAsync(url,
                        HttpCompletionOption.ResponseHeadersRead, timeout.Token);
                response.EnsureSuccessStatusCode();
                using var input = await response.Content.ReadAsStreamAsync(timeout.Token);
                using var output = path == null
                    ? (Stream)new MemoryStream()
                    : File.Create(path);
                var buffer = new byte[81_920];
                long received = 0;
                while (true)
                {
                    // Rearmed before every read, so the limit applies per chunk: with 30 seconds,
                    // data arriving every 10 seconds never times out however long the whole
                    // download runs.
                    timeout.CancelAfter(stallTimeout);
                    int count = await input.ReadAsync(buffer, 0, buffer.Length, timeout.Token);
                    if (count == 0) break;
                    await output.WriteAsync(buffer, 0, count, timeout.Token);
                    received += count;
                    // Progress is raised only for file downloads; the total is 0 when the response
                    // has no Content-Length.
                    if (path != null)
                        OnDownloadFileProgressChange?.Invoke(received,
                            response.Content.Headers.ContentLength.GetValueOrDefault());
                }
                // The body is decoded as UTF-8 whatever charset the response declares.
                if (path == null) content = System.Text.Encoding.UTF8.GetString(((MemoryStream)output).ToArray());
            }
            catch (OperationCanceledException ex) when (!cancellation.IsCancellationRequested &&
                                                        timeout.IsCancellationRequested)
            {
                // Only a fired stall timer without a user cancel becomes a TimeoutException; a
                // user cancel falls to the general catch and is reported as cancelled with its
                // exception.
                error = new TimeoutException("Launcher download stopped receiving data.", ex);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                lock (requestsLock) requests.Remove(cancellation);
            }
        }

        // The cancelled flag is true only after Cancel or Dispose, never for a stall timeout
        // alone.
        if (path == null)
            OnDownloadStringComplete?.Invoke(cancellation.IsCancellationRequested, error, content, state);
        else
            OnDownloadFileComplete?.Invoke(cancellation.IsCancellationRequested, error, state);
    }

    public void Dispose()
    {
        CancellationTokenSource[] active;
        lock (requestsLock)
        {
            disposed = true;
            active = new CancellationTokenSource[requests.Count];
            requests.CopyTo(active);
        }
        CancelRequests(active);
        // The client is disposed only after every pending request has been told to cancel.
        client.Dispose();
    }

    private static void CancelRequests(CancellationTokenSource[] active)
    {
        // A request can finish and dispose its source between the snapshot and this call, so
        // ObjectDisposedException is ignored.
        foreach (var request in active)
            try { request.Cancel(); }
            catch (ObjectDisposedException) { }
    }
}
