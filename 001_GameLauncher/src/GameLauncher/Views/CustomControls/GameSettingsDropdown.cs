// PLACEHOLDER
using Avalonia.Controls;
namespace GameLauncher.Controls
{
    public class GameSettingsDropdown : UserControl
    {
        public void RefreshLanguage() { }
    }
}
