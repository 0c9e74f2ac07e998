using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Platform.Storage;
using GameLauncher.Models;
using GameLauncher.Models.Game;
using GameLauncher.Models.Patcher;
using GameLauncher.Views;
using GameLauncherCore;
using Newtonsoft.Json.Linq;

namespace GameLauncher.Tests.App;

// The play area's actions through the window as the program builds it, installing into a temporary folder.
// (The download throttle is the core library's: these run apart from its tests.)
public class GameActionsTests
{
    // The game: a script that writes the arguments it was started with beside itself.
    private const string Script = "#!/bin/sh\necho \"$@\" > args.txt\n";

    [AvaloniaFact]
    public void InstallDownloadsTheGameAndShowsPlay()
    {
        using var launcher = Launcher(out string games);
        launcher.PutGameVersion("AlphaGame", "1.0.0", ("Alpha.sh", Script), ("Data/level.txt", "level one"));
        var window = launcher.Open();
        WaitForStatus(window, LauncherStatus.requireInstall);

        Press(window.playButton);
        LauncherWindow.WaitFor(() => launcher.Dialog is InstallGame);
        Click(Buttons(launcher.Dialog).Single(b => (string)b.Content == Localization.Get(LocalizationID.MainUI_MainButtonState_Install)));

        WaitForStatus(window, LauncherStatus.play);
        string folder = Path.Combine(games, "AlphaGame");
        Assert.Equal("level one", File.ReadAllText(Path.Combine(folder, "Data", "level.txt")));
        Assert.True(File.Exists(Path.Combine(folder, "App_version.data")));
        Assert.Equal("Play", window.ViewModel.PlayButtonText);
        Assert.Equal(folder, (string)SavedGame()["InstallPath"]);
    }

    [AvaloniaFact]
    public void AnUpdateDownloadsOnlyTheChangedFile()
    {
        using var launcher = Launcher(out string games);
        string folder = Installed(launcher, games, ("Alpha.sh", Script), ("Data/level.txt", "level one"));
        launcher.PutGameVersion("AlphaGame", "1.0.1", ("Alpha.sh", Script), ("Data/level.txt", "level two"));
        var window = launcher.Open();

        LauncherWindow.WaitFor(() => Status(window) == LauncherStatus.play && File.ReadAllText(Path.Combine(folder, "Data", "level.txt")) == "level two");
        string hostFolder = $"App/AlphaGame/{PatcherFunctions.CurrentSelectedEnvironment}/";
        Assert.Equal(1, launcher.Host.Hits(hostFolder + "Data/level.txt"));
        Assert.Equal(0, launcher.Host.Hits(hostFolder + "Alpha.sh"));
    }

    [AvaloniaFact]
    public void RepairRestoresADamagedFileAndUninstallRemovesTheGame()
    {
        using var launcher = Launcher(out string games);
        string folder = Installed(launcher, games, ("Alpha.sh", Script), ("Data/level.txt", "level one"));
        launcher.PutGameVersion("AlphaGame", "1.0.0", ("Alpha.sh", Script), ("Data/level.txt", "level one"));
        var window = launcher.Open();
        WaitForStatus(window, LauncherStatus.play);

        File.WriteAllText(Path.Combine(folder, "Data", "level.txt"), "damaged");
        Click(MenuItem(window, LocalizationID.GameSettingsDropdown_Repair));
        LauncherWindow.WaitFor(() => File.ReadAllText(Path.Combine(folder, "Data", "level.txt")) == "level one" && Status(window) == LauncherStatus.play);

        Click(MenuItem(window, LocalizationID.GameSettingsDropdown_Uninstall));
        LauncherWindow.WaitFor(() => launcher.Dialog is UninstallWindow);
        Click(Buttons(launcher.Dialog).Single(b => (string)b.Content == Localization.Get(LocalizationID.Uninstall_Yes)));
        WaitForStatus(window, LauncherStatus.requireInstall);
        Assert.False(Directory.Exists(folder));
        Assert.False(GameFunctions.CurrentGame.IsInstalled);
    }

    [AvaloniaFact]
    public void CancelDuringADownloadStopsItAndOffersRetry()
    {
        using var launcher = Launcher(out string games);
        launcher.PutGameVersion("AlphaGame", "1.0.0", ("Alpha.sh", Script), ("Data/big.bin", new string('x', 4 << 20)));
        var window = launcher.Open();
        WaitForStatus(window, LauncherStatus.requireInstall);

        long rate = DownloadThrottle.BytesPerSecond;
        DownloadThrottle.BytesPerSecond = 64 * 1024;
        try
        {
            Press(window.playButton);
            LauncherWindow.WaitFor(() => launcher.Dialog is InstallGame);
            Click(Buttons(launcher.Dialog).Single(b => (string)b.Content == Localization.Get(LocalizationID.MainUI_MainButtonState_Install)));
            // Rings up and past 0%, at which the file ring hides: the button holds still while the big file downloads.
            LauncherWindow.WaitFor(() => Status(window) == LauncherStatus.downloadingUpdate && window.ViewModel.SingleProcessProgressBar > 0 && window.ViewModel.FilesDownloadedCountVisible);

            LauncherWindow.ClickAt(window.playButton);
            LauncherWindow.WaitFor(() => Status(window) == LauncherStatus.failed && !window.patcherFunctions.Patcher.IsRunning);
        }
        finally
        {
            DownloadThrottle.BytesPerSecond = rate;
        }
        Assert.Equal("Retry", window.ViewModel.PlayButtonText);
        Assert.False(GameFunctions.CurrentGame.IsInstalled);

        LauncherWindow.ClickAt(window.playButton);
        LauncherWindow.WaitFor(() => Status(window) == LauncherStatus.requireInstall);
    }

