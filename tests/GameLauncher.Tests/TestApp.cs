using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(GameLauncher.Tests.TestApp))]
// The launcher's state (LauncherStorage, the language, the mirrors, the throttle) is process-wide: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GameLauncher.Tests;

// The launcher's own App on the headless platform, with a desktop lifetime whose main window each test opens itself.
public class TestApp : GameLauncher.App
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public override void RegisterServices()
    {
        ApplicationLifetime = new ClassicDesktopStyleApplicationLifetime();
        base.RegisterServices();
    }

    public override void OnFrameworkInitializationCompleted()
    {
    }
}
