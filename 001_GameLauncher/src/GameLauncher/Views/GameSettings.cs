// PLACEHOLDER
using Avalonia.Controls;
using GameLauncher.Models.Game;
namespace GameLauncher.Views;
public class GameSettings : Window
{
    public GameSettings(ref GameInfo gameInfo) { }
}