    [AvaloniaFact]
    public void GameSettingsAreSavedAndPlayStartsTheGameWithThem()
    {
        using var launcher = Launcher(out string games, defaultArgs: "-fullscreen");
        string folder = Installed(launcher, games, ("Alpha.sh", Script));
        launcher.PutGameVersion("AlphaGame", "1.0.0", ("Alpha.sh", Script));
        var window = launcher.Open();
        WaitForStatus(window, LauncherStatus.play);

        Click(MenuItem(window, LocalizationID.GameSettingsDropdown_GameSettings));
        LauncherWindow.WaitFor(() => launcher.Dialog is GameSettings);
        var settings = launcher.Dialog;
        var boxes = settings.GetLogicalDescendants().OfType<CheckBox>().ToList();
        boxes.Single(b => (string)b.Content == Localization.Get(LocalizationID.GameSettings_EnableAutomaticUpdates)).IsChecked = false;
        boxes.Single(b => (string)b.Content == Localization.Get(LocalizationID.GameSettings_UseAdditionalLaunchParameters)).IsChecked = true;
        settings.GetLogicalDescendants().OfType<TextBox>().Single().Text = "-level 2";
        Click(Buttons(settings).Single(b => (string)b.Content == "Done"));
        LauncherWindow.WaitFor(() => launcher.Dialog == null);

        JObject saved = SavedGame();
        Assert.False((bool)saved["AutomaticUpdates"]);
        Assert.True((bool)saved["UseAdditionalLaunchArgs"]);
        Assert.Equal("-level 2", (string)saved["AdditionalLaunchArgs"]);

        // What was set holds after a restart, which reads it back from games.json.
        window.Close();
        LauncherWindow.NewProcess();
        window = launcher.Open();
        WaitForStatus(window, LauncherStatus.play);
        string args = Path.Combine(folder, "args.txt");
        Press(window.playButton);
        LauncherWindow.WaitFor(() => File.Exists(args) && File.ReadAllText(args).Length > 0);
        Assert.Equal("-fullscreen -level 2", File.ReadAllText(args).Trim());
        Assert.NotNull(SavedGame()["LastPlayedDate"]?.Value<DateTime?>());

        // With its files verified at each start, a damaged game starts once it is repaired.
        File.WriteAllText(Path.Combine(folder, "Alpha.sh"), "#!/bin/sh\necho damaged game > args.txt\n");
        File.Delete(args);
        LauncherConfig.VerifyFilesAtAppStart = true;
        try
        {
            Press(window.playButton);
            LauncherWindow.WaitFor(() => File.Exists(args) && File.ReadAllText(args).Length > 0);
        }
        finally
        {
            LauncherConfig.VerifyFilesAtAppStart = false;
        }
        Assert.Equal("-fullscreen -level 2", File.ReadAllText(args).Trim());

        File.Delete(Path.Combine(folder, "Alpha.sh"));
        Press(window.playButton);
        Assert.Equal(LauncherStatus.failed, Status(window));
        Assert.Equal(Localization.Get(LocalizationID.E_XDoesNotExist, "Alpha.sh"), window.ViewModel.StatusText);
    }

    [AvaloniaFact]
    public void LocatingAnInstalledFolderMakesTheGamePlayable()
    {
        using var launcher = Launcher(out string games);
        launcher.PutGameVersion("AlphaGame", "1.0.0", ("Alpha.sh", Script));
        string elsewhere = Path.Combine(launcher.Folder, "Elsewhere");
        Directory.CreateDirectory(elsewhere);
        File.WriteAllText(Path.Combine(elsewhere, "Alpha.sh"), Script);
        File.WriteAllText(Path.Combine(elsewhere, "App_version.data"), "1.0.0");

        FolderPicker.Folder = elsewhere;
        BindStorageProviderFactory(DispatchProxy.Create<IStorageProviderFactory, FolderPicker>());
        try
        {
            var window = launcher.Open();
            WaitForStatus(window, LauncherStatus.requireInstall);

            window.LocateTheGame();
            WaitForStatus(window, LauncherStatus.play);
        }
        finally
        {
            BindStorageProviderFactory(null);
        }
        Assert.Equal(elsewhere, PatcherFunctions.mainAppDirectory);
        Assert.Equal(elsewhere, (string)SavedGame()["InstallPath"]);
        Assert.True((bool)SavedGame()["IsInstalled"]);
    }

