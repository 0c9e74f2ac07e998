using Avalonia.Headless.XUnit;
using GameLauncher.Models.Game;

namespace GameLauncher.Tests.App;

public class StartupTests
{
    [AvaloniaFact]
    public void TheHostsGamesAppear()
    {
        using var launcher = new LauncherWindow();
        launcher.PutGames(LauncherWindow.Game(1, "Alpha", "AlphaGame"), LauncherWindow.Game(2, "Beta", "BetaGame"));
        var window = launcher.Open();
        LauncherWindow.WaitFor(() => window.gameFunctions.AvailableGames.Count == 2);
        Assert.Equal("Alpha", GameFunctions.CurrentGame.DisplayTitle);
    }
}
