using System.Threading.Tasks;

namespace GameLauncherCore;

/// <summary>How a play request resolved. Exactly one outcome per request.</summary>
public enum PlayOutcome
{
    /// <summary>The request could not be honoured.</summary>
    Refused,
    /// <summary>The user was not signed in and nothing was launched.</summary>
    Stopped,
    /// <summary>The selected server changed while the request was pending; no game process was
    /// started.</summary>
    ServerChanged,
    /// <summary>The updater window was open and brought forward.</summary>
    Updating,
    /// <summary>The game process was started.</summary>
    Launched,
}

/// <summary>
/// What the embedded UI knows, so it can offer a <b>Play</b> button and steer it.
/// </summary>
public interface IPlayHost
{
    /// <summary>The server the button would start for now, or <c>null</c> while nothing is
    /// selectable.</summary>
    string CurrentServerId { get; }

    /// <summary>Whether a server switch is in progress.</summary>
    bool IsSwitchingServer { get; }

    /// <summary>Whether the update window is open.</summary>
    bool IsPatchRunning { get; }

    /// <summary>
    /// Hold the current server choice. Every call needs a matching
    /// <see cref="ReleaseServerChoice"/>.
    /// </summary>
    void HoldServerChoice();

    /// <summary>Release one <see cref="HoldServerChoice"/>.</summary>
    void ReleaseServerChoice();

    /// <summary>Wait for sign-in to finish before the game connects.</summary>
    Task<bool> WaitForSignInAsync();

    /// <summary>Start the game process.</summary>
    void StartGame();
}
