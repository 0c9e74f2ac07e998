/*
 * Holds the first screen until the self-update pass ends, and keeps it shut when that pass hands
 * off to a restart. RunAsync runs the update callback and opens the gate in its finally block
 * unless the callback returned true, so a throw or a false result still lets the launcher start.
 * While the pass runs, Report and MarkUpdateFound feed the message and phase the screen reads,
 * each raising Changed outside the lock. Other work takes holds through TryHoldRestart, and
 * BeforeRestartAsync waits for every hold to be released before the restart goes ahead.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GameLauncherCore;

// Holds the launcher's first screen until the self-update decision has finished.
// Once a restart has been handed off, no other launch path may claim that the
// launcher is ready while its acknowledgement is waiting to stop the old process.
public sealed class LauncherStartupGate
{
    public static LauncherStartupGate Current
    {
        get => Volatile.Read(ref current);
        // A null assignment installs a fresh open gate, so readers of Current never see null.
        set => Volatile.Write(ref current, value ?? Open());
    }
    static LauncherStartupGate current = Open();

    // A gate that is already open: nothing to wait for.
    public static LauncherStartupGate Open()
    {
        var gate = new LauncherStartupGate
        {
            phase = StartupPhase.Ready,
            message = "",
        };
        gate.ready.TrySetResult(true);
        return gate;
    }

    readonly object sync = new();
    readonly TaskCompletionSource<bool> ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    TaskCompletionSource<bool> holdsReleased;
    int holds;
    bool restarting;
    StartupPhase phase = StartupPhase.Checking;
    string message = "Checking for launcher updates…";

    public Task WhenReady => ready.Task;
    /// <summary>
    /// Only true once OpenGate or Open has completed the ready task; a pass that returns a restart
    /// leaves it false for good.
    /// </summary>
    public bool CanStartGame => ready.Task.IsCompleted;
    public event System.Action Changed;

    public StartupPhase Phase { get { lock (sync) return phase; } }
    public string Message { get { lock (sync) return message; } }

    /// <summary>
    /// The callback's true result means a restart was handed off, and is passed back to the caller
    /// unchanged.
    /// </summary>
    public async Task<bool> RunAsync(System.Func<LauncherStartupGate, CancellationToken, Task<bool>> update,
        CancellationToken token)
    {
        var restart = false;
        try
        {
            restart = await update(this, token).ConfigureAwait(false);
            return restart;
        }
        finally
        {
            // Runs on failure and on exceptions too, so only an explicit restart keeps the screen
            // held.
            if (!restart) OpenGate();
        }
    }

    public void Report(string text)
    {
        lock (sync)
        {
            // After the gate opens, late progress text is dropped, and repeated text raises no
            // Changed.
            if (phase == StartupPhase.Ready || text == message) return;
            message = text ?? "";
        }
        Changed?.Invoke();
    }

    public void MarkUpdateFound() => SetPhase(StartupPhase.Updating);

    public Task BeforeRestartAsync(CancellationToken token)
    {
        Task wait;
        lock (sync)
        {
            // Set before the hold count is read, so no new hold can slip in once this waiter
            // starts.
            restarting = true;
            phase = StartupPhase.Restarting;
            if (holds == 0)
            {
                wait = Task.CompletedTask;
            }
            else
            {
                // Every caller that arrives while holds remain shares one completion, which
                // Release or OpenGate completes.
                holdsReleased ??= new TaskCompletionSource<bool>(
                    TaskCreationOptions.RunContinuationsAsynchronously);
                wait = holdsReleased.Task;
            }
        }
        Changed?.Invoke();
        // Cancelling the token ends only this wait; the phase stays Restarting and new holds stay
        // refused.
        return wait.IsCompleted ? wait : wait.WaitAsync(token);
    }

    public bool TryHoldRestart(out System.IDisposable hold)
    {
        lock (sync)
        {
            if (restarting)
            {
                hold = null;
                return false;
            }
            ++holds;
        }
        hold = new Hold(this);
        return true;
    }

    void Release()
    {
        TaskCompletionSource<bool> released = null;
        lock (sync)
        {
            --holds;
            if (holds == 0 && holdsReleased != null)
            {
                released = holdsReleased;
                holdsReleased = null;
            }
        }
        // Completed outside the lock so waiters' continuations never run under it.
        released?.TrySetResult(true);
    }

    void SetPhase(StartupPhase next)
    {
        lock (sync)
        {
            // Never let a stale discovery screen overwrite a finished pass.
            if (phase == StartupPhase.Ready || phase == next) return;
            phase = next;
        }
        Changed?.Invoke();
    }

    void OpenGate()
    {
        lock (sync)
        {
            restarting = false;
            phase = StartupPhase.Ready;
            message = "";
            if (holdsReleased != null)
            {
                // Opening the gate wakes a pending restart wait even if holds are still out.
                holdsReleased.TrySetResult(true);
                holdsReleased = null;
            }
        }
        ready.TrySetResult(true);
        Changed?.Invoke();
    }

    sealed class Hold(LauncherStartupGate gate) : System.IDisposable
    {
        LauncherStartupGate gate = gate;
        /// <summary>
        /// Exchange makes a second Dispose a no-op, so one hold lowers the count once.
        /// </summary>
        public void Dispose() => System.Threading.Interlocked.Exchange(ref gate, null)?.Release();
    }

    public enum StartupPhase
    {
        Checking,
        Updating,
        Restarting,
        Ready,
    }
}
