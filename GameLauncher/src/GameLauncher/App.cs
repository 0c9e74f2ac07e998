using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using GameLauncher.Models;
using GameLauncher.Models.Window;

namespace GameLauncher;

public class App : Application
{
    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        RequestedThemeVariant = ThemeVariant.Dark;
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            MainWindow window = new MainWindow();
            if (window.PlatformImpl == null)
            {
                Environment.Exit(0); // Closed from its constructor: another launcher already runs.
            }
            desktop.MainWindow = window;
            WindowResolution.SetResolutionByIndex(SettingsManager.Settings.CurrentResolution);
        }

        base.OnFrameworkInitializationCompleted();
    }
}
