using System;
using System.IO;
using Avalonia;
using GameLauncher.Models.Patcher;
using GameLauncherCore;

namespace GameLauncher;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        LauncherStorage.Initialize(AppContext.BaseDirectory);

        string host = Environment.GetEnvironmentVariable("GAMELAUNCHER_HOST_URL");
        if (!string.IsNullOrEmpty(host))
        {
            LauncherConfig.HOST_URL = host.EndsWith("/") ? host : host + "/";
        }
        HostMirrors.Set(LauncherConfig.HOST_URL);

        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().LogToTrace();
}
