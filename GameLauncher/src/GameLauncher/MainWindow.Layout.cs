/*
 * Builds the launcher window in code: a fixed 1600×900 chromeless layout scaled by a Viewbox, with
 * click handlers attached and display state bound by property name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using GameLauncher.Controls;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Web;

namespace GameLauncher;

public partial class MainWindow : Window
{
    /// <summary>
    /// The name scope is filled only after the whole tree is assigned to Content, because it
    /// collects named elements by walking the window's logical descendants.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Launcher";
        Width = 1600D;
        Height = 900D;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        CanResize = false;
        Background = new ImmutableSolidColorBrush(0xF2000000);
        ExtendClientAreaToDecorationsHint = true;
        ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.NoChrome;
        ExtendClientAreaTitleBarHeightHint = -1D;

        // Top bar
        var menuLogo = new Image
        {
            Name = "Menu_Logo",
            Stretch = Stretch.Uniform,
            Width = 36D,
            Height = 36D,
            Cursor = new Cursor(StandardCursorType.Hand),
            VerticalAlignment = VerticalAlignment.Center
        };
        menuLogo.PointerPressed += Menu_Logo_PointerPressed;

        var topButtonMyAccount = new TextBlock
        {
            Name = "TopButton_MyAccount",
            Text = "My Account",
            FontSize = 20D,
            FontWeight = FontWeight.Bold,
            Foreground = new ImmutableSolidColorBrush(0xFFFFCCCC),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(24, 0, 0, 0),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        topButtonMyAccount.PointerPressed += TopButton_MyAccount_PointerPressed;

        var buttonMinimize = new Button
        {
            Name = "ButtonMinimize",
            Content = "_",
            FontSize = 18D,
            Width = 34D,
            Height = 26D,
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            BorderThickness = new Thickness(0, 0, 0, 0),
            Padding = new Thickness(0, 0, 0, 0)
        };
        buttonMinimize.Click += ButtonMinimize_Click;

        var buttonClose = new Button
        {
            Name = "ButtonClose_Button",
            Content = "X",
            FontSize = 14D,
            Width = 34D,
            Height = 26D,
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            BorderThickness = new Thickness(0, 0, 0, 0),
            Padding = new Thickness(0, 0, 0, 0)
        };
        buttonClose.Click += ButtonClose_Click;

        var topside = new StackPanel
        {
            Name = "Topside",
            Height = 60D,
            VerticalAlignment = VerticalAlignment.Top,
            Orientation = Orientation.Horizontal,
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            Children =
            {
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(25, 0, 0, 0),
                    Children =
                    {
                        menuLogo,
                        topButtonMyAccount,
                        new TextBlock
                        {
                            Name = "TopButton_Forum",
                            Text = "Forum",
                            FontSize = 18D,
                            FontWeight = FontWeight.Light,
                            Foreground = new ImmutableSolidColorBrush(0xFFCCCCCC),
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(20, 0, 0, 0),
                            IsVisible = false
                        },
                        new TextBlock
                        {
                            Name = "TopButton_More",
                            Text = "...",
                            FontSize = 28D,
                            FontWeight = FontWeight.Bold,
                            Foreground = new ImmutableSolidColorBrush(0xFFCCCCCC),
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(20, 0, 0, 0)
                        }
                    }
                },
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    Spacing = 6D,
                    Children = { buttonMinimize, buttonClose }
                }
            }
        };
        topside.PointerPressed += Topside_PointerPressed;

        // Games selection
        var addGameButton = new Button
        {
            Name = "AddGameButton",
            Width = 45D,
            Height = 40D,
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            BorderThickness = new Thickness(0, 0, 0, 0),
            [ToolTip.TipProperty] = "Add game",
            Content = new TextBlock
            {
                Text = "+",
                FontSize = 24D,
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF)
            }
        };
        addGameButton.AddHandler(PointerPressedEvent, AddGameButton_PointerPressed, handledEventsToo: true);

        var menuGamesSelection = new StackPanel
        {
            Name = "Menu_Games_Selection",
            Height = 64D,
            Margin = new Thickness(42, 60, 58, 0),
            VerticalAlignment = VerticalAlignment.Top,
            Orientation = Orientation.Horizontal,
            Children =
            {
                new AllGamesControl
                {
                    Name = "AllGamesControl",
                    Width = 182D,
                    Margin = new Thickness(0, 0, 10, 0)
                },
                new Border
                {
                    Background = new ImmutableSolidColorBrush(0x26FFFFFF),
                    CornerRadius = new CornerRadius(5, 5, 5, 5),
                    ClipToBounds = true,
                    Margin = new Thickness(0, 0, 0, 0),
                    Child = new StackPanel
                    {
                        Name = "FavoritesGames_List",
                        Orientation = Orientation.Horizontal,
                        VerticalAlignment = VerticalAlignment.Center,
                        Children =
                        {
                            new TextBlock
                            {
                                Name = "lbl_FAVORITES",
                                Text = "FAVORITES",
                                FontSize = 13D,
                                FontWeight = FontWeight.Bold,
                                Foreground = new ImmutableSolidColorBrush(0xFFD8D8D8),
                                VerticalAlignment = VerticalAlignment.Center,
                                Margin = new Thickness(12, 0, 12, 0)
                            },
                            addGameButton
                        }
                    }
                }
            }
        };

        // Patch notes and news: left panel
        var lblWebpage = new TextBlock
        {
            Name = "lbl_Webpage",
            Text = "🔗 Webpage",
            FontSize = 17D,
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            Cursor = new Cursor(StandardCursorType.Hand),
            Margin = new Thickness(0, 10, 0, 0)
        };
        lblWebpage.PointerPressed += lbl_Webpage_PointerPressed;

        var lblPatchNotes = new TextBlock
        {
            Name = "lbl_PatchNotes",
            Text = "📋 Patch Notes",
            FontSize = 17D,
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            Cursor = new Cursor(StandardCursorType.Hand),
            Margin = new Thickness(0, 4, 0, 0)
        };
        lblPatchNotes.PointerPressed += lbl_PatchNotes_PointerPressed;

        var contentProgress = new StackPanel
        {
            Name = "Content_Progress",
            Margin = new Thickness(0, 18, 0, 0),
            Spacing = 6D,
            Children =
            {
                new Grid
                {
                    Children =
                    {
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto"),
                            Children =
                            {
                                new RadialProgressBar
                                {
                                    Name = "overallProgressBar_Background",
                                    Width = 120D,
                                    Height = 120D,
                                    Value = 100F,
                                    ArcWidth = 12D,
                                    ArcBackgroundWidth = 16D,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    [!Visual.IsVisibleProperty] = new Binding("OverallProgressBarVisible")
                                },
                                new RadialProgressBar
                                {
                                    Name = "overallProgressBar",
                                    Width = 120D,
                                    Height = 120D,
                                    [!RadialProgressBar.ValueProperty] = new Binding("OverallProgressBar"),
                                    ArcWidth = 12D,
                                    ArcBackgroundWidth = 16D,
                                    Foreground = new ImmutableSolidColorBrush(0xFF11AEF0),
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    [!Visual.IsVisibleProperty] = new Binding("OverallProgressBarVisible")
                                },
                                new TextBlock
                                {
                                    Name = "overallProgressText",
                                    [!TextBlock.TextProperty] = new Binding("OverallProgressText"),
                                    FontSize = 16D,
                                    FontWeight = FontWeight.Bold,
                                    Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center
                                }
                            }
                        }
                    }
                },
                new Grid
                {
                    Children =
                    {
                        new RadialProgressBar
                        {
                            Name = "singleProcessProgressBar_Background",
                            Width = 100D,
                            Height = 100D,
                            Value = 100F,
                            ArcWidth = 10D,
                            ArcBackgroundWidth = 14D,
                            Foreground = new ImmutableSolidColorBrush(0xFFFF4900),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            [!Visual.IsVisibleProperty] = new Binding("SingleProcessProgressBarVisible")
                        },
                        new RadialProgressBar
                        {
                            Name = "singleProcessProgressBar",
                            Width = 100D,
                            Height = 100D,
                            [!RadialProgressBar.ValueProperty] = new Binding("SingleProcessProgressBar"),
                            ArcWidth = 10D,
                            ArcBackgroundWidth = 14D,
                            Foreground = new ImmutableSolidColorBrush(0xFFFF4900),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            [!Visual.IsVisibleProperty] = new Binding("SingleProcessProgressBarVisible")
                        }
                    }
                },
                new TextBlock
                {
                    Name = "progressTextDetail",
                    [!TextBlock.TextProperty] = new Binding("ProgressTextDetail"),
                    FontSize = 14D,
                    FontWeight = FontWeight.Bold,
                    Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                    Width = 252D,
                    [!Visual.IsVisibleProperty] = new Binding("ProgressTextDetailVisible")
                },
                new TextBlock
                {
                    Name = "statusText",
                    [!TextBlock.TextProperty] = new Binding("StatusText"),
                    FontSize = 14D,
                    FontWeight = FontWeight.Bold,
                    Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                    Width = 252D,
                    [!Visual.IsVisibleProperty] = new Binding("StatusTextVisible")
                },
                new TextBlock
                {
                    Name = "filesDownloadedCount",
                    [!TextBlock.TextProperty] = new Binding("FilesDownloadedCount"),
                    FontSize = 13D,
                    Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                    TextAlignment = TextAlignment.Center,
                    Width = 252D,
                    [!Visual.IsVisibleProperty] = new Binding("FilesDownloadedCountVisible")
                },
                new TextBlock
                {
                    Name = "filesProcessedCount",
                    [!TextBlock.TextProperty] = new Binding("FilesProcessedCount"),
                    FontSize = 13D,
                    Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                    TextAlignment = TextAlignment.Center,
                    Width = 252D,
                    [!Visual.IsVisibleProperty] = new Binding("FilesProcessedCountVisible")
                }
            }
        };

        var environmentDropdown = new ComboBox
        {
            Name = "Dropdown_Environment",
            [Grid.ColumnProperty] = 0,
            Height = 34D,
            FontWeight = FontWeight.Bold,
            Items =
            {
                new ComboBoxItem { Content = "Alpha" },
                new ComboBoxItem { Content = "Beta" }
            }
        };
        environmentDropdown.SelectionChanged += Dropdown_Environment_SelectionChanged;

        var buttonRegionAndServer = new Button
        {
            Name = "Button_RegionAndServer",
            [Grid.ColumnProperty] = 1,
            Width = 40D,
            Height = 34D,
            Margin = new Thickness(8, 0, 0, 0),
            Background = new ImmutableSolidColorBrush(0xFF0085FF),
            BorderThickness = new Thickness(0, 0, 0, 0),
            CornerRadius = new CornerRadius(4, 4, 4, 4),
            [ToolTip.TipProperty] = "Game Settings",
            Content = new TextBlock
            {
                Text = "🗺",
                FontSize = 18D,
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF)
            }
        };
        buttonRegionAndServer.Click += ShowGameSettingsClicked;

        var lblLocateGame = new TextBlock
        {
            Name = "lbl_LocateGame",
            Text = "Locate the game",
            FontSize = 13D,
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            Cursor = new Cursor(StandardCursorType.Hand),
            VerticalAlignment = VerticalAlignment.Center
        };
        lblLocateGame.PointerPressed += LocateTheGame;

        var bottomItems = new StackPanel
        {
            Name = "Bottom_Items",
            VerticalAlignment = VerticalAlignment.Bottom,
            Spacing = 6D,
            Children =
            {
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Children =
                    {
                        new TextBlock
                        {
                            Name = "serverStatusText",
                            [!TextBlock.TextProperty] = new Binding("ServerStatusText"),
                            FontSize = 11D,
                            FontWeight = FontWeight.Bold,
                            [!TextBlock.ForegroundProperty] = new Binding("ServerStatusTextForeground"),
                            VerticalAlignment = VerticalAlignment.Center,
                            [!Visual.IsVisibleProperty] = new Binding("ServerStatusTextVisible")
                        },
                        new TextBlock
                        {
                            Name = "lbl_EnvironmentTitle",
                            Text = "ENVIRONMENT",
                            FontSize = 11D,
                            Foreground = new ImmutableSolidColorBrush(0xFFDBDBDB),
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(8, 0, 0, 0)
                        }
                    }
                },
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                    Children = { environmentDropdown, buttonRegionAndServer }
                },
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children =
                    {
                        new Button
                        {
                            Name = "playButton",
                            [Grid.ColumnProperty] = 0,
                            Height = 60D,
                            CornerRadius = new CornerRadius(6, 6, 6, 6),
                            [!TemplatedControl.BackgroundProperty] = new Binding("PlayButtonBackground"),
                            BorderThickness = new Thickness(0, 0, 0, 0),
                            [!Button.CommandProperty] = new Binding("PlayButtonCommand"),
                            Content = new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        Name = "playButtonLoadingIcon",
                                        Text = "↻",
                                        FontSize = 20D,
                                        Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                                        Margin = new Thickness(0, 0, 6, 0),
                                        [!Visual.IsVisibleProperty] = new Binding("PlayButtonLoadingIconVisible")
                                    },
                                    new TextBlock
                                    {
                                        Name = "playButtonText",
                                        [!TextBlock.TextProperty] = new Binding("PlayButtonText"),
                                        FontSize = 20D,
                                        FontWeight = FontWeight.Bold,
                                        Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                                        [!Visual.IsVisibleProperty] = new Binding("PlayButtonVisible")
                                    },
                                    new TextBlock
                                    {
                                        Name = "playButtonImage",
                                        Text = "↗",
                                        FontSize = 18D,
                                        Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                                        Margin = new Thickness(8, 0, 0, 0),
                                        [!Visual.IsVisibleProperty] = new Binding("PlayButtonImageVisible")
                                    }
                                }
                            }
                        },
                        new GameSettingsDropdown
                        {
                            Name = "gameSettingsDropdownButton",
                            [Grid.ColumnProperty] = 1,
                            Width = 50D,
                            [!Visual.IsVisibleProperty] = new Binding("GameSettingsDropdownButtonVisible")
                        }
                    }
                },
                new TextBlock
                {
                    Name = "regionVersionText",
                    [!TextBlock.TextProperty] = new Binding("RegionVersionText"),
                    FontSize = 13D,
                    Foreground = new ImmutableSolidColorBrush(0xFFAFAFAF),
                    TextAlignment = TextAlignment.Center,
                    [!Visual.IsVisibleProperty] = new Binding("RegionVersionTextVisible")
                },
                new StackPanel
                {
                    Name = "AlreadyInstalledContent",
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Spacing = 6D,
                    [!Visual.IsVisibleProperty] = new Binding("AlreadyInstalledContentVisible"),
                    Children =
                    {
                        new TextBlock
                        {
                            Name = "lbl_AlreadyInstalled",
                            Text = "Already installed?",
                            FontSize = 13D,
                            Foreground = new ImmutableSolidColorBrush(0xFFAFAFAF),
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        lblLocateGame
                    }
                }
            }
        };

        var leftPanel = new StackPanel
        {
            Name = "Left_Panel",
            [Grid.ColumnProperty] = 0,
            Margin = new Thickness(20, 0, 20, 20),
            VerticalAlignment = VerticalAlignment.Stretch,
            Spacing = 4D,
            Children =
            {
                new Image
                {
                    Name = "Logo",
                    Stretch = Stretch.Uniform,
                    Height = 150D,
                    HorizontalAlignment = HorizontalAlignment.Left
                },
                lblWebpage,
                lblPatchNotes,
                contentProgress,
                bottomItems
            }
        };

        // Patch notes and news: right panel
        var alertMenu = new Border
        {
            Name = "Alert_Menu",
            CornerRadius = new CornerRadius(10, 10, 10, 10),
            Background = new ImmutableSolidColorBrush(0xFFE0B400),
            Padding = new Thickness(12, 6, 12, 6),
            ClipToBounds = true,
            IsVisible = false,
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                Children =
                {
                    new Border
                    {
                        Name = "Alert_Icon",
                        [Grid.ColumnProperty] = 0,
                        CornerRadius = new CornerRadius(8, 8, 8, 8),
                        Width = 34D,
                        Background = new ImmutableSolidColorBrush(0xFFFFAF00),
                        Margin = new Thickness(0, 0, 10, 0),
                        Child = new TextBlock
                        {
                            Name = "Alert_Image",
                            Text = "⚠",
                            FontSize = 20D,
                            Foreground = new ImmutableSolidColorBrush(0xFF000000),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    },
                    new TextBlock
                    {
                        Name = "AlertNotification_Text",
                        [Grid.ColumnProperty] = 1,
                        Text = "",
                        FontSize = 14D,
                        FontWeight = FontWeight.Bold,
                        Foreground = new ImmutableSolidColorBrush(0xFF000000),
                        TextWrapping = TextWrapping.Wrap,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                }
            }
        };
        alertMenu.PointerPressed += Alert_Menu_Click;

        var rightPanel = new StackPanel
        {
            Name = "Right_Panel",
            [Grid.ColumnProperty] = 1,
            Margin = new Thickness(0, 0, 58, 0),
            Spacing = 10D,
            Children =
            {
                alertMenu,
                new StackPanel
                {
                    Name = "News_Content",
                    Spacing = 0D,
                    Children =
                    {
                        new NewsSlideshowControl
                        {
                            Name = "NewsSlideshow"
                        },
                        new ScrollViewer
                        {
                            Height = 240D,
                            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                            Content = new WrapPanel
                            {
                                Name = "Content_Inferior",
                                Orientation = Orientation.Horizontal,
                                ItemWidth = 389D,
                                ItemHeight = 240D,
                                HorizontalAlignment = HorizontalAlignment.Center
                            }
                        }
                    }
                }
            }
        };

        var patchAndNewsContent = new Grid
        {
            Name = "Patch_and_News_Content",
            Margin = new Thickness(0, 129, 0, 0),
            Children =
            {
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("310,*"),
                    Children = { leftPanel, rightPanel }
                },
                new ScrollViewer
                {
                    Name = "LoadingContent_ScrollViewer",
                    IsVisible = false,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                    Content = new StackPanel
                    {
                        Name = "Loading_StackPanel",
                        Spacing = 10D,
                        Margin = new Thickness(0, 10, 0, 0),
                        Children =
                        {
                            new Border
                            {
                                Name = "Loading_Content_1",
                                Height = 290D,
                                CornerRadius = new CornerRadius(10, 10, 10, 10),
                                Background = new ImmutableSolidColorBrush(0x3FFFFFFF)
                            },
                            new Border
                            {
                                Name = "Loading_Content_2",
                                Height = 160D,
                                CornerRadius = new CornerRadius(10, 10, 10, 10),
                                Background = new ImmutableSolidColorBrush(0x3FFFFFFF)
                            }
                        }
                    }
                }
            }
        };

        // Game library
        var gameLibraryContent = new StackPanel
        {
            Name = "Game_Library_Content",
            Margin = new Thickness(40, 140, 58, 10),
            Spacing = 10D,
            Children =
            {
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                    Children =
                    {
                        new StackPanel
                        {
                            Name = "LeftSide",
                            [Grid.ColumnProperty] = 0,
                            Width = 240D,
                            Spacing = 4D,
                            Children =
                            {
                                new ListElementControl
                                {
                                    Name = "ListElement_AllGames",
                                    Category = Category.AllGames,
                                    LabelContent = "All games",
                                    IsSelected = true,
                                    Count = "0"
                                },
                                new ListElementControl
                                {
                                    Name = "ListElement_FreeToPlay",
                                    Category = Category.FreeToPlay,
                                    LabelContent = "Free to play",
                                    IsSelected = false,
                                    Count = "0"
                                },
                                new ListElementControl
                                {
                                    Name = "ListElement_Multiplayer",
                                    Category = Category.Multiplayer,
                                    LabelContent = "Multiplayer",
                                    IsSelected = false,
                                    Count = "0"
                                },
                                new ListElementControl
                                {
                                    Name = "ListElement_MacOS",
                                    Category = Category.MacOS,
                                    LabelContent = "MacOS",
                                    IsSelected = false,
                                    Count = "0"
                                },
                                new ListElementControl
                                {
                                    Name = "ListElement_Mobile",
                                    Category = Category.Mobile,
                                    LabelContent = "Mobile",
                                    IsSelected = false,
                                    Count = "0"
                                },
                                new Rectangle
                                {
                                    Height = 1D,
                                    Fill = new ImmutableSolidColorBrush(0xFF585858),
                                    Margin = new Thickness(6, 4, 6, 4)
                                },
                                new ListElementControl
                                {
                                    Name = "ListElement_Installed",
                                    Category = Category.Installed,
                                    LabelContent = "Installed",
                                    IsSelected = false,
                                    Count = "0"
                                },
                                new ListElementControl
                                {
                                    Name = "ListElement_Favorites",
                                    Category = Category.Favorites,
                                    LabelContent = "Favorites",
                                    IsSelected = false,
                                    Count = "0"
                                }
                            }
                        },
                        new Grid
                        {
                            [Grid.ColumnProperty] = 1,
                            Children =
                            {
                                new StackPanel
                                {
                                    Name = "RightSide",
                                    Spacing = 8D,
                                    Children =
                                    {
                                        new Grid
                                        {
                                            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                                            Children =
                                            {
                                                new TextBlock
                                                {
                                                    Name = "lbl_CurrentCategory",
                                                    Text = "All games",
                                                    FontSize = 20D,
                                                    FontWeight = FontWeight.Bold,
                                                    Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                                                    VerticalAlignment = VerticalAlignment.Center,
                                                    Margin = new Thickness(0, 0, 10, 0)
                                                },
                                                new SearchBarControl
                                                {
                                                    Name = "SearchBar",
                                                    [Grid.ColumnProperty] = 1,
                                                    Width = 600D,
                                                    Height = 34D,
                                                    VerticalAlignment = VerticalAlignment.Center
                                                }
                                            }
                                        },
                                        new ScrollViewer
                                        {
                                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                                            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                                            Height = 677D,
                                            Content = new WrapPanel
                                            {
                                                Name = "GamesCovers_List",
                                                Orientation = Orientation.Horizontal
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        };

        // Refresh
        var buttonRefreshAllCopy = new Button
        {
            Name = "Button_RefreshAll_Copy",
            Content = "↻",
            Width = 28D,
            Height = 28D,
            CornerRadius = new CornerRadius(14, 14, 14, 14),
            Background = new ImmutableSolidColorBrush(0x33FFFFFF),
            BorderThickness = new Thickness(0, 0, 0, 0),
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            FontSize = 16D,
            Margin = new Thickness(1565, 65, 10, 0),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top
        };
        buttonRefreshAllCopy.Click += Button_RefreshAll_Click;

        var buttonRefreshAll = new Button
        {
            Name = "Button_RefreshAll",
            Content = "↻  Refresh",
            Width = 250D,
            Height = 44D,
            CornerRadius = new CornerRadius(6, 6, 6, 6),
            Background = new ImmutableSolidColorBrush(0xFF0085FF),
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            FontSize = 16D,
            BorderThickness = new Thickness(0, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        buttonRefreshAll.Click += Button_RefreshAll_Click;

        var refreshAllContainer = new Grid
        {
            Name = "RefreshAll_Container",
            IsVisible = false,
            Background = new ImmutableSolidColorBrush(0xAA000000),
            Children =
            {
                new StackPanel
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Spacing = 12D,
                    Children =
                    {
                        new TextBlock
                        {
                            Name = "ReloadAll_ErrorLabel",
                            Text = "An error has been occurred loading news",
                            FontSize = 22D,
                            FontWeight = FontWeight.Bold,
                            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                            HorizontalAlignment = HorizontalAlignment.Center
                        },
                        buttonRefreshAll,
                        new TextBlock
                        {
                            Name = "RefreshAll_lbl_Reload",
                            Text = "Refresh",
                            IsVisible = false
                        }
                    }
                }
            }
        };

        base.Content = new Panel
        {
            Children =
            {
                new Viewbox
                {
                    Name = "ViewBox",
                    Stretch = Stretch.Fill,
                    Child = new Grid
                    {
                        Name = "Content",
                        Width = 1600D,
                        Height = 900D,
                        Background = new ImmutableSolidColorBrush(0xF2000000),
                        Children =
                        {
                            new Grid
                            {
                                Name = "Blur",
                                Children =
                                {
                                    new Border
                                    {
                                        Name = "Background_Blur",
                                        Background = new RadialGradientBrush
                                        {
                                            Center = new RelativePoint(0, 1.0, RelativeUnit.Relative),
                                            GradientOrigin = new RelativePoint(0.125, 0.05, RelativeUnit.Relative),
                                            Radius = 0.7,
                                            GradientStops =
                                            {
                                                new GradientStop
                                                {
                                                    Color = Color.FromUInt32(0xFF000000),
                                                    Offset = 0D
                                                },
                                                new GradientStop
                                                {
                                                    Color = Color.FromUInt32(0x0E02A2D8),
                                                    Offset = 0D
                                                },
                                                new GradientStop
                                                {
                                                    Color = Color.FromUInt32(0x1B02A2D8),
                                                    Offset = 0.35
                                                },
                                                new GradientStop
                                                {
                                                    Color = Color.FromUInt32(0x0002A2D8),
                                                    Offset = 1.0
                                                }
                                            }
                                        }
                                    }
                                }
                            },
                            new Image
                            {
                                Name = "Icon_Blur",
                                Stretch = Stretch.Uniform,
                                Opacity = 0.15,
                                Margin = new Thickness(42, 60, 0, 532),
                                HorizontalAlignment = HorizontalAlignment.Left,
                                IsVisible = false
                            },
                            topside,
                            menuGamesSelection,
                            patchAndNewsContent,
                            gameLibraryContent,
                            buttonRefreshAllCopy,
                            new TextBlock
                            {
                                Name = "lbl_LauncherVersion",
                                [!TextBlock.TextProperty] = new Binding("LauncherVersionText"),
                                FontSize = 13D,
                                Foreground = new ImmutableSolidColorBrush(0xFFAFAFAF),
                                TextAlignment = TextAlignment.Right,
                                HorizontalAlignment = HorizontalAlignment.Right,
                                VerticalAlignment = VerticalAlignment.Bottom,
                                Margin = new Thickness(0, 0, 10, 8)
                            },
                            refreshAllContainer
                        }
                    }
                }
            }
        };

        var nameScope = new NameScope();
        foreach (var element in this.GetLogicalDescendants().OfType<StyledElement>())
        {
            if (element.Name != null)
            {
                nameScope.Register(element.Name, element);
            }
        }
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
        InitializeComponent(loadXaml: false);
    }
}
