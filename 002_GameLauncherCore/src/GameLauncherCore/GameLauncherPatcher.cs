// PLACEHOLDER
namespace GameLauncherCore
{
    public class GameLauncherPatcher
    {
        public GameLauncherPatcher(string rootPath, string versionInfoURL, bool useAbsoluteStartPath) { }
        public GameLauncherPatcher SetListener(PatcherAsyncListener listener) => this;
        public bool IsRunning { get; private set; }
        public PatchOperation Operation { get; private set; }
        public PatchResult Result { get; private set; }
        public PatchFailReason FailReason { get; private set; }
        public string NewVersion { get; private set; } = "";
        public void Cancel() { }
        public bool CheckForUpdates(bool verifyFiles) => false;
        public bool Run(bool selfPatching) => false;
        public bool ApplySelfPatch(string selfPatcherExecutable, string postSelfPatchExecutable) => false;
    }
}
