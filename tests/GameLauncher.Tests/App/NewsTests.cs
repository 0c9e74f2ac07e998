using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using GameLauncher.Models;
using GameLauncher.Models.Game;
using GameLauncher.Models.Patcher;
using GameLauncherCore;
using Newtonsoft.Json;

namespace GameLauncher.Tests.App;

public class NewsTests
{
    private const string AlphaNews = "News/AlphaGame/en_US.json";

    // A news file as the host serves it: one news item per title, each with an address; an alert when given.
    private static string News(string alert, params string[] titles) => JsonConvert.SerializeObject(new
    {
        MyAccountURL = "http://127.0.0.1/account",
        WebpageURL = "http://127.0.0.1/web",
        PatchNotesURL = "http://127.0.0.1/notes",
        ReportBugURL = "http://127.0.0.1/bug",
        Alerts = alert == null ? new object[0] : new object[] { new { text = alert, interactionURL = "http://127.0.0.1/alert" } },
        News = titles.Select(t => new
        {
            header = "Header", title = t, subtitle = "", date = "2026-12-01", content = t + " text",
            imageURL = "", interactionURL = "http://127.0.0.1/" + t, buttonText = "Read " + t
        })
    });

    private static string KeptFile(string rootName) =>
        NewsFeedCache.FileFor(LauncherStorage.ContentDirectory, rootName, PatcherFunctions.CurrentSelectedEnvironment, "en_US");

