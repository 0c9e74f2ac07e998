using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using GameLauncher.Models;

namespace GameLauncher.Controls
{
    public class AllGamesControl : UserControl
    {
        public TextBlock lbl_ALLGAMES = new TextBlock
        {
            Text = "ALL GAMES",
            FontSize = 13D,
            FontWeight = FontWeight.Bold,
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        private readonly Border pill;
        private bool isSelected;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                UpdateLook();
            }
        }

        public AllGamesControl()
        {
            Cursor = new Cursor(StandardCursorType.Hand);
            pill = new Border
            {
                CornerRadius = new CornerRadius(5, 5, 5, 5),
                Child = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Spacing = 10D,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = "▦",
                            FontSize = 18D,
                            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        lbl_ALLGAMES
                    }
                }
            };
            Content = pill;
            UpdateLook();

            PointerPressed += AllGamesControl_PointerPressed;
        }

        private void UpdateLook()
        {
            pill.Background = new ImmutableSolidColorBrush(isSelected ? 0xFF0085FF : 0x26FFFFFFu);
        }

        private void AllGamesControl_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            Utility.MainWindow?.gameFunctions.AllGamesControl_MouseDown(sender, e);
        }
    }
}
