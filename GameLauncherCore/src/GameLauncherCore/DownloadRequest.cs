/*
 * Plain data for one file to fetch with its expected size and MD5, plus the exception for corrupt
 * results.
 */
namespace GameLauncherCore
{
    public sealed class DownloadRequest
    {
        public string Url;
        public string Path;
        public long ExpectedSize;
        public string ExpectedMd5;
    }

    public sealed class CorruptDownloadException : Exception
    {
        public CorruptDownloadException(string message) : base(message)
        {
        }
    }
}
