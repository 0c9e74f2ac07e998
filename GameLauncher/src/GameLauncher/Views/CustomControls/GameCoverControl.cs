using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using GameLauncher.Models;
using GameLauncher.Models.Game;
using GameLauncherCore;

namespace GameLauncher.Controls
{
    public class GameCoverControl : UserControl
    {
        public GameInfo GameInfo;

        public TextBlock GameDisplayTitle = new TextBlock
        {
            FontSize = 15D,
            FontWeight = FontWeight.Bold,
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            TextTrimming = TextTrimming.CharacterEllipsis
        };

        public TextBlock GameSubtitle = new TextBlock
        {
            FontSize = 13D,
            Foreground = new ImmutableSolidColorBrush(0xFFAFAFAF),
            TextTrimming = TextTrimming.CharacterEllipsis
        };

        public TextBlock GameImageInstalled = new TextBlock
        {
            FontSize = 13D,
            FontWeight = FontWeight.Bold,
            Foreground = new ImmutableSolidColorBrush(0xFF0085FF),
            IsVisible = false
        };

        private readonly Border frame;
        private readonly Image cover;
        private string imageURL;
        private bool isInstalled;

        public string ImageURL
        {
            get => imageURL;
            set
            {
                imageURL = value;
                LoadCover(value);
            }
        }

        public string DisplayTitle
        {
            get => GameDisplayTitle.Text;
            set => GameDisplayTitle.Text = value;
        }

        public string Subtitle
        {
            get => GameSubtitle.Text;
            set => GameSubtitle.Text = value;
        }

        public bool IsInstalled
        {
            get => isInstalled;
            set
            {
                isInstalled = value;
                GameImageInstalled.IsVisible = value;
                GameSubtitle.IsVisible = !value;
            }
        }

        public GameCoverControl(ref GameInfo gameInfo)
        {
            GameInfo = gameInfo;
            Width = 200D;
            Height = 268D;
            Cursor = new Cursor(StandardCursorType.Hand);
            GameImageInstalled.Text = "✔ " + Localization.Get(LocalizationID.MainUI_Library_Installed);

            cover = new Image { Stretch = Stretch.UniformToFill };
            frame = new Border
            {
                CornerRadius = new CornerRadius(8, 8, 8, 8),
                ClipToBounds = true,
                Background = new ImmutableSolidColorBrush(0x26FFFFFF),
                BorderThickness = new Thickness(2, 2, 2, 2),
                BorderBrush = new ImmutableSolidColorBrush(0x00FFFFFF),
                Child = cover
            };
            Content = new Grid
            {
                Margin = new Thickness(6, 6, 6, 6),
                RowDefinitions = new RowDefinitions("*,Auto"),
                Children =
                {
                    frame,
                    new StackPanel
                    {
                        [Grid.RowProperty] = 1,
                        Margin = new Thickness(2, 6, 2, 0),
                        Children = { GameDisplayTitle, GameSubtitle, GameImageInstalled }
                    }
                }
            };

            PointerPressed += GameCoverControl_PointerPressed;
        }

        private async void LoadCover(string url)
        {
            Bitmap bitmap = await Utility.DownloadImageAsync(url);
            if (bitmap != null && url == imageURL)
            {
                cover.Source = bitmap;
            }
        }

        private void GameCoverControl_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            Utility.MainWindow?.gameFunctions.SelectGame(GameInfo);
        }
    }
}
