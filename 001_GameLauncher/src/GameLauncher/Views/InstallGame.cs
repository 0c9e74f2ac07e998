// PLACEHOLDER
using Avalonia.Controls;
using GameLauncher.Models.Game;
using GameLauncherCore;
namespace GameLauncher.Views;
public class InstallGame : Window
{
    public InstallGame(GameInfo gameInfo, GameLauncherPatcher patcher, string versionInfoUrl) { }
}