    [AvaloniaFact]
    public void ChoosingALanguageInTheSettingsWindowRetextsTheMainWindow()
    {
        using var launcher = Launcher(out _);
        var window = launcher.Open();
        WaitForStatus(window, LauncherStatus.requireInstall);

        Click(MenuItem(window, LocalizationID.GameSettingsDropdown_LauncherSettings));
        LauncherWindow.WaitFor(() => launcher.Dialog is SettingsWindow);
        try
        {
            launcher.Dialog.GetLogicalDescendants().OfType<ComboBox>().First().SelectedIndex = 1;
            Click(Buttons(launcher.Dialog).Single(b => (string)b.Content == "Done"));
            LauncherWindow.WaitFor(() => launcher.Dialog == null);

            Assert.Equal("es_MX", SettingsManager.Settings.Language);
            Assert.Equal("Instalar", window.ViewModel.PlayButtonText);
            Assert.Equal("Reparar", (string)MenuItem(window, LocalizationID.GameSettingsDropdown_Repair).Header);
        }
        finally
        {
            Localization.SetLanguage("en_US");
        }
    }

    // A launcher whose host lists one game (Alpha, folder AlphaGame) with its news, and whose settings install into a temporary folder.
    private static LauncherWindow Launcher(out string games, string defaultArgs = "")
    {
        var launcher = new LauncherWindow();
        games = Path.Combine(launcher.Folder, "Games");
        SettingsManager.Settings.UseDefaultInstallLocation = false;
        SettingsManager.Settings.CustomInstallFolder = games;
        SettingsManager.SaveSettings();
        var game = LauncherWindow.Game(1, "Alpha", "AlphaGame");
        game["DefaultLaunchArgs"] = defaultArgs;
        launcher.PutGames(game);
        launcher.Host.Put("News/AlphaGame/en_US.json", "{}");
        return launcher;
    }

    // The host's game installed at version 1.0.0 by an earlier run: its folder, and games.json naming it.
    private static string Installed(LauncherWindow launcher, string games, params (string path, string text)[] files)
    {
        string folder = Path.Combine(games, "AlphaGame");
        foreach (var (path, text) in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, path)));
            File.WriteAllText(Path.Combine(folder, path), text);
        }
        File.WriteAllText(Path.Combine(folder, "App_version.data"), "1.0.0");
        var game = JObject.Parse(File.ReadAllText(Path.Combine(launcher.Host.Root, "Config", "GameList.json")))["Games"][0];
        game["IsInstalled"] = true;
        game["InstallPath"] = folder;
        File.WriteAllText(Path.Combine(LauncherStorage.SettingsDirectory, "games.json"), new JArray(game).ToString());
        return folder;
    }

    private static JObject SavedGame() =>
        (JObject)JArray.Parse(File.ReadAllText(Path.Combine(LauncherStorage.SettingsDirectory, "games.json")))[0];

    private static LauncherStatus Status(MainWindow window) => window.patcherFunctions.CurrentLauncherStatus;

    // The status once the start-up checks have ended (play is also the status before any).
    private static void WaitForStatus(MainWindow window, LauncherStatus status) =>
        LauncherWindow.WaitFor(() => Status(window) == status && window.patcherFunctions.Patcher is { IsRunning: false, Result: not PatchResult.Failed });

    private static IEnumerable<Button> Buttons(Window dialog) => dialog.GetLogicalDescendants().OfType<Button>();

    private static MenuItem MenuItem(MainWindow window, LocalizationID text) =>
        ((MenuFlyout)((Button)window.gameSettingsDropdownButton.Content).Flyout).Items.OfType<MenuItem>()
            .Single(item => (string)item.Header == Localization.Get(text));

    private static void Click(Interactive control) =>
        control.RaiseEvent(new RoutedEventArgs(control is MenuItem ? Avalonia.Controls.MenuItem.ClickEvent : Button.ClickEvent));

    // The main button runs the command the launcher's status set on it.
    private static void Press(Button button) => button.Command.Execute(null);

    // Avalonia's storage provider factory (each window asks it for its pickers), set in its service locator.
    private static void BindStorageProviderFactory(IStorageProviderFactory factory)
    {
        object locator = typeof(AvaloniaLocator).GetProperty("CurrentMutable", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        object registration = locator.GetType().GetMethod("Bind").MakeGenericMethod(typeof(IStorageProviderFactory)).Invoke(locator, null);
        registration.GetType().GetMethod("ToConstant").MakeGenericMethod(typeof(IStorageProviderFactory)).Invoke(registration, new object[] { factory });
    }

    // The system folder picker, answering with Folder.
    public class FolderPicker : DispatchProxy
    {
        public static string Folder;

        protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
        {
            nameof(IStorageProviderFactory.CreateProvider) => Create<IStorageProvider, FolderPicker>(),
            nameof(IStorageProvider.OpenFolderPickerAsync) => Task.FromResult<IReadOnlyList<IStorageFolder>>(new[] { Create<IStorageFolder, FolderPicker>() }),
            nameof(IStorageProvider.TryGetFolderFromPathAsync) => Task.FromResult<IStorageFolder>(null),
            "get_" + nameof(IStorageItem.Path) => new Uri(Folder),
            _ => null
        };
    }
}
