using System;
using System.Threading;
using System.Threading.Tasks;

namespace GameLauncherCore;

// The Play button, as one attempt at a time: a second click while the first is still waiting is refused, and
// the attempt remembers the server it was clicked into, so an answer that arrives after a server switch does
// not start the game on the wrong one.
public sealed class PlayInFlight
{
    int busy;

    public bool IsBusy => Volatile.Read(ref busy) != 0;

    // Claims the button for one attempt, or returns null while another attempt holds it.
    public Attempt? TryBegin(string serverId)
    {
        if (serverId is null) throw new ArgumentNullException(nameof(serverId));
        if (Interlocked.CompareExchange(ref busy, 1, 0) != 0) return null;
        return new Attempt(this, serverId);
    }

    // One Play click: waits for sign-in with the server choice held, then starts the game only if the player
    // is still on the server clicked into and no patch is running.
    public async Task<PlayOutcome> RunAsync(IPlayHost host)
    {
        if (host is null) throw new ArgumentNullException(nameof(host));
        if (host.IsSwitchingServer) return PlayOutcome.Refused;

        using var attempt = TryBegin(host.CurrentServerId);
        if (attempt is null) return PlayOutcome.Refused;

        host.HoldServerChoice();
        try
        {
            if (!await host.WaitForSignInAsync()) return PlayOutcome.Stopped;
        }
        finally
        {
            host.ReleaseServerChoice();
        }

        var patchRunning = host.IsPatchRunning;
        if (!attempt.MayStillLaunch(host.CurrentServerId, patchRunning))
            return patchRunning ? PlayOutcome.Updating : PlayOutcome.ServerChanged;

        host.StartGame();
        return PlayOutcome.Launched;
    }

    public sealed class Attempt : IDisposable
    {
        PlayInFlight? owner;

        internal Attempt(PlayInFlight owner, string serverId)
        {
            this.owner = owner;
            ServerId = serverId;
        }

        public string ServerId { get; }

        // True when the player may still start it: the same server and no patch running.
        public bool MayStillLaunch(string currentServerId, bool patchRunning)
            => !patchRunning && string.Equals(ServerId, currentServerId, StringComparison.Ordinal);

        // Frees the button; only the first call counts.
        public void Dispose()
        {
            var released = Interlocked.Exchange(ref owner, null);
            if (released != null) Volatile.Write(ref released.busy, 0);
        }
    }
}

// One dialog on a launcher at a time: a second Play click while its first wait is up, or a second selection event
// before the switch shows, must find the one already open instead of opening another.
public sealed class SharedPrompt
{
    readonly object sync = new();
    TaskCompletionSource<bool>? open;

    public bool IsOpen { get { lock (sync) return open is not null; } }

    // Runs `show` unless one is already open, and returns what the open one's caller chose.
    public Task<bool> ShowAsync(Func<bool> show)
    {
        if (show is null) throw new ArgumentNullException(nameof(show));

        TaskCompletionSource<bool> mine;
        lock (sync)
        {
            if (open is not null) return open.Task;
            mine = open = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        try
        {
            var choice = show();
            lock (sync) open = null;
            mine.SetResult(choice);
        }
        catch (Exception failure)
        {
            lock (sync) open = null;
            mine.SetException(failure);
        }

        return mine.Task;
    }

    // The same for a prompt that answers later: the prompt stays open until its task ends, and a cancelled
    // or missing task counts as "no".
    public Task<bool> ShowPanelAsync(Func<Task<bool>> show)
    {
        if (show is null) throw new ArgumentNullException(nameof(show));

        TaskCompletionSource<bool> mine;
        lock (sync)
        {
            if (open is not null) return open.Task;
            mine = open = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        Task<bool> shown;
        try
        {
            shown = show() ?? Task.FromResult(false);
        }
        catch (Exception failure)
        {
            lock (sync) open = null;
            mine.SetException(failure);
            return mine.Task;
        }

        shown.ContinueWith(done =>
        {
            lock (sync) open = null;
            if (done.IsFaulted)
            {
                mine.SetException(done.Exception!.InnerExceptions);
                return;
            }
            if (done.IsCanceled)
            {
                mine.SetResult(false);
                return;
            }
            mine.SetResult(done.Result);
        }, TaskScheduler.Default);

        return mine.Task;
    }
}
