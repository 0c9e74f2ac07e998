namespace GameLauncherCore;

// Whether and how the player's Pause button acts — kept pure so the launchers can agree on it in a test
// instead of each deciding it in its own click handler.
public static class DownloadPause
{
    // Pausing is only offered while a patch runs as a plain patching operation.
    public static bool CanPause(bool isRunning, PatchOperation operation) => isRunning && operation == PatchOperation.Patching;

    // Whether a Play attempt that has just come to rest had stopped at the player's pause request rather
    // than finished: a pause was requested and the patch failed as cancelled.
    public static bool EndedByPause(bool pauseRequested, PatchResult result, PatchFailReason reason)
        => pauseRequested && result == PatchResult.Failed && reason == PatchFailReason.Cancelled;
}
