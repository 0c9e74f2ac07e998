using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using GameLauncher.Models.Game;
using GameLauncher.Models.Patcher;
using GameLauncherCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameLauncher.Models.News
{
    public class NewsAlert
    {
        public string text = "";
        public string interactionURL = "";
    }

    public class NewsItem
    {
        public string header = "";
        public string title = "";
        public string subtitle = "";
        public string date = "";
        public string content = "";
        public string imageURL = "";
        public string interactionURL = "";
        public string buttonText = "";
    }

    public class NewsContent
    {
        public string MyAccountURL = "";
        public string WebpageURL = "";
        public string PatchNotesURL = "";
        public string ReportBugURL = "";
        public List<NewsAlert> Alerts = new List<NewsAlert>();
        public List<NewsItem> News = new List<NewsItem>();
    }

    public class NewsFunctions
    {
        private const int SLIDES = 3;

        public NewsContent newsContent;
        public MainWindow mainWindow;

        private readonly NewsFeedCache newsFeedCache = new NewsFeedCache(url => Utility.DownloadTextFileAsync(url, 3));
        private readonly DispatcherTimer slideShowTimer = new DispatcherTimer();
        private List<NewsItem> slides = new List<NewsItem>();
        private int currentSlide;
        private int fetchCount;

        public NewsFunctions(MainWindow main)
        {
            this.mainWindow = main;
            slideShowTimer.Tick += (s, e) => ShowSlide((currentSlide + 1) % Math.Max(1, slides.Count));
        }

        // Shows the kept news of the current game first, then the host's when they differ, and keeps those.
        public async void FetchNews()
        {
            GameInfo game = GameFunctions.CurrentGame;
            if (game == null)
            {
                return;
            }

            int fetch = ++fetchCount;
            string language = Localization.CurrentLanguage;
            string keptFile = NewsFeedCache.FileFor(LauncherStorage.ContentDirectory, game.RootName, PatcherFunctions.CurrentSelectedEnvironment, language);
            string url = $"{LauncherConfig.HOST_URL}News/{game.RootName}/{language}.json";

            mainWindow.LoadingContent_ScrollViewer.IsVisible = true;
            mainWindow.Right_Panel.IsVisible = false;
            mainWindow.RefreshAll_Container.IsVisible = false;

            string shown = null;
            string kept = await NewsFeedCache.ReadAsync(keptFile);
            if (fetch != fetchCount || game != GameFunctions.CurrentGame)
            {
                return;
            }
            if (kept != null && ShowNews(kept))
            {
                shown = kept;
            }

            string fresh = await newsFeedCache.DownloadAsync(url);
            if (fetch != fetchCount || game != GameFunctions.CurrentGame)
            {
                return;
            }
            if (NewsFeedCache.NeedsRedraw(shown, fresh) && ShowNews(fresh))
            {
                shown = fresh;
                await NewsFeedCache.WriteAsync(keptFile, fresh);
            }

            if (shown == null)
            {
                mainWindow.LoadingContent_ScrollViewer.IsVisible = false;
                mainWindow.RefreshAll_Container.IsVisible = true;
            }
        }

        public void PlaySlideShow(bool play)
        {
            mainWindow.NewsSlideshow.SlideShow_Button_Image.Text = play ? "❚❚" : "▶";
            if (play)
            {
                slideShowTimer.Interval = TimeSpan.FromSeconds(LauncherConfig.SlideShowInterval);
                slideShowTimer.Start();
            }
            else
            {
                slideShowTimer.Stop();
            }
        }

        public bool IsSlideshowPlaying()
        {
            return slideShowTimer.IsEnabled;
        }

        private bool ShowNews(string json)
        {
            NewsContent content;
            try
            {
                content = JsonConvert.DeserializeObject<NewsContent>(json);
            }
            catch (JsonException)
            {
                return false;
            }
            if (content == null)
            {
                return false;
            }

            newsContent = content;
            List<NewsItem> news = content.News ?? new List<NewsItem>();

            PatcherFunctions.MY_ACCOUNT_URL = content.MyAccountURL;
            PatcherFunctions.WEBPAGE_URL = content.WebpageURL;
            PatcherFunctions.PATCH_NOTES_URL = content.PatchNotesURL;
            PatcherFunctions.REPORT_BUG_URL = content.ReportBugURL;

            NewsAlert alert = content.Alerts?.FirstOrDefault();
            mainWindow.Alert_Menu.IsVisible = alert != null;
            mainWindow.AlertNotification_Text.Text = alert?.text ?? "";

            // Slideshow
            slides = news.Take(SLIDES).ToList();
            mainWindow.NewsSlideshow.SlideShow_MiniButtonList.Children.Clear();
            for (int i = 0; i < slides.Count; i++)
            {
                int slide = i;
                Button miniButton = new Button
                {
                    Width = 12D,
                    Height = 12D,
                    MinHeight = 0D,
                    Padding = new Thickness(0),
                    CornerRadius = new CornerRadius(6),
                    BorderThickness = new Thickness(0),
                    Cursor = new Cursor(StandardCursorType.Hand)
                };
                miniButton.Click += (s, e) =>
                {
                    ShowSlide(slide);
                    if (IsSlideshowPlaying())
                    {
                        PlaySlideShow(true);
                    }
                };
                mainWindow.NewsSlideshow.SlideShow_MiniButtonList.Children.Add(miniButton);
            }
            ShowSlide(0);
            PlaySlideShow(LauncherConfig.PlaySlideShowOnStart);

            // Lower cards
            mainWindow.Content_Inferior.Children.Clear();
            foreach (NewsItem item in news.Skip(SLIDES))
            {
                mainWindow.Content_Inferior.Children.Add(CreateCard(item));
            }

            mainWindow.LoadingContent_ScrollViewer.IsVisible = false;
            mainWindow.RefreshAll_Container.IsVisible = false;
            mainWindow.Right_Panel.IsVisible = true;
            return true;
        }

        private async void ShowSlide(int index)
        {
            currentSlide = index;

            mainWindow.NewsSlideshow.SlideShow_News1.IsVisible = slides.Count > 0 && index == 0;
            mainWindow.NewsSlideshow.SlideShow_News2.IsVisible = index == 1;
            mainWindow.NewsSlideshow.SlideShow_News3.IsVisible = index == 2;

            int i = 0;
            foreach (Button miniButton in mainWindow.NewsSlideshow.SlideShow_MiniButtonList.Children.OfType<Button>())
            {
                miniButton.Background = new ImmutableSolidColorBrush(i++ == index ? 0xFF0085FF : 0x99FFFFFF);
            }

            FillSlide(index < slides.Count ? slides[index] : null);
            if (index >= slides.Count || string.IsNullOrEmpty(slides[index].imageURL))
            {
                return;
            }

            NewsItem item = slides[index];
            Bitmap image = await Utility.DownloadImageAsync(item.imageURL);
            if (image != null && index < slides.Count && slides[index] == item && currentSlide == index)
            {
                mainWindow.NewsSlideshow.ViewModel.News_Image = image;
            }
        }

        private void FillSlide(NewsItem item)
        {
            var viewModel = mainWindow.NewsSlideshow.ViewModel;
            viewModel.News_Image = null;
            viewModel.News_Header = item?.header ?? "";
            viewModel.News_Title = item?.title ?? "";
            viewModel.News_SubTitle = item?.subtitle ?? "";
            viewModel.News_Date = item?.date ?? "";
            viewModel.News_Content = item != null ? item.content : Localization.Get(LocalizationID.MainUI_NoNewsAtTheMoment);
            viewModel.News_ButtonContent = item?.buttonText ?? "";

            PatcherFunctions.NEWS_CURRENT_URL = item?.interactionURL ?? "";
            mainWindow.NewsSlideshow.News_Button.IsVisible = !string.IsNullOrEmpty(PatcherFunctions.NEWS_CURRENT_URL);
        }

        // A lower news card: picture, title and date; a click opens its address.
        private Control CreateCard(NewsItem item)
        {
            Image picture = new Image
            {
                Stretch = Stretch.UniformToFill
            };
            LoadCardImage(picture, item.imageURL);

            Border card = new Border
            {
                Margin = new Thickness(0, 10, 10, 0),
                CornerRadius = new CornerRadius(10, 10, 10, 10),
                Background = new ImmutableSolidColorBrush(0xFF1E1E1E),
                ClipToBounds = true,
                Cursor = new Cursor(StandardCursorType.Hand),
                Child = new Grid
                {
                    RowDefinitions = new RowDefinitions("*,Auto,Auto"),
                    Children =
                    {
                        picture,
                        new TextBlock
                        {
                            [Grid.RowProperty] = 1,
                            Text = item.title,
                            FontSize = 16D,
                            FontWeight = FontWeight.Bold,
                            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                            TextTrimming = TextTrimming.CharacterEllipsis,
                            Margin = new Thickness(12, 8, 12, 0)
                        },
                        new TextBlock
                        {
                            [Grid.RowProperty] = 2,
                            Text = item.date,
                            FontSize = 12D,
                            Foreground = new ImmutableSolidColorBrush(0xFFAFAFAF),
                            Margin = new Thickness(12, 2, 12, 10)
                        }
                    }
                }
            };
            card.PointerPressed += (s, e) =>
            {
                if (e.GetCurrentPoint(card).Properties.IsLeftButtonPressed)
                {
                    Utility.OpenURL(item.interactionURL);
                }
            };
            return card;
        }

        private static async void LoadCardImage(Image picture, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            picture.Source = await Utility.DownloadImageAsync(url);
        }
    }
}
