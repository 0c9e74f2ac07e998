using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using GameLauncher.Controls;
using GameLauncher.Dialogs;
using GameLauncher.Models;
using GameLauncher.Models.Game;
using GameLauncher.Models.Window;
using GameLauncherCore;

namespace GameLauncher.Tests.App;

public class StartupTests
{
    [AvaloniaFact]
    public void OpensInTheSavedLanguageWithTheLauncherVersion()
    {
        using var launcher = new LauncherWindow();
        SettingsManager.Settings.Language = "es_MX";
        SettingsManager.SaveSettings();
        launcher.PutGames(LauncherWindow.Game(1, "Alpha", "AlphaGame"));

        try
        {
            var window = launcher.Open();
            LauncherWindow.WaitFor(() => GameFunctions.CurrentGame != null);

            Assert.Equal("Mi cuenta", window.TopButton_MyAccount.Text);
            Assert.Equal("TODOS LOS JUEGOS", window.AllGamesControl.lbl_ALLGAMES.Text);
            Assert.Equal("1.0.0", window.ViewModel.LauncherVersionText);
        }
        finally
        {
            Localization.SetLanguage("en_US");
        }
    }

    [AvaloniaFact]
    public void TheHostsGamesAppearWithTheLastSelectedOneChosen()
    {
        using var launcher = new LauncherWindow();
        var favourite = LauncherWindow.Game(2, "Beta", "BetaGame");
        favourite["IsFavorite"] = true;
        favourite["IsFreeToPlay"] = true;
        var hidden = LauncherWindow.Game(3, "Hidden", "HiddenGame");
        hidden["Show"] = false;
        launcher.PutGames(LauncherWindow.Game(1, "Alpha", "AlphaGame"), favourite, hidden);
        SettingsManager.Settings.LastSelectedGameId = 2;
        SettingsManager.SaveSettings();
        // Saved before the host renamed the game: the host's title is shown.
        SettingsManager.SaveGamesInfo(new List<GameInfo> { new GameInfo { Id = 1, DisplayTitle = "Alpha's old title", RootName = "AlphaGame", IsFreeToPlay = false, IsMultiplayer = false, IsMacOS = false, IsMobile = false } });

        var window = launcher.Open();
        LauncherWindow.WaitFor(() => GameFunctions.CurrentGame != null);

        Assert.Equal(2, GameFunctions.CurrentGame.Id);
        Assert.Equal(new[] { "Alpha", "Beta" }, window.GamesCovers_List.Children.OfType<GameCoverControl>().Select(c => c.DisplayTitle));
        Assert.Equal("2", window.ListElement_AllGames.Count);
        Assert.Equal("1", window.ListElement_FreeToPlay.Count);
        Assert.Equal("Beta", Assert.Single(window.FavoritesGames_List.Children.OfType<GameIconControl>()).GameInfo.DisplayTitle);
        Assert.Equal(2, SettingsManager.LoadGamesInfo().Count);
    }

    [AvaloniaFact]
    public void WithTheHostDownTheSavedGamesLoadAfterItsDialog()
    {
        using var launcher = new LauncherWindow();
        SettingsManager.SaveGamesInfo(new List<GameInfo> { new GameInfo { Id = 7, DisplayTitle = "Saved", RootName = "SavedGame", IsFreeToPlay = false, IsMultiplayer = false, IsMacOS = false, IsMobile = false } });

        var window = launcher.Open();
        LauncherWindow.WaitFor(() => launcher.Dialog is MessageBox);

        Assert.Contains("Could not reach the host", ((MessageBox)launcher.Dialog).Text.Text);
        Assert.Null(GameFunctions.CurrentGame);
        launcher.Dialog.Close();
        LauncherWindow.WaitFor(() => GameFunctions.CurrentGame != null);
        Assert.Equal("Saved", GameFunctions.CurrentGame.DisplayTitle);
    }

    [AvaloniaFact]
    public void AHostListThatDoesNotParseShowsItsDialog()
    {
        using var launcher = new LauncherWindow();
        launcher.Host.Put("Config/GameList.json", "{ \"Games\": [ {");

        var window = launcher.Open();
        LauncherWindow.WaitFor(() => launcher.Dialog is MessageBox);

        var dialog = (MessageBox)launcher.Dialog;
        Assert.Contains("Error deserializing GameList", dialog.Text.Text);
        dialog.Close();
        LauncherWindow.WaitFor(() => launcher.Dialog is MessageBox next && next != dialog);
        Assert.Contains("No available games", ((MessageBox)launcher.Dialog).Text.Text);
    }

    [AvaloniaFact]
    public void TheWindowTakesTheSavedResolutionMinimisesAndSavesWhenClosed()
    {
        using var launcher = new LauncherWindow();
        SettingsManager.Settings.CurrentResolution = 1;
        SettingsManager.SaveSettings();
        launcher.PutGames(LauncherWindow.Game(1, "Alpha", "AlphaGame"));
        var window = launcher.Open();
        WindowResolution.SetResolutionByIndex(SettingsManager.Settings.CurrentResolution);
        LauncherWindow.WaitFor(() => GameFunctions.CurrentGame != null);
        Assert.Equal(1280, window.Width);

        window.ButtonMinimize.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal(WindowState.Minimized, window.WindowState);

        SettingsManager.Settings.OnAppLaunchAction = 2;
        GameFunctions.CurrentGame.IsFavorite = true;
        window.ButtonClose_Button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.False(window.IsVisible);
        Assert.Contains("\"OnAppLaunchAction\": 2", File.ReadAllText(Path.Combine(LauncherStorage.SettingsDirectory, "settings.json")));
        Assert.True(SettingsManager.LoadGamesInfo().Single().IsFavorite);
    }
}
