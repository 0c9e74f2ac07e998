/*
 * Runs the launcher's main window. The constructor builds the patcher, game and news helpers, each
 * given this window, binds the view model, applies the saved resolution and language, wires the
 * slideshow click and starts the launcher. Most handlers check for a left-button press, then
 * forward to one helper or open a URL constant from PatcherFunctions. Settings and games info are
 * written when the window closes.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia;
using Avalonia.Media;
using Avalonia.Interactivity;
using System;
using GameLauncher.ViewModels;
using GameLauncher.Models;
using GameLauncher.Models.Game;
using GameLauncher.Models.News;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Window;
using Avalonia.Media.Transformation;
using GameLauncher.Views;
using GameLauncherCore;

namespace GameLauncher
{
    public partial class MainWindow : Window
    {
        public PatcherFunctions patcherFunctions;
        public GameFunctions gameFunctions;
        public NewsFunctions newsFunctions;
        public MainWindowViewModel ViewModel { get; set; } = new MainWindowViewModel();

        public MainWindow()
        {
            InitializeComponent();

            // Initialize our models :D
            patcherFunctions = new PatcherFunctions(this);
            // The helpers are created right after InitializeComponent, so named controls exist.
            // They must be created before the language refresh and launcher start below, which go
            // through patcherFunctions.
            gameFunctions = new GameFunctions(this);
            newsFunctions = new NewsFunctions(this);

            this.ViewModel = new MainWindowViewModel();
            // XAML bindings resolve against this view model. It replaces the instance created by
            // the property initializer.
            DataContext = this.ViewModel;

            WindowResolution.SetResolutionByIndex(SettingsManager.Settings.CurrentResolution);

            // Saving is hooked to Closed rather than to the close button, so settings are
            // persisted however the window is closed.
            Closed += Window_Closed;

            // Set the localization using the certain language, then we call Update UI language
            Localization.SetLanguage(SettingsManager.Settings.Language);
            // The language is set first, so the refresh picks up texts in the saved language.
            patcherFunctions.RefreshUILanguage();



            //Click events
            NewsSlideshow.ImageContainer.PointerPressed += (s, e) =>
            {
                // Only a left press on the slideshow image counts; other buttons leave the
                // slideshow alone.
                if (e.GetCurrentPoint(NewsSlideshow.ImageContainer).Properties.IsLeftButtonPressed)
                {
                    newsFunctions.PlaySlideShow(true);
                }
            };

            // start the launcher
            patcherFunctions.InitializeLauncher();
        }

        public void ButtonMinimize_Click(object sender = null, RoutedEventArgs e = null)
        {
            WindowState = WindowState.Minimized;
        }

        public void ButtonClose_Click(object sender = null, RoutedEventArgs e = null)
        {
            Close();
        }

        public void Window_Closed(object sender, EventArgs e)
        {
            SettingsManager.SaveSettings();
            // The available games list is taken from gameFunctions at close time, so changes made
            // during the session are saved.
            SettingsManager.SaveGamesInfo(gameFunctions.AvailableGames);
        }

        private void Topside_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                // BeginMoveDrag needs the pressed-pointer event, which lets the borderless top bar
                // drag the window.
                BeginMoveDrag(e);
            }
        }

        public void RepairButtonClicked(object sender = null, RoutedEventArgs e = null)
        {
            patcherFunctions.StartMainAppPatch(false);
        }

        public void PlayButtonClicked()
        {
            patcherFunctions.PlayButtonClicked();
        }

        public void ShowGameInExplorerClicked(object sender = null, RoutedEventArgs e = null)
        {
            patcherFunctions.ShowGameInExplorerClicked();
        }

        public void ShowGameSettingsClicked(object sender = null, RoutedEventArgs e = null)
        {
            // With no current game selected, the click does nothing.
            if (GameFunctions.CurrentGame != null)
            {
                // The static CurrentGame is passed by ref, so the dialog's constructor can
                // reassign it.
                GameSettings gameSettingsWindow = new GameSettings(ref GameFunctions.CurrentGame);
                gameSettingsWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog is not awaited, so this method returns while the modal dialog is
                // still open.
                gameSettingsWindow.ShowDialog(this);
            }
        }

        public void ReportBugButtonClicked()
        {
            Utility.OpenURL(PatcherFunctions.REPORT_BUG_URL);
        }

        public void OpenOrCloseSettingsCanvas()
        {
            // Each call builds and shows a new settings window; nothing here closes an open one.
            SettingsWindow settingsWindow = new SettingsWindow();
            settingsWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settingsWindow.ShowDialog(this);
        }

        public void LocateTheGame(object sender = null, PointerPressedEventArgs e = null)
        {
            gameFunctions.LocateTheGame();
        }

        private void Menu_Logo_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                OpenOrCloseSettingsCanvas();
            }
        }

        private void TopButton_MyAccount_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                Utility.OpenURL(PatcherFunctions.MY_ACCOUNT_URL);
            }
        }

        private void lbl_Webpage_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                Utility.OpenURL(PatcherFunctions.WEBPAGE_URL);
            }
        }

        private void lbl_PatchNotes_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                Utility.OpenURL(PatcherFunctions.PATCH_NOTES_URL);
            }
        }

        private void Button_RefreshAll_Click(object sender, RoutedEventArgs e)
        {
            // A refresh always returns to the Game tab and refetches news. It reloads games info
            // only when the launcher status is play.
            gameFunctions.SwitchTab("Game");
            newsFunctions.FetchNews();
            if (patcherFunctions.CurrentLauncherStatus == LauncherStatus.play)
            {
                gameFunctions.LoadGamesInfo();
            }
        }

        private void Dropdown_Environment_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        { 
            // SelectedIndex is -1 when the selection is cleared, and that case is ignored.
            if (Dropdown_Environment.SelectedIndex >= 0)
            {
                patcherFunctions.ChangeEnvironment(Dropdown_Environment.SelectedIndex);
            }
        }

        public void Alert_Menu_Click(object sender, PointerPressedEventArgs e)
        {
            // The checks run in order, so a null news object, a null list or an empty list opens
            // nothing. Only the first alert's URL is used.
            if (newsFunctions.newsContent != null && newsFunctions.newsContent.Alerts != null && newsFunctions.newsContent.Alerts.Count > 0)
            {
                Utility.OpenURL(newsFunctions.newsContent.Alerts[0].interactionURL);
            }
        }

        private void AddGameButton_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                // The sender and event are passed on unchanged, after the left-button check.
                gameFunctions.AllGamesControl_MouseDown(sender, e);
            }
        }
    }
}
