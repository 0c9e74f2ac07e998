using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using GameLauncher.Models;
using GameLauncher.Models.Game;
using GameLauncher.Models.Patcher;
using GameLauncherCore;
using System.IO;

namespace GameLauncher.Views;

public class InstallGame : Window
{
    private readonly GameInfo _gameInfo;
    private readonly TextBlock _locationPath;
    private string _installFolder;

    public InstallGame(GameInfo gameInfo, GameLauncherPatcher patcher, string versionInfoUrl)
    {
        _gameInfo = gameInfo;

        Width = 560;
        Height = 300;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Title = Localization.Get(LocalizationID.MainUI_MainButtonState_Install);

        StackPanel root = new() { Margin = new Thickness(22), Spacing = 12 };

        TextBlock title = new()
        {
            Text = gameInfo.DisplayTitle,
            FontSize = 24,
            FontWeight = FontWeight.Bold,
            Foreground = Brushes.White
        };

        TextBlock subtitle = new()
        {
            Text = gameInfo.Subtitle,
            FontSize = 14,
            Foreground = new SolidColorBrush(Color.Parse("#FFAFAFAF"))
        };

        TextBlock locationHeader = new()
        {
            Text = Localization.Get(LocalizationID.GameSettings_InstallLocation),
            FontSize = 15,
            Foreground = Brushes.White,
            Margin = new Thickness(0, 8, 0, 0)
        };

        // The folder the game's own folder goes into: the default one, or the custom one of the settings.
        _installFolder = SettingsManager.Settings.UseDefaultInstallLocation
            ? Path.Combine(Directory.GetCurrentDirectory(), LauncherConfig.MAINAPP_SUBDIRECTORY)
            : SettingsManager.Settings.CustomInstallFolder;

        _locationPath = new TextBlock
        {
            Text = Path.Combine(_installFolder, gameInfo.RootName),
            FontSize = 13,
            Foreground = new SolidColorBrush(Color.Parse("#FFAFAFAF")),
            TextWrapping = TextWrapping.Wrap
        };

        Button changeLocation = new()
        {
            Content = Localization.Get(LocalizationID.Settings_DownloadsSettings_ChangeLocation),
            Height = 30,
            Background = new SolidColorBrush(Color.Parse("#FF0085FF")),
            Foreground = Brushes.White
        };

        changeLocation.Click += async (_, _) =>
        {
            string? folder = await ScreenHelper.PickFolderAsync(this, _installFolder);
            if (!string.IsNullOrEmpty(folder))
            {
                _installFolder = folder;
                _locationPath.Text = Path.Combine(_installFolder, gameInfo.RootName);
            }
        };

        StackPanel row = new()
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 10,
            Margin = new Thickness(0, 10, 0, 0)
        };

        Button cancel = new()
        {
            Content = "Cancel",
            Width = 120,
            Height = 36,
            Background = new SolidColorBrush(Color.FromArgb(60, 255, 255, 255)),
            Foreground = Brushes.White
        };

        cancel.Click += (_, _) => Close();

        Button install = new()
        {
            Content = Localization.Get(LocalizationID.MainUI_MainButtonState_Install),
            Width = 160,
            Height = 36,
            Background = new SolidColorBrush(Color.FromRgb(0, 194, 203)),
            Foreground = Brushes.White
        };

        install.Click += (_, _) => Install();

        row.Children.Add(cancel);
        row.Children.Add(install);

        root.Children.Add(title);
        root.Children.Add(subtitle);
        root.Children.Add(locationHeader);
        root.Children.Add(_locationPath);
        root.Children.Add(changeLocation);
        root.Children.Add(row);

        Content = root;
    }

    private void Install()
    {
        // As GameFunctions.OnSelectGameChanged reads it back: the default folder keeps its environment subfolder.
        string basePath = Path.Combine(Directory.GetCurrentDirectory(), LauncherConfig.MAINAPP_SUBDIRECTORY, _gameInfo.RootName);
        _gameInfo.InstallPath = Path.Combine(_installFolder, _gameInfo.RootName);
        PatcherFunctions.mainAppDirectory = _gameInfo.InstallPath == basePath ? _gameInfo.DefaultInstallPath : _gameInfo.InstallPath;

        if (Utility.MainWindow is MainWindow main)
        {
            main.gameFunctions.SaveGamesInfo();
            main.patcherFunctions.StartMainAppPatch(false);
        }

        Close();
    }
}
