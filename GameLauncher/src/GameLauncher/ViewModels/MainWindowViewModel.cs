/*
 * Holds the bindable state of the launcher's main window. Each [ObservableProperty] field becomes
 * a generated public property that raises PropertyChanged, and most text, bar and button values
 * come with a bool that controls their visibility. The constructor sets the start state: the Play
 * button shows but is disabled, and the other flagged elements are hidden. Other code later
 * switches these on and gives the button its action through PlayButtonChangeCommand.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace GameLauncher.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
    [ObservableProperty] private float singleProcessProgressBar;

    [ObservableProperty] private bool singleProcessProgressBarVisible;

    [ObservableProperty] private float overallProgressBar;

    [ObservableProperty] private bool overallProgressBarVisible;

    [ObservableProperty] private string overallProgressText = "";

    [ObservableProperty] private bool overallProgressTextVisible;

    [ObservableProperty] private string progressTextDetail = "";

    [ObservableProperty] private bool progressTextDetailVisible;

    [ObservableProperty] private string statusText = "";

    [ObservableProperty] private bool statusTextVisible;

    [ObservableProperty] private string filesDownloadedCount = "";

    [ObservableProperty] private bool filesDownloadedCountVisible;

    [ObservableProperty] private string filesProcessedCount = "";

    [ObservableProperty] private bool filesProcessedCountVisible;

    [ObservableProperty] private string playButtonText = "";

    [ObservableProperty] private bool playButtonVisible;

    [ObservableProperty] private bool playButtonEnabled;

    /// <summary>
    /// The constructor replaces this transparent brush with a solid colour, so the initializer only
    /// matters before the constructor body runs.
    /// </summary>
    [ObservableProperty] private IBrush playButtonBackground = new SolidColorBrush(Colors.Transparent);

    [ObservableProperty] private bool playButtonLoadingIconVisible;

    [ObservableProperty] private bool playButtonImageVisible;

    [ObservableProperty] private string regionVersionText = "";

    [ObservableProperty] private bool regionVersionTextVisible;

    [ObservableProperty] private bool gameSettingsDropdownButtonVisible;

    [ObservableProperty] private bool alreadyInstalledContentVisible;

    [ObservableProperty] private string serverStatusText = "";

    [ObservableProperty] private bool serverStatusTextVisible;

    /// <summary>
    /// The brush is kept apart from ServerStatusText, so text and colour can be changed separately.
    /// </summary>
    [ObservableProperty] private IBrush serverStatusTextForeground = new SolidColorBrush(Colors.Lime);

    [ObservableProperty] private string launcherVersionText = "";

    /// <summary>
    /// This is a plain auto-property, not a generated one, so setting it raises no change notice by
    /// itself.
    /// </summary>
    public RelayCommand? PlayButtonCommand { get; private set; }

    public MainWindowViewModel()
    {
        // Assigning through the generated properties, not the fields, makes each assignment raise
        // PropertyChanged where the value differs.
        SingleProcessProgressBar = 0;
        SingleProcessProgressBarVisible = false;

        OverallProgressBar = 0;
        OverallProgressBarVisible = false;

        OverallProgressText = "";
        OverallProgressTextVisible = false;

        ProgressTextDetail = "";
        ProgressTextDetailVisible = false;

        StatusText = "";
        StatusTextVisible = false;

        FilesDownloadedCount = "";
        FilesDownloadedCountVisible = false;

        FilesProcessedCount = "";
        FilesProcessedCountVisible = false;

        PlayButtonCommand = null;
        PlayButtonText = "Play";
        PlayButtonVisible = true;
        // The button stays disabled until other code sets PlayButtonEnabled, because a
        // RelayCommand built without a can-execute check never disables it.
        PlayButtonEnabled = false;
        PlayButtonBackground = new SolidColorBrush(Color.FromRgb(0x00, 0xC2, 0xCB));
        PlayButtonLoadingIconVisible = false;
        PlayButtonImageVisible = false;

        // This text stays hidden until RegionVersionTextVisible is set true.
        RegionVersionText = "Region: America | Version: 1.0.0";
        RegionVersionTextVisible = false;

        GameSettingsDropdownButtonVisible = false;

        AlreadyInstalledContentVisible = false;

        ServerStatusText = "Online";
        ServerStatusTextVisible = false;
        ServerStatusTextForeground = new SolidColorBrush(Colors.Lime);
        LauncherVersionText = "Launcher Version";
    }

    public void PlayButtonChangeCommand(Action newAction)
    {
        // Each call swaps in a new command and drops the previous action.
        PlayButtonCommand = new RelayCommand(newAction);
        // This notice is needed because the property does not raise it itself; without it, the
        // bound button would keep running the old command.
        OnPropertyChanged(nameof(PlayButtonCommand));
    }
}
