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
            desktop.MainWindow = new MainWindow();
            WindowResolution.SetResolutionByIndex(SettingsManager.Settings.CurrentResolution);
        }

        base.OnFrameworkInitializationCompleted();
    }
}
