using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(GameLauncher.Tests.TestApp))]

namespace GameLauncher.Tests;

// The launcher's own App, on the headless platform.
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<GameLauncher.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
