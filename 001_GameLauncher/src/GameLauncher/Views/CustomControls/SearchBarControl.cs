using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using GameLauncherCore;

using GameLauncher.Models;

namespace GameLauncher.Controls
{
    // The library's search field: filters the covers by title and subtitle as the player types.
    public class SearchBarControl : UserControl
    {
        private readonly TextBox searchField;

        public SearchBarControl()
        {
            searchField = new TextBox
            {
                [Grid.ColumnProperty] = 1,
                FontSize = 15D,
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                BorderThickness = new Thickness(0, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Resources =
                {
                    ["TextControlBackgroundPointerOver"] = new ImmutableSolidColorBrush(0x00FFFFFF),
                    ["TextControlBackgroundFocused"] = new ImmutableSolidColorBrush(0x00FFFFFF),
                    ["TextControlForegroundPointerOver"] = new ImmutableSolidColorBrush(0xFFFFFFFF),
                    ["TextControlForegroundFocused"] = new ImmutableSolidColorBrush(0xFFFFFFFF),
                    ["TextControlBorderBrushPointerOver"] = new ImmutableSolidColorBrush(0x00FFFFFF),
                    ["TextControlBorderBrushFocused"] = new ImmutableSolidColorBrush(0x00FFFFFF)
                }
            };
            searchField.TextChanged += SearchField_TextChanged;

            Content = new Border
            {
                CornerRadius = new CornerRadius(5, 5, 5, 5),
                Background = new ImmutableSolidColorBrush(0x26FFFFFF),
                Padding = new Thickness(10, 0, 4, 0),
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                    Children =
                    {
                        new Path
                        {
                            Data = Geometry.Parse("M 11,6 A 5,5 0 1 1 1,6 A 5,5 0 1 1 11,6 M 9.5,9.5 L 14,14"),
                            Stroke = new ImmutableSolidColorBrush(0xFFAFAFAF),
                            StrokeThickness = 2D,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        searchField
                    }
                }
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
