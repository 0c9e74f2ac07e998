using Avalonia.Headless.XUnit;
namespace GameLauncher.Tests;
public class PlaceholderTests
{
    [AvaloniaFact]
    public void Opens()
    {
        using var host = new TestHost();
        GameLauncherCore.LauncherStorage.Initialize(Directory.CreateTempSubdirectory("launcher").FullName);
        GameLauncher.Models.Patcher.LauncherConfig.HOST_URL = host.Url;
        var w = new MainWindow();
        w.Show();
        Assert.NotNull(w.NewsSlideshow);
        Assert.Equal("My Account", w.TopButton_MyAccount.Text);
    }
}
