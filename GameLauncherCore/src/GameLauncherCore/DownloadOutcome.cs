namespace GameLauncherCore
{
    public enum DownloadOutcome
    {
        Success,
        Failed,
        Corrupt,
        Cancelled
    }
}