    // Runs the UI thread's own loop, timers included, until the condition holds or the time is up.
    private static bool RunUntil(Func<bool> condition, double seconds)
    {
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
        var poll = new DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.Background, (s, e) =>
        {
            if (condition())
                cts.Cancel();
        });
        poll.Start();
        Dispatcher.UIThread.MainLoop(cts.Token);
        poll.Stop();
        return condition();
    }

    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public void TheSelectedGamesNewsShowAsSlidesCardsAlertAndLinks()
    {
        int interval = LauncherConfig.SlideShowInterval;
        LauncherConfig.SlideShowInterval = 1;
        string path = Environment.GetEnvironmentVariable("PATH");
        try
        {
            using var launcher = new LauncherWindow();
            launcher.PutGames(LauncherWindow.Game(1, "Alpha", "AlphaGame"));
            launcher.Host.Put(AlphaNews, News("Servers down at noon", "One", "Two", "Three", "Four", "Five"));
            var window = launcher.Open();
            var slideshow = window.NewsSlideshow;

            LauncherWindow.WaitFor(() => window.Right_Panel.IsVisible);
            Assert.Equal("One", slideshow.ViewModel.News_Title);
            Assert.False(window.LoadingContent_ScrollViewer.IsVisible);
            Assert.Equal(3, slideshow.SlideShow_MiniButtonList.Children.Count);
            Assert.True(slideshow.News_Button.IsVisible);
            Assert.Equal("Read One", slideshow.ViewModel.News_ButtonContent);
            Assert.Equal("http://127.0.0.1/One", PatcherFunctions.NEWS_CURRENT_URL);
            Assert.Equal(2, window.Content_Inferior.Children.Count);
            Assert.True(window.Alert_Menu.IsVisible);
            Assert.Equal("Servers down at noon", window.AlertNotification_Text.Text);
            Assert.Equal("http://127.0.0.1/alert", window.newsFunctions.newsContent.Alerts[0].interactionURL);
            Assert.Equal(("http://127.0.0.1/account", "http://127.0.0.1/web", "http://127.0.0.1/notes", "http://127.0.0.1/bug"),
                (PatcherFunctions.MY_ACCOUNT_URL, PatcherFunctions.WEBPAGE_URL, PatcherFunctions.PATCH_NOTES_URL, PatcherFunctions.REPORT_BUG_URL));
            LauncherWindow.WaitFor(() => File.Exists(KeptFile("AlphaGame")));

            // The next slide after the interval.
            Assert.True(RunUntil(() => slideshow.ViewModel.News_Title == "Two", 5));
            Assert.Equal("http://127.0.0.1/Two", PatcherFunctions.NEWS_CURRENT_URL);

            // Pause: the slide stays and the glyph turns to play.
            Click(slideshow.SlideShow_Button);
            Assert.False(window.newsFunctions.IsSlideshowPlaying());
            Assert.Equal("▶", slideshow.SlideShow_Button_Image.Text);
            string paused = slideshow.ViewModel.News_Title;
            Assert.False(RunUntil(() => slideshow.ViewModel.News_Title != paused, 1.5));

            // Read more, clicked on the paused slide, opens its address with the desktop's handler (here one that notes it).
            string opened = Path.Combine(launcher.Folder, "opened.txt");
            string handler = Path.Combine(launcher.Folder, "xdg-open");
            File.WriteAllText(handler, $"#!/bin/sh\necho \"$1\" > '{opened}'\n");
            Process.Start("chmod", ["+x", handler]).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", launcher.Folder + ":" + path);
            LauncherWindow.ClickAt(slideshow.News_Button);
            LauncherWindow.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
            Assert.Equal("http://127.0.0.1/" + paused, File.ReadAllText(opened).Trim());

            // A slide's button shows it; play turns on from there.
            Click((Button)slideshow.SlideShow_MiniButtonList.Children[0]);
            Assert.Equal("One", slideshow.ViewModel.News_Title);
            Click(slideshow.SlideShow_Button);
            Assert.True(window.newsFunctions.IsSlideshowPlaying());
            Assert.Equal("❚❚", slideshow.SlideShow_Button_Image.Text);
            Assert.True(RunUntil(() => slideshow.ViewModel.News_Title == "Two", 5));
        }
        finally
        {
            LauncherConfig.SlideShowInterval = interval;
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [AvaloniaFact]
    public void TheKeptNewsShowWhenTheHostIsDown()
    {
        using var launcher = new LauncherWindow();
        SettingsManager.SaveGamesInfo(new List<GameInfo> { new GameInfo { Id = 1, RootName = "AlphaGame", IsFreeToPlay = false, IsMultiplayer = false, IsMacOS = false, IsMobile = false } });
        File.WriteAllText(KeptFile("AlphaGame"), News(null, "Kept"));
        launcher.Host.Dispose();
        var window = launcher.Open();

        LauncherWindow.WaitFor(() => launcher.Dialog != null);
        launcher.Dialog.Close();
        LauncherWindow.WaitFor(() => window.Right_Panel.IsVisible);
        Assert.Equal("Kept", window.NewsSlideshow.ViewModel.News_Title);
        Assert.False(window.Alert_Menu.IsVisible);
        Assert.False(RunUntil(() => window.RefreshAll_Container.IsVisible, 0.5));
    }

    [AvaloniaFact]
    public void NoNewsShowTheErrorOverlayAndRefreshBringsThem()
    {
        using var launcher = new LauncherWindow();
        launcher.PutGames(LauncherWindow.Game(1, "Alpha", "AlphaGame"));
        var window = launcher.Open();

        LauncherWindow.WaitFor(() => window.RefreshAll_Container.IsVisible);
        Assert.False(window.Right_Panel.IsVisible);

        launcher.Host.Put(AlphaNews, News(null, "Fresh"));
        Click(window.Button_RefreshAll);
        LauncherWindow.WaitFor(() => window.Right_Panel.IsVisible);
        Assert.Equal("Fresh", window.NewsSlideshow.ViewModel.News_Title);
        Assert.False(window.RefreshAll_Container.IsVisible);
    }

    [AvaloniaFact]
    public void AFetchForAGameNoLongerSelectedDrawsNothing()
    {
        using var launcher = new LauncherWindow();
        launcher.PutGames(LauncherWindow.Game(1, "Alpha", "AlphaGame"));
        launcher.Host.Put(AlphaNews, News(null, "Old"));
        var window = launcher.Open();
        LauncherWindow.WaitFor(() => window.NewsSlideshow.ViewModel.News_Title == "Old");

        launcher.Host.Put(AlphaNews, News(null, "New"));
        window.newsFunctions.FetchNews();
        GameFunctions.CurrentGame = new GameInfo { Id = 2, RootName = "BetaGame" };
        Assert.False(RunUntil(() => window.NewsSlideshow.ViewModel.News_Title != "Old", 1));
    }
}
