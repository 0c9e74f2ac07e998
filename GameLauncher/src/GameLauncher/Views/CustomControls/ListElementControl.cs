using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System.Linq;
using GameLauncher.Models;

namespace GameLauncher.Controls
{
    public class ListElementControl : UserControl
    {
        public Category Category { get; set; }

        private readonly Border row;
        private readonly TextBlock label;
        private readonly TextBlock count;
        private bool isSelected;

        public string LabelContent
        {
            get => label.Text;
            set => label.Text = value;
        }

        public string Count
        {
            get => count.Text;
            set => count.Text = value;
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                UpdateLook();
            }
        }

        public ListElementControl()
        {
            Cursor = new Cursor(StandardCursorType.Hand);
            label = new TextBlock
            {
                FontSize = 15D,
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                VerticalAlignment = VerticalAlignment.Center
            };
            count = new TextBlock
            {
                [Grid.ColumnProperty] = 1,
                FontSize = 13D,
                Foreground = new ImmutableSolidColorBrush(0xFFAFAFAF),
                VerticalAlignment = VerticalAlignment.Center
            };
            row = new Border
            {
                Height = 38D,
                CornerRadius = new CornerRadius(5, 5, 5, 5),
                Padding = new Thickness(12, 0, 12, 0),
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children = { label, count }
                }
            };
            Content = row;
            UpdateLook();

            PointerPressed += ListElementControl_PointerPressed;
        }

        private void UpdateLook()
        {
            row.Background = new ImmutableSolidColorBrush(isSelected ? 0xFF0085FF : 0x00FFFFFFu);
            label.FontWeight = isSelected ? FontWeight.Bold : FontWeight.Normal;
            count.Foreground = new ImmutableSolidColorBrush(isSelected ? 0xFFFFFFFF : 0xFFAFAFAF);
        }

        private void ListElementControl_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            foreach (var listElement in ((Panel)Parent).Children.OfType<ListElementControl>())
            {
                listElement.IsSelected = listElement == this;
            }

            Utility.MainWindow?.gameFunctions.SelectCategory(Category);
        }
    }
}
