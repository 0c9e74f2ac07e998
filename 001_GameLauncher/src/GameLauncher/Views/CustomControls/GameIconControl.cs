// PLACEHOLDER
using Avalonia.Controls;
using GameLauncher.Models.Game;
namespace GameLauncher.Controls
{
    public class GameIconControl : UserControl
    {
        public GameInfo GameInfo;
        public bool IsSelected { get; set; }
        public string ImageURL { get; set; }
        public GameIconControl(ref GameInfo gameInfo) { GameInfo = gameInfo; }
    }
}
