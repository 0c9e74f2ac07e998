/*
 * Hosts the news slideshow view, binding it to its own new view model and routing its two buttons:
 * one toggles slideshow playback through the main window's news functions, the other opens the
 * current news page.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using GameLauncher.Models;
using GameLauncher.ViewModels;

namespace GameLauncher.Controls
{
    public partial class NewsSlideshowControl : UserControl
    {
        public NewsSlideshowViewModel ViewModel { get; }

        public bool navigationCompleted;

        public NewsSlideshowControl()
        {
            InitializeComponent();
            ViewModel = new NewsSlideshowViewModel();
            DataContext = ViewModel;
        }

        private void SlideShow_Button_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the app runs with a classic desktop lifetime whose main
            // window is a MainWindow.
            IClassicDesktopStyleApplicationLifetime? appLifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            if (appLifetime != null)
            {
                MainWindow? mainWindow = appLifetime.MainWindow as MainWindow;
                if (mainWindow != null)
                {
                    // Passes the negation of the current playing state, so each click flips
                    // playback on or off.
                    mainWindow.newsFunctions.PlaySlideShow(!mainWindow.newsFunctions.IsSlideshowPlaying());
                }
            }
        }

        private void News_Button_Click(object sender, RoutedEventArgs e)
        {
            Utility.OpenURL(Models.Patcher.PatcherFunctions.NEWS_CURRENT_URL);
        }
    }
}
