using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using GameLauncherCore;
using GameLauncher.Models;

namespace GameLauncher.Controls
{
    public class SearchBarControl : UserControl
    {
        private readonly TextBox searchField;

        public SearchBarControl()
        {
            searchField = new TextBox
            {
                FontSize = 15D,
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                BorderThickness = new Thickness(0, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            searchField.TextChanged += SearchField_TextChanged;

            Content = new Border
            {
                CornerRadius = new CornerRadius(5, 5, 5, 5),
                Background = new ImmutableSolidColorBrush(0x26FFFFFF),
                Padding = new Thickness(10, 0, 4, 0),
                Child = searchField
            };
            RefreshLanguage();
        }

        public void RefreshLanguage()
        {
            searchField.Watermark = Localization.Get(LocalizationID.SearchBar_Placeholder);
        }

        private void SearchField_TextChanged(object sender, TextChangedEventArgs e)
        {
            Utility.MainWindow?.gameFunctions.SearchFieldTextChanged(searchField.Text ?? "");
        }
    }
}
