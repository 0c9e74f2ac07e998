namespace GameLauncherCore
{
    // After a check: Success means an update is available. After a run: files were patched.
    public enum PatchResult
    {
        Failed,
        Success,
        AlreadyUpToDate
    }

    public enum PatchOperation
    {
        CheckForUpdates,
        Patching,
        ApplyPatch,
        ApplySelfPatch
    }

    public enum PatchStage
    {
        FetchingBuildManifest,
        FetchingSelfPatchManifest,
        VerifyingPatchFiles,
        VerifyingSelfPatchFiles,
        CheckingFreeDiskSpace,
        DownloadPatchFiles,
        DownloadingFiles,
        ExtractingFilesFromArchive,
        UpdatingFiles,
        ApplyingPatch,
        ApplySelfPatch
    }

    public enum PatchFailReason
    {
        None,
        Unknown,
        Cancelled,
        DownloadError,
        CantVerifyVersionInfo,
        UnderMaintenance_AbortApp,
        UnderMaintenance_CanLaunchApp,
        NoSuitablePatchMethodFound,
        FileDoesNotExistOnServer,
        CorruptDownloadError,
        FilesAreNotUpToDateAfterPatch,
        FileIsNotValidOnServer,
        XmlDeserializeError,
        InvalidVersionCode,
        CantVerifyPatchInfo,
        InsufficientSpace,
        RequiresAdminPriviledges,
        MultipleRunningInstances,
        FileLocked,
        FileWriteError,
        SelfPatcherNotFound,
        FatalException
    }

    public static class PatchParameters
    {
        // Threads that hash files while verifying; 0 chooses by drive.
        public static int FileHashThreads = 0;
    }

    public interface IOperationProgress
    {
        int Percentage { get; }
        string ProgressInfo { get; }
        string ProgressNoFileInfo { get; }
    }

    public interface IDownloadListener
    {
        void DownloadedBytes(long bytes);
    }
}
