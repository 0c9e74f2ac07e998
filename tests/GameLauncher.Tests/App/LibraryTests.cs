using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using GameLauncher.Controls;
using GameLauncher.Models;
using GameLauncher.Models.Game;
using GameLauncherCore;
using Newtonsoft.Json;

namespace GameLauncher.Tests.App;

public class LibraryTests
{
    [AvaloniaFact]
    public void TheLibraryOpensFromThePillAndPlusAndACoverOrFavouriteSelectsItsGame()
    {
        using var launcher = new LauncherWindow();
        var alpha = LauncherWindow.Game(1, "Alpha", "AlphaGame");
        alpha["IsFavorite"] = true;
        launcher.PutGames(alpha, LauncherWindow.Game(2, "Beta", "BetaGame"));
        var window = Open(launcher, 2);

        Click(window, window.AllGamesControl);
        Assert.Equal("Library", window.gameFunctions.currentWindowTab);
        Assert.True(window.AllGamesControl.IsSelected);
        Assert.True(window.Game_Library_Content.IsHitTestVisible);
        Assert.False(window.Patch_and_News_Content.IsHitTestVisible);

        Click(window, Cover(window, "Beta"));
        ShowsTheGamePanel(window);
        Assert.Equal("Beta", GameFunctions.CurrentGame.DisplayTitle);
        Assert.False(window.AllGamesControl.IsSelected);

        Click(window, window.AddGameButton);
        Assert.Equal("Library", window.gameFunctions.currentWindowTab);
        Assert.True(window.Game_Library_Content.IsHitTestVisible);

        var alphaIcon = window.FavoritesGames_List.Children.OfType<GameIconControl>().Single();
        Click(window, alphaIcon);
        ShowsTheGamePanel(window);
        Assert.Equal("Alpha", GameFunctions.CurrentGame.DisplayTitle);
        Assert.True(alphaIcon.IsSelected);
    }

    [AvaloniaFact]
    public void EachCategoryAndSearchShowJustTheirGames()
    {
        using var launcher = new LauncherWindow();
        var alpha = LauncherWindow.Game(1, "Alpha", "AlphaGame");
        alpha["IsFreeToPlay"] = true;
        alpha["IsFavorite"] = true;
        var beta = LauncherWindow.Game(2, "Beta", "BetaGame");
        beta["Subtitle"] = "Arena";
        beta["IsMultiplayer"] = true;
        beta["IsMobile"] = true;
        var gamma = LauncherWindow.Game(3, "Gamma", "GammaGame");
        gamma["IsMacOS"] = true;
        launcher.PutGames(alpha, beta, gamma);

        // Gamma is installed in a folder of the player's choice, as games.json keeps it.
        var installedGamma = JsonConvert.DeserializeObject<GameInfo>(JsonConvert.SerializeObject(gamma));
        installedGamma.InstallPath = Directory.CreateDirectory(Path.Combine(launcher.Folder, "Gamma")).FullName;
        SettingsManager.SaveGamesInfo(new List<GameInfo> { installedGamma });

        var window = Open(launcher, 3);
        var gammaCover = Cover(window, "Gamma");
        Assert.True(gammaCover.GameImageInstalled.IsVisible);
        Assert.False(gammaCover.GameSubtitle.IsVisible);
        Assert.False(Cover(window, "Beta").GameImageInstalled.IsVisible);

        Click(window, window.AllGamesControl);
        var categories = new (ListElementControl row, LocalizationID label, string[] titles)[]
        {
            (window.ListElement_FreeToPlay, LocalizationID.MainUI_Library_FreeToPlay, new[] { "Alpha" }),
            (window.ListElement_Multiplayer, LocalizationID.MainUI_Library_Multiplayer, new[] { "Beta" }),
            (window.ListElement_MacOS, LocalizationID.MainUI_Library_MacOS, new[] { "Gamma" }),
            (window.ListElement_Mobile, LocalizationID.MainUI_Library_Mobile, new[] { "Beta" }),
            (window.ListElement_Installed, LocalizationID.MainUI_Library_Installed, new[] { "Gamma" }),
            (window.ListElement_Favorites, LocalizationID.MainUI_Library_Favorites, new[] { "Alpha" }),
            (window.ListElement_AllGames, LocalizationID.MainUI_Library_AllGames, new[] { "Alpha", "Beta", "Gamma" })
        };
        foreach (var (row, label, titles) in categories)
        {
            Click(window, row);
            Assert.Equal(titles, VisibleTitles(window));
            Assert.Equal(Localization.Get(label), window.lbl_CurrentCategory.Text);
            Assert.Equal(new[] { row }, window.LeftSide.Children.OfType<ListElementControl>().Where(x => x.IsSelected));
        }

        var searchField = window.SearchBar.GetLogicalDescendants().OfType<TextBox>().Single();
        foreach (var (text, titles) in new[] { ("ALP", new[] { "Alpha" }), ("arena", new[] { "Beta" }), ("", new[] { "Alpha", "Beta", "Gamma" }) })
        {
            searchField.Text = text;
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(titles, VisibleTitles(window));
        }
    }

    private static MainWindow Open(LauncherWindow launcher, int games)
    {
        foreach (string game in new[] { "AlphaGame", "BetaGame", "GammaGame" })
            launcher.Host.Put($"News/{game}/en_US.json", "{\"News\":[{\"title\":\"" + game + "\"}]}");
        var window = launcher.Open();
        LauncherWindow.WaitFor(() => window.gameFunctions.AvailableGames.Count == games && GameFunctions.CurrentGame != null
            && window.AllGamesControl.IsEnabled && window.Right_Panel.IsVisible);
        return window;
    }

    private static GameCoverControl Cover(MainWindow window, string title) =>
        window.GamesCovers_List.Children.OfType<GameCoverControl>().Single(x => x.DisplayTitle == title);

    private static string[] VisibleTitles(MainWindow window) =>
        window.GamesCovers_List.Children.OfType<GameCoverControl>().Where(x => x.IsVisible).Select(x => x.DisplayTitle).ToArray();

    private static void ShowsTheGamePanel(MainWindow window)
    {
        // The panel fades in with the render clock, which ticks here only when asked.
        LauncherWindow.WaitFor(() =>
        {
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
            return window.Patch_and_News_Content.Opacity == 1 && window.AllGamesControl.IsEnabled && window.Right_Panel.IsVisible;
        });
        Assert.Equal("Game", window.gameFunctions.currentWindowTab);
        Assert.True(window.Patch_and_News_Content.IsHitTestVisible);
        Assert.False(window.Game_Library_Content.IsHitTestVisible);
    }

    // A left click in the middle of the control, through the window's pointer input.
    private static void Click(MainWindow window, Control control)
    {
        window.UpdateLayout();
        Dispatcher.UIThread.RunJobs();
        var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window).Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }
}
