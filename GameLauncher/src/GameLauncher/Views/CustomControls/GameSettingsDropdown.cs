using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using GameLauncher.Models;
using GameLauncherCore;

namespace GameLauncher.Controls
{
    public class GameSettingsDropdown : UserControl
    {
        private readonly MenuItem _repair;
        private readonly MenuItem _showInExplorer;
        private readonly MenuItem _gameSettings;
        private readonly MenuItem _launcherSettings;
        private readonly MenuItem _uninstall;

        public GameSettingsDropdown()
        {
            _repair = new MenuItem();
            _repair.Click += (_, _) => Utility.MainWindow?.RepairButtonClicked();

            _showInExplorer = new MenuItem();
            _showInExplorer.Click += (_, _) => Utility.MainWindow?.ShowGameInExplorerClicked();

            _gameSettings = new MenuItem();
            _gameSettings.Click += (_, _) => Utility.MainWindow?.ShowGameSettingsClicked();

            _launcherSettings = new MenuItem();
            _launcherSettings.Click += (_, _) => Utility.MainWindow?.OpenOrCloseSettingsCanvas();

            _uninstall = new MenuItem();
            _uninstall.Click += (_, _) => Utility.MainWindow?.gameFunctions.UninstallGame();

            MenuFlyout menu = new() { Placement = PlacementMode.TopEdgeAlignedRight };
            menu.Items.Add(_repair);
            menu.Items.Add(_showInExplorer);
            menu.Items.Add(_gameSettings);
            menu.Items.Add(_launcherSettings);
            menu.Items.Add(new Separator());
            menu.Items.Add(_uninstall);

            Content = new Button
            {
                Height = 60,
                Margin = new Thickness(6, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                CornerRadius = new CornerRadius(6),
                BorderThickness = new Thickness(0),
                Background = new SolidColorBrush(Color.FromArgb(60, 255, 255, 255)),
                Foreground = Brushes.White,
                FontSize = 20,
                Content = "⚙",
                Flyout = menu
            };

            RefreshLanguage();
        }

        public void RefreshLanguage()
        {
            _repair.Header = Localization.Get(LocalizationID.GameSettingsDropdown_Repair);
            _showInExplorer.Header = Localization.Get(LocalizationID.GameSettingsDropdown_ShowInExplorer);
            _gameSettings.Header = Localization.Get(LocalizationID.GameSettingsDropdown_GameSettings);
            _launcherSettings.Header = Localization.Get(LocalizationID.GameSettingsDropdown_LauncherSettings);
            _uninstall.Header = Localization.Get(LocalizationID.GameSettingsDropdown_Uninstall);
        }
    }
}
