/*
 * Holds typed references to the main window's named controls and binds them in one pass.
 * InitializeComponent can load the window's XAML first, then looks up each element by its name and
 * stores it in the field of the same name. Every field keeps its default null until that method
 * has run. After that, the rest of the partial class can reach the controls directly through these
 * fields.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GameLauncher.Controls;

namespace GameLauncher {
    public partial class MainWindow : Window {
        // Top Container
        public Grid Content;
        public Viewbox ViewBox;
        public Grid Blur;
        public Border Background_Blur;
	    public Image Icon_Blur;

        // Top Elements
        public StackPanel Topside;
        public Image Menu_Logo;

        public TextBlock TopButton_MyAccount;
        public TextBlock TopButton_Forum;
        public TextBlock TopButton_More;

        public Button ButtonMinimize;
        public Button ButtonClose_Button;

        // Menu Supperior
        public StackPanel Menu_Games_Selection;

        // All Games Left Side
        public AllGamesControl AllGamesControl;

        // Favorites Game Element
        public StackPanel FavoritesGames_List;

        // Title Elements
        public TextBlock lbl_FAVORITES;
        public Button AddGameButton;

        // Right Panel
        public Grid Patch_and_News_Content;
        public StackPanel Left_Panel;
        public Image Logo;
        public TextBlock lbl_Webpage;
        public TextBlock lbl_PatchNotes;

        // Content Progress Bar
        public StackPanel Content_Progress;
        public RadialProgressBar overallProgressBar_Background;
        public TextBlock overallProgressText;
        public RadialProgressBar overallProgressBar;
        public RadialProgressBar singleProcessProgressBar_Background;
        public RadialProgressBar singleProcessProgressBar;
        public TextBlock progressTextDetail;
        public TextBlock statusText;
        public TextBlock filesDownloadedCount;
        public TextBlock filesProcessedCount;

        // Bottom Items
        public StackPanel Bottom_Items;
        public TextBlock serverStatusText;
        public TextBlock lbl_EnvironmentTitle;
        public ComboBox Dropdown_Environment;
        public Button Button_RegionAndServer;
        public Button playButton;
        public TextBlock playButtonLoadingIcon;
        public TextBlock playButtonText;
        public TextBlock playButtonImage;
        public GameSettingsDropdown gameSettingsDropdownButton;
        public TextBlock regionVersionText;

        // Already Installed
        public StackPanel AlreadyInstalledContent;
        public TextBlock lbl_AlreadyInstalled;
        public TextBlock lbl_LocateGame;

        // Right Panel
        public StackPanel Right_Panel;

        // Alert Component
        public Border Alert_Menu;
        public Border Alert_Icon;
        public TextBlock Alert_Image;

        public TextBlock AlertNotification_Text;

        // Slideshow
        public StackPanel News_Content;
        /// <summary>
        /// Custom controls from GameLauncher.Controls are resolved the same way as built-in
        /// Avalonia controls, with the expected type given as the generic argument of the lookup.
        /// </summary>
        public NewsSlideshowControl NewsSlideshow;
        public WrapPanel Content_Inferior;

        // Loading Wrapper
        public ScrollViewer LoadingContent_ScrollViewer;
        public StackPanel Loading_StackPanel;
        public Border Loading_Content_1;
        public Border Loading_Content_2;

        // Games Menu Covers
        public StackPanel Game_Library_Content;

        /// <summary>
        /// The category list entries, search bar, cover panel and refresh controls declared from
        /// here on are bound in the final block of InitializeComponent.
        /// </summary>
        public StackPanel LeftSide;
        public ListElementControl ListElement_AllGames;
        public ListElementControl ListElement_FreeToPlay;
        public ListElementControl ListElement_Multiplayer;
        public ListElementControl ListElement_MacOS;
        public ListElementControl ListElement_Mobile;
        public ListElementControl ListElement_Installed;
        public ListElementControl ListElement_Favorites;
        public StackPanel RightSide;
        public TextBlock lbl_CurrentCategory;
        public SearchBarControl SearchBar;

        public WrapPanel GamesCovers_List;
        public Button Button_RefreshAll_Copy;
        public TextBlock lbl_LauncherVersion;
        public Grid RefreshAll_Container;
        public TextBlock ReloadAll_ErrorLabel;
        public Button Button_RefreshAll;

        public TextBlock RefreshAll_lbl_Reload;

        /// <summary>
        /// Loading has to come first because the lookups below search the elements created from the
        /// markup. Passing false skips loading, so the lookups then find only elements already
        /// loaded into this window.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true) {
            if (loadXaml) {
                AvaloniaXamlLoader.Load(this);
            }

            // Top Container
            ViewBox = this.FindControl<Viewbox>("ViewBox");
            Content = this.FindControl<Grid>("Content");
            Blur = this.FindControl<Grid>("Blur");
            Background_Blur = this.FindControl<Border>("Background_Blur");
            Icon_Blur = this.FindControl<Image>("Icon_Blur");

            // Top Elements
            Topside = this.FindControl<StackPanel>("Topside");
            Menu_Logo = this.FindControl<Image>("Menu_Logo");
            TopButton_MyAccount = this.FindControl<TextBlock>("TopButton_MyAccount");
            TopButton_Forum = this.FindControl<TextBlock>("TopButton_Forum");
            TopButton_More = this.FindControl<TextBlock>("TopButton_More");
            ButtonMinimize = this.FindControl<Button>("ButtonMinimize");
            ButtonClose_Button = this.FindControl<Button>("ButtonClose_Button");
            Menu_Games_Selection = this.FindControl<StackPanel>("Menu_Games_Selection");
            AllGamesControl = this.FindControl<AllGamesControl>("AllGamesControl");
            FavoritesGames_List = this.FindControl<StackPanel>("FavoritesGames_List");
            lbl_FAVORITES = this.FindControl<TextBlock>("lbl_FAVORITES");
            AddGameButton = this.FindControl<Button>("AddGameButton");

            // Right Panel
            Patch_and_News_Content = this.FindControl<Grid>("Patch_and_News_Content");
            Left_Panel = this.FindControl<StackPanel>("Left_Panel");
            Logo = this.FindControl<Image>("Logo");
            lbl_Webpage = this.FindControl<TextBlock>("lbl_Webpage");
            lbl_PatchNotes = this.FindControl<TextBlock>("lbl_PatchNotes");

            // Content Progress Bar
            Content_Progress = this.FindControl<StackPanel>("Content_Progress");
            overallProgressBar_Background = this.FindControl<RadialProgressBar>("overallProgressBar_Background");
            overallProgressText = this.FindControl<TextBlock>("overallProgressText");
            overallProgressBar = this.FindControl<RadialProgressBar>("overallProgressBar");
            singleProcessProgressBar_Background = this.FindControl<RadialProgressBar>("singleProcessProgressBar_Background");
            singleProcessProgressBar = this.FindControl<RadialProgressBar>("singleProcessProgressBar");
            progressTextDetail = this.FindControl<TextBlock>("progressTextDetail");
            statusText = this.FindControl<TextBlock>("statusText");
            filesDownloadedCount = this.FindControl<TextBlock>("filesDownloadedCount");
            filesProcessedCount = this.FindControl<TextBlock>("filesProcessedCount");

            // Bottom Items
            Bottom_Items = this.FindControl<StackPanel>("Bottom_Items");
            serverStatusText = this.FindControl<TextBlock>("serverStatusText");
            lbl_EnvironmentTitle = this.FindControl<TextBlock>("lbl_EnvironmentTitle");
            Dropdown_Environment = this.FindControl<ComboBox>("Dropdown_Environment");
            Button_RegionAndServer = this.FindControl<Button>("Button_RegionAndServer");
            playButton = this.FindControl<Button>("playButton");
            playButtonLoadingIcon = this.FindControl<TextBlock>("playButtonLoadingIcon");
            playButtonText = this.FindControl<TextBlock>("playButtonText");
            playButtonImage = this.FindControl<TextBlock>("playButtonImage");
            gameSettingsDropdownButton = this.FindControl<GameSettingsDropdown>("gameSettingsDropdownButton");
            regionVersionText = this.FindControl<TextBlock>("regionVersionText");

            // Already Installed
            AlreadyInstalledContent = this.FindControl<StackPanel>("AlreadyInstalledContent");
            lbl_AlreadyInstalled = this.FindControl<TextBlock>("lbl_AlreadyInstalled");
            lbl_LocateGame = this.FindControl<TextBlock>("lbl_LocateGame");
            Right_Panel = this.FindControl<StackPanel>("Right_Panel");

            // Alert Component
            Alert_Menu = this.FindControl<Border>("Alert_Menu");
            Alert_Icon = this.FindControl<Border>("Alert_Icon");
            Alert_Image = this.FindControl<TextBlock>("Alert_Image");
            AlertNotification_Text = this.FindControl<TextBlock>("AlertNotification_Text");

            // Slideshow
            News_Content = this.FindControl<StackPanel>("News_Content");
            NewsSlideshow = this.FindControl<NewsSlideshowControl>("NewsSlideshow");
            Content_Inferior = this.FindControl<WrapPanel>("Content_Inferior");

            // Loading Wrapper
            LoadingContent_ScrollViewer = this.FindControl<ScrollViewer>("LoadingContent_ScrollViewer");
            Loading_StackPanel = this.FindControl<StackPanel>("Loading_StackPanel");
            Loading_Content_1 = this.FindControl<Border>("Loading_Content_1");
            Loading_Content_2 = this.FindControl<Border>("Loading_Content_2");

            // Games Menu Covers
            Game_Library_Content = this.FindControl<StackPanel>("Game_Library_Content");
            LeftSide = this.FindControl<StackPanel>("LeftSide");
            ListElement_AllGames = this.FindControl<ListElementControl>("ListElement_AllGames");
            ListElement_FreeToPlay = this.FindControl<ListElementControl>("ListElement_FreeToPlay");
            ListElement_Multiplayer = this.FindControl<ListElementControl>("ListElement_Multiplayer");
            ListElement_MacOS = this.FindControl<ListElementControl>("ListElement_MacOS");
            ListElement_Mobile = this.FindControl<ListElementControl>("ListElement_Mobile");
            ListElement_Installed = this.FindControl<ListElementControl>("ListElement_Installed");
            ListElement_Favorites = this.FindControl<ListElementControl>("ListElement_Favorites");
            RightSide = this.FindControl<StackPanel>("RightSide");
            lbl_CurrentCategory = this.FindControl<TextBlock>("lbl_CurrentCategory");
            SearchBar = this.FindControl<SearchBarControl>("SearchBar");
            GamesCovers_List = this.FindControl<WrapPanel>("GamesCovers_List");
            Button_RefreshAll_Copy = this.FindControl<Button>("Button_RefreshAll_Copy");
            lbl_LauncherVersion = this.FindControl<TextBlock>("lbl_LauncherVersion");
            RefreshAll_Container = this.FindControl<Grid>("RefreshAll_Container");
            ReloadAll_ErrorLabel = this.FindControl<TextBlock>("ReloadAll_ErrorLabel");
            Button_RefreshAll = this.FindControl<Button>("Button_RefreshAll");
            RefreshAll_lbl_Reload = this.FindControl<TextBlock>("RefreshAll_lbl_Reload");
        }
    }
}
