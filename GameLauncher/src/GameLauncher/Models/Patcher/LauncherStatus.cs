namespace GameLauncher.Models.Patcher
{
    public enum LauncherStatus
    {
        play,
        failed,
        downloadingUpdate,
        patching,
        checkingForUpdates,
        verifyingFiles,
        readyToUpdate,
        requireInstall,
        isLinkOnly
    }
}
