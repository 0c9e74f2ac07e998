using System.Net;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;

namespace GameLauncherCore
{
    // Downloads one file over HTTP to <Path>.tmp, then moves it to Path. A .tmp left by an earlier try is resumed
    // with a Range request; the request's address is tried on each of its mirrors in turn.
    internal sealed class ParallelDownloader
    {
        private const int CHUNK_SIZE = 81920;

        private static readonly HttpClient client = new HttpClient();

        public Action<long> BytesReceived;
        public Action<long> BytesResumed;
        public Action<string> Log;
        public string LastMode = "";

        // The furthest point of the file already reported, so bytes fetched again after a restart are not counted twice.
        private long reported;

        public async Task DownloadAsync(DownloadRequest request, CancellationToken token)
        {
            string temp = request.Path + ".tmp";
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(request.Path)));

            Exception last = null;
            bool done = false;
            foreach (string candidate in HostMirrors.Candidates(request.Url))
            {
                token.ThrowIfCancellationRequested();
                string url = HostMirrors.WithContentHash(candidate, request.ExpectedMd5);
                try
                {
                    if (await TryDownloadAsync(url, temp, request.ExpectedSize, token).ConfigureAwait(false))
                    {
                        done = true;
                        break;
                    }
                    Log?.Invoke(url + ": not found");
                }
                catch (Exception e) when (e is HttpRequestException || e is IOException ||
                                          e is OperationCanceledException && !token.IsCancellationRequested)
                {
                    Log?.Invoke(url + ": " + e.Message);
                    last = e;
                }
            }

            if (!done)
            {
                if (last == null)
                    throw new PermanentPatchDownloadException(request.Url + " does not exist on the server",
                                                              PatchFailReason.FileDoesNotExistOnServer);
                // A response that broke off part way (the connection dropped) is a failed download, not a failed write.
                if (last is HttpIOException)
                    throw new HttpRequestException(last.Message, last);
                ExceptionDispatchInfo.Throw(last);
            }

            long size = new FileInfo(temp).Length;
            string md5;
            using (FileStream file = File.OpenRead(temp))
                md5 = Convert.ToHexStringLower(await MD5.HashDataAsync(file, token).ConfigureAwait(false));

            if (request.ExpectedSize > 0 && size != request.ExpectedSize ||
                !string.IsNullOrEmpty(request.ExpectedMd5) && !string.Equals(md5, request.ExpectedMd5, StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(temp);
                throw new CorruptDownloadException(string.Format("{0}: got {1} bytes with MD5 {2}, expected {3} bytes with MD5 {4}",
                                                                 request.Url, size, md5, request.ExpectedSize, request.ExpectedMd5));
            }

            File.Move(temp, request.Path, true);
        }

        // False when the server does not have the file.
        private async Task<bool> TryDownloadAsync(string url, string temp, long expectedSize, CancellationToken token)
        {
            long kept = File.Exists(temp) ? new FileInfo(temp).Length : 0;
            // A .tmp already as long as the file (or longer) was never moved into place: fetch it again.
            if (expectedSize > 0 && kept >= expectedSize)
                kept = 0;

            using HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, url);
            if (kept > 0)
                message.Headers.Range = new RangeHeaderValue(kept, null);

            using HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token)
                                                             .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.NotFound)
                return false;
            // Nothing lies past the .tmp's end (the file's size was not known): the .tmp is not resumable, so fetch it again.
            if (kept > 0 && response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                File.Delete(temp);
                return await TryDownloadAsync(url, temp, expectedSize, token).ConfigureAwait(false);
            }
            response.EnsureSuccessStatusCode();

            bool resumed = kept > 0 && response.StatusCode == HttpStatusCode.PartialContent;
            if (kept > 0 && !resumed)
                Log?.Invoke(url + ": the server sent the whole file, starting over");
            if (!resumed)
                kept = 0;
            LastMode = resumed ? "resumed" : "whole";

            if (kept > reported)
            {
                BytesResumed?.Invoke(kept - reported);
                reported = kept;
            }

            long position = kept;
            byte[] buffer = new byte[CHUNK_SIZE];
            using Stream body = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
            using FileStream file = new FileStream(temp, resumed ? FileMode.Append : FileMode.Create, FileAccess.Write);
            int read;
            while ((read = await body.ReadAsync(buffer, token).ConfigureAwait(false)) > 0)
            {
                await DownloadThrottle.WaitAsync(read, token).ConfigureAwait(false);
                await file.WriteAsync(buffer.AsMemory(0, read), token).ConfigureAwait(false);
                position += read;
                if (position > reported)
                {
                    BytesReceived?.Invoke(position - reported);
                    reported = position;
                }
            }
            return true;
        }
    }
}
