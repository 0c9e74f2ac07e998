// PLACEHOLDER
using Avalonia.Controls;
using GameLauncher.Models.Game;
namespace GameLauncher.Controls
{
    public class GameCoverControl : UserControl
    {
        public GameInfo GameInfo;
        public string ImageURL { get; set; }
        public string DisplayTitle { get; set; }
        public string Subtitle { get; set; }
        public bool IsInstalled { get; set; }
        public TextBlock GameDisplayTitle = new TextBlock();
        public TextBlock GameSubtitle = new TextBlock();
        public Control GameImageInstalled = new TextBlock();
        public GameCoverControl(ref GameInfo gameInfo) { GameInfo = gameInfo; }
    }
}
