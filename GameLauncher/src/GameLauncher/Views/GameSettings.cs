using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using GameLauncher.Models;
using GameLauncher.Models.Game;
using GameLauncherCore;
using System;

namespace GameLauncher.Views;

public class GameSettings : Window
{
    public GameInfo gameInfo;

    private readonly CheckBox _automaticUpdates;
    private readonly CheckBox _useAdditionalArgs;
    private readonly TextBox _additionalArgs;

    public GameSettings(ref GameInfo gameInfo)
    {
        this.gameInfo = gameInfo;

        Width = 560;
        Height = 420;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Title = gameInfo.DisplayTitle;

        StackPanel root = new() { Margin = new Thickness(20), Spacing = 12 };

        TextBlock title = new()
        {
            Text = gameInfo.DisplayTitle,
            FontSize = 24,
            FontWeight = FontWeight.Bold,
            Foreground = Brushes.White
        };

        TextBlock locationHeader = new()
        {
            Text = Localization.Get(LocalizationID.GameSettings_InstallLocation),
            FontSize = 15,
            Foreground = Brushes.White
        };

        TextBlock locationPath = new()
        {
            Text = string.IsNullOrEmpty(gameInfo.InstallPath) ? gameInfo.DefaultInstallPath : gameInfo.InstallPath,
            FontSize = 13,
            Foreground = new SolidColorBrush(Color.Parse("#FFAFAFAF")),
            TextWrapping = TextWrapping.Wrap
        };

        CheckBox installed = new()
        {
            Content = Localization.Get(LocalizationID.GameSettings_Installed),
            IsChecked = gameInfo.IsInstalled,
            IsEnabled = false,
            Foreground = Brushes.White
        };

        _automaticUpdates = new()
        {
            Content = Localization.Get(LocalizationID.GameSettings_EnableAutomaticUpdates),
            IsChecked = gameInfo.AutomaticUpdates,
            Foreground = Brushes.White
        };

        _useAdditionalArgs = new()
        {
            Content = Localization.Get(LocalizationID.GameSettings_UseAdditionalLaunchParameters),
            IsChecked = gameInfo.UseAdditionalLaunchArgs,
            Foreground = Brushes.White
        };

        _additionalArgs = new()
        {
            Text = gameInfo.AdditionalLaunchArgs,
            Height = 32,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };

        Button closeButton = new()
        {
            Content = "Done",
            Width = 110,
            Height = 34,
            HorizontalAlignment = HorizontalAlignment.Right,
            Background = new SolidColorBrush(Color.Parse("#FF0085FF")),
            Foreground = Brushes.White
        };

        closeButton.Click += (_, _) => Close();

        root.Children.Add(title);
        root.Children.Add(locationHeader);
        root.Children.Add(locationPath);
        root.Children.Add(installed);
        root.Children.Add(_automaticUpdates);
        root.Children.Add(_useAdditionalArgs);
        root.Children.Add(_additionalArgs);
        root.Children.Add(closeButton);

        Content = root;
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        gameInfo.AutomaticUpdates = _automaticUpdates.IsChecked ?? false;
        gameInfo.UseAdditionalLaunchArgs = _useAdditionalArgs.IsChecked ?? false;
        gameInfo.AdditionalLaunchArgs = _additionalArgs.Text ?? "";

        Utility.MainWindow?.gameFunctions.SaveGamesInfo();
    }
}
