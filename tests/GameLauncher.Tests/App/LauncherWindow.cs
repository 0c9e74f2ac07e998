using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GameLauncher.Models;
using GameLauncher.Models.Game;
using GameLauncher.Models.Patcher;
using GameLauncherCore;
using Newtonsoft.Json;

namespace GameLauncher.Tests.App;

// The launcher as the program builds it: its state in a temporary folder, its host a loopback server of the test's own
// with an up-to-date launcher manifest, and the window as the desktop lifetime's main window.
public sealed class LauncherWindow : IDisposable
{
    public TestHost Host { get; } = new TestHost();
    public string Folder { get; } = Directory.CreateTempSubdirectory("launcher").FullName;
    public MainWindow Window { get; private set; }

    public LauncherWindow()
    {
        LauncherStorage.Initialize(Folder);
        NewProcess();
        LauncherConfig.HOST_URL = Host.Url;
        HostMirrors.Set(Host.Url);
        GameFunctions.CurrentGame = null;
        File.WriteAllText(Path.Combine(LauncherStorage.VersionsDirectory, "Launcher_version.data"), "1.0.0");
        Host.Put("Launcher/VersionInfo.info", Manifest("Launcher", "1.0.0"));
    }

    // A game of the host's list, as GameList.json spells it; change what a test needs. No other process has its
    // executable's name, by which Play finds the game running.
    public static Dictionary<string, object> Game(int id, string title, string rootName) => new()
    {
        ["Id"] = id, ["DisplayTitle"] = title, ["Subtitle"] = title + " subtitle", ["RootName"] = rootName,
        ["ExecutableName"] = "Alpha.sh", ["Show"] = true, ["ColorHEX"] = "#3366FF", ["LinkOnly"] = false,
        ["IsMultiplayer"] = false, ["IsMobile"] = false, ["IsWindows"] = true, ["IsMacOS"] = false, ["IsFreeToPlay"] = false,
        ["IsFavorite"] = false
    };

    public void PutGames(params Dictionary<string, object>[] games) =>
        Host.Put("Config/GameList.json", JsonConvert.SerializeObject(new { Games = games }));

    // Publishes a version of a game's files and its manifest on the host.
    public void PutGameVersion(string rootName, string version, params (string path, string text)[] files)
    {
        string folder = $"App/{rootName}/{PatcherFunctions.CurrentSelectedEnvironment}/";
        foreach (var (path, text) in files)
            Host.Put(folder + path, text);
        Host.Put(folder + "VersionInfo.info", Manifest("App", version, files));
    }

    public static string Manifest(string name, string version, params (string path, string text)[] files)
    {
        var xml = new StringBuilder($"<?xml version=\"1.0\" encoding=\"utf-8\"?><VersionInfo><Name>{name}</Name><Version>{version}</Version><Files>");
        foreach (var (path, text) in files)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            xml.Append($"<File Path=\"{path}\" FileSize=\"{data.Length}\" Md5Hash=\"{Convert.ToHexStringLower(MD5.HashData(data))}\" />");
        }
        return xml.Append("</Files></VersionInfo>").ToString();
    }

    public MainWindow Open()
    {
        Window = new MainWindow();
        ((ClassicDesktopStyleApplicationLifetime)Application.Current.ApplicationLifetime).MainWindow = Window;
        Window.Show();
        return Window;
    }

    // What a new launcher process starts with: no settings read yet, and no lock held on a launcher folder.
    public static void NewProcess()
    {
        typeof(SettingsManager).GetField("settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        (typeof(PatchUtils).GetField("instanceLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) as FileStream)?.Dispose();
    }

    // A left click as the user makes it: at the button's centre as last drawn, which must lie inside the window and be found there.
    public static void ClickAt(Button button)
    {
        var window = (Window)button.GetVisualRoot();
        var until = DateTime.UtcNow.AddSeconds(2);
        Point point;
        Visual hit;
        do
        {
            Dispatcher.UIThread.RunJobs();
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
            point = button.TranslatePoint(new Rect(button.Bounds.Size).Center, window).Value;
            hit = window.InputHitTest(point) as Visual;
        }
        while (hit?.FindAncestorOfType<Button>(true) != button && DateTime.UtcNow < until);
        Assert.True(new Rect(window.ClientSize).Contains(point), $"{button.Name} lies outside the window, at {point}");
        Assert.True(hit?.FindAncestorOfType<Button>(true) == button, $"{button.Name} is covered at {point} by {hit}");

        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
    }

    // Runs the UI thread's work until the condition holds.
    public static void WaitFor(Func<bool> condition, double seconds = 15)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < until)
        {
            Dispatcher.UIThread.RunJobs();
            if (condition())
                return;
            Thread.Sleep(20);
        }
        Assert.Fail("Timed out waiting for the launcher.");
    }

    // The dialog the window has open over it, if any.
    public Window Dialog => Window.OwnedWindows.LastOrDefault();

    public void Dispose()
    {
        foreach (var dialog in Window?.OwnedWindows.ToList() ?? new List<Window>())
            dialog.Close();
        Window?.Close();
        // The patch runs end with the test, even one a closed dialog's caller starts: one calling back later would reach the
        // UI thread of the next test.
        var runs = new HashSet<GameLauncherPatcher>();
        int idle = 0;
        WaitFor(() =>
        {
            if (Window?.patcherFunctions.Patcher is { } patcher && runs.Add(patcher))
                patcher.SetListener(null);
            runs.ToList().ForEach(run => run.Cancel());
            return (idle = runs.Any(run => run.IsRunning) ? 0 : idle + 1) > 1;
        });
        Host.Dispose();
        try { Directory.Delete(Folder, true); } catch (Exception) { }
    }
}
