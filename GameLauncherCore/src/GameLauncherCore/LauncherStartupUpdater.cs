/*
 * Runs the launcher's own update at startup: a check pass, then, if an update is found and the
 * game is not running, a download pass. Both passes go through RunOperationAsync, which listens
 * for the patcher's finish and maps its result to an UpdateAttempt. StartupUpdate receives
 * PrepareAsync for those passes and a callback that applies the self-patch, which relies on the
 * patcher field PrepareAsync last set. The gate overload routes progress and phase changes into a
 * LauncherStartupGate and waits on its holds before restarting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rallavik.Launcher.Updates;

namespace GameLauncherCore;

// The launchers share the same startup transaction: ask the runtime whether this launcher has an update,
// download it, then hand off to the SelfPatcher.
public sealed class LauncherStartupUpdater
{
    readonly string root, manifest, executable;
    readonly Func<StartupDownloadHandler> createDownload;
    readonly Func<bool> gameRunning;
    readonly Func<TimeSpan, CancellationToken, Task> delay;
    /// <summary>
    /// Replaced on every PrepareAsync; the apply callback and RunOperationAsync use whichever
    /// instance was created last.
    /// </summary>
    GameLauncherPatcher patcher;

    public LauncherStartupUpdater(string root, string manifest, string executable)
        : this(
            root,
            manifest,
            executable,
            () => new StartupDownloadHandler(),
            UpdateSafety.IsGameRunning,
            null)
    { }

    internal LauncherStartupUpdater(string root, string manifest, string executable,
        Func<StartupDownloadHandler> createDownload, Func<bool> gameRunning,
        Func<TimeSpan, CancellationToken, Task> delay)
    {
        this.root = root;
        this.manifest = manifest;
        this.executable = executable;
        this.createDownload = createDownload;
        this.gameRunning = gameRunning;
        this.delay = delay;
    }

    public Task<bool> RunAsync(Action<string> progress, CancellationToken token)
    {
        return new StartupUpdate(gameRunning, cancellation => PrepareAsync(progress, null, cancellation),
            () => patcher.ApplySelfPatch(PatchUtils.GetDefaultSelfPatcherExecutablePath("SelfPatcher.exe"), executable),
            delay).RunAsync(progress, token);
    }

    /// <summary>
    /// Passing MarkUpdateFound makes PrepareAsync suppress percentage text during the check, so the
    /// gate shows its checking message until an update is found.
    /// </summary>
    public Task<bool> RunAsync(LauncherStartupGate gate, CancellationToken token) =>
        gate.RunAsync((phaseGate, cancellation) => new StartupUpdate(gameRunning,
            inner => PrepareAsync(phaseGate.Report, phaseGate.MarkUpdateFound, inner),
            () => patcher.ApplySelfPatch(PatchUtils.GetDefaultSelfPatcherExecutablePath("SelfPatcher.exe"), executable),
            delay, phaseGate.BeforeRestartAsync).RunAsync(phaseGate.Report, cancellation), token);

    async Task<UpdateAttempt> PrepareAsync(Action<string> progress, Action updateFound, CancellationToken token)
    {
        // Disposed when PrepareAsync returns; the factory hands the patcher this same instance for
        // both passes.
        using var download = createDownload();
        patcher = new GameLauncherPatcher(root, manifest, useAbsoluteStartPath: false)
            .UseDownloadAttempts(1)
            .UseCustomDownloadHandler(new DownloadHandlerFactory(() => download));

        // Cancellation stops both the patcher and the download handler the patcher was given.
        using var registration = token.Register(() => { patcher.Cancel(); download.Cancel(); });
        var checkResult = await RunOperationAsync(() => patcher.CheckForUpdates(false),
            updateFound == null ? progress : null, download);
        // A found update is left undownloaded while the game runs; the check's result is returned
        // instead.
        if (checkResult != UpdateAttempt.Updating || gameRunning()) return checkResult;

        updateFound?.Invoke();
        progress("Downloading launcher update…");
        return await RunOperationAsync(() => patcher.Run(true), progress, download);
    }

    async Task<UpdateAttempt> RunOperationAsync(Func<bool> start, Action<string> progress, IDownloadHandler download)
    {
        var finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var listener = new PatcherAsyncListener();
        listener.OnFinish += () => finished.TrySetResult(true);
        if (progress != null)
            listener.OnProgressChanged += value => progress("Updating launcher… " + value.Percentage + "%");
        patcher.SetListener(listener);

        // A refused start returns Failed without waiting for a finish event.
        if (!start()) return UpdateAttempt.Failed;
        while (!finished.Task.IsCompleted)
        {
            // Checked on every 100 ms poll, so a game started mid-download cancels the pass; the
            // loop still waits for OnFinish.
            if (gameRunning())
            {
                patcher.Cancel();
                download.Cancel();
            }
            await Task.WhenAny(finished.Task, Task.Delay(100));
        }
        await finished.Task;

        if (patcher.Result == PatchResult.AlreadyUpToDate) return UpdateAttempt.NoChange;
        if (patcher.Result == PatchResult.Success) return UpdateAttempt.Updating;
        // Only download and corrupt-download failures count as network trouble; any other failure
        // is Failed.
        return patcher.FailReason == PatchFailReason.DownloadError
            || patcher.FailReason == PatchFailReason.CorruptDownloadError
            ? UpdateAttempt.NetworkFailure : UpdateAttempt.Failed;
    }
}
