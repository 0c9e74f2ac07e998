namespace GameLauncherCore;

/// <summary>Byte counts of a running download.</summary>
public interface IDownloadTotals
{
    long BytesDownloaded { get; }

    /// <summary>
    /// Expected total for the running download, counted like BytesDownloaded.
    /// </summary>
    long BytesToDownload { get; }
}
