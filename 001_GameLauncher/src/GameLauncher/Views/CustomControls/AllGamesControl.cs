// PLACEHOLDER
using Avalonia.Controls;
namespace GameLauncher.Controls
{
    public class AllGamesControl : UserControl
    {
        public TextBlock lbl_ALLGAMES = new TextBlock();
        public bool IsSelected { get; set; }
    }
}
