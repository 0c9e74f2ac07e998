using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using GameLauncher.Models;
using GameLauncher.Models.Game;

namespace GameLauncher.Controls
{
    public class GameIconControl : UserControl
    {
        public GameInfo GameInfo;

        private readonly Border frame;
        private readonly Image icon;
        private string imageURL;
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

        public string ImageURL
        {
            get => imageURL;
            set
            {
                imageURL = value;
                LoadIcon(value);
            }
        }

        public GameIconControl(ref GameInfo gameInfo)
        {
            GameInfo = gameInfo;
            Cursor = new Cursor(StandardCursorType.Hand);

            icon = new Image { Stretch = Stretch.UniformToFill };
            frame = new Border
            {
                Width = 52D,
                Height = 52D,
                Margin = new Thickness(2, 0, 2, 0),
                CornerRadius = new CornerRadius(8, 8, 8, 8),
                BorderThickness = new Thickness(2, 2, 2, 2),
                Padding = new Thickness(2, 2, 2, 2),
                Child = new Border
                {
                    CornerRadius = new CornerRadius(5, 5, 5, 5),
                    ClipToBounds = true,
                    Background = new ImmutableSolidColorBrush(0x26FFFFFF),
                    Child = icon
                }
            };
            Content = frame;
            UpdateLook();

            PointerPressed += GameIconControl_PointerPressed;
        }

        private void UpdateLook()
        {
            frame.BorderBrush = new ImmutableSolidColorBrush(isSelected ? 0xFF0085FF : 0x00FFFFFFu);
        }

        private async void LoadIcon(string url)
        {
            Bitmap bitmap = await Utility.DownloadImageAsync(url);
            if (bitmap != null && url == imageURL)
            {
                icon.Source = bitmap;
            }
        }

        private void GameIconControl_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            Utility.MainWindow?.gameFunctions.SelectGame(GameInfo);
        }
    }
}
