// PLACEHOLDER
using Avalonia.Controls;
namespace GameLauncher.Controls
{
    public class SearchBarControl : UserControl
    {
        public void RefreshLanguage() { }
    }
}
