/*
 * Builds a fixed-size settings dialog entirely in code. It fills its controls from
 * SettingsManager.Settings through RefreshSettings at the end of the constructor, and writes them
 * back when the window closes. Only the change-location button saves right away. The language,
 * launch action, resolution and default-install choices are committed in OnClosed, which saves and
 * then applies the resolution. A language change is also pushed to the main window's patcher
 * functions so the open UI can relabel itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using GameLauncher.Models;
using GameLauncher.Models.Patcher;
using GameLauncherCore;
using System;

namespace GameLauncher.Views;

public class SettingsWindow : Window
{
    /// <summary>
    /// Item order matters here: index 0 is en_US and index 1 is es_MX. RefreshSettings and OnClosed
    /// map by index, not by the items' Tag.
    /// </summary>
    private readonly ComboBox _language;
    private readonly ComboBox _onAppLaunch;
    private readonly ComboBox _windowSize;
    private readonly CheckBox _useDefaultInstall;
    private readonly TextBlock _locationPath;
    private readonly Button _changeLocation;

    public SettingsWindow()
    {
        Width = 700;
        Height = 520;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Title = Localization.Get(LocalizationID.Settings);

        StackPanel root = new() { Margin = new Thickness(20), Spacing = 12 };

        TextBlock title = new()
        {
            Text = Localization.Get(LocalizationID.Settings_LauncherSettings_LauncherSettingsTitle),
            FontSize = 24,
            FontWeight = Avalonia.Media.FontWeight.Bold,
            Foreground = Brushes.White
        };

        TextBlock languageIntro = new()
        {
            Text = Localization.Get(LocalizationID.Settings_LauncherSettings_UILanguage),
            FontSize = 15,
            Foreground = Brushes.White
        };

        _language = new()
        {
            Width = 220,
            Height = 32,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        _language.Items.Add(new ComboBoxItem
        {
            Content = "English (en_US)",
            Tag = "en_US"
        });
        _language.Items.Add(new ComboBoxItem
        {
            Content = "Español (es_MX)",
            Tag = "es_MX"
        });

        TextBlock launchAction = new()
        {
            Text = Localization.Get(LocalizationID.Settings_LauncherSettings_OnAppLaunch),
            FontSize = 15,
            Foreground = Brushes.White
        };

        _onAppLaunch = new()
        {
            Width = 220,
            Height = 32,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        // The selected index itself is stored as OnAppLaunchAction, so these three items must stay
        // in Open, Minimize, Close order.
        _onAppLaunch.Items.Add(Localization.Get(LocalizationID.Settings_LauncherSettingsOnAppLaunchDropdown_Open));
        _onAppLaunch.Items.Add(Localization.Get(LocalizationID.Settings_LauncherSettingsOnAppLaunchDropdown_Minimize));
        _onAppLaunch.Items.Add(Localization.Get(LocalizationID.Settings_LauncherSettingsOnAppLaunchDropdown_Close));

        TextBlock resolutionLbl = new()
        {
            Text = "Window resolution",
            FontSize = 15,
            Foreground = Brushes.White
        };

        _windowSize = new ComboBox
        {
            Width = 220,
            Height = 32,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        // The selected index is stored as CurrentResolution and passed to SetResolutionByIndex, so
        // these five entries must keep this order. RefreshSettings clamps the stored value to 0..4
        // to match them.
        _windowSize.Items.Add("1024 x 576");
        _windowSize.Items.Add("1280 x 720");
        _windowSize.Items.Add("1600 x 900");
        _windowSize.Items.Add("1920 x 1080");
        _windowSize.Items.Add("2560 x 1440");

        TextBlock locationHeader = new()
        {
            Text = Localization.Get(LocalizationID.Settings_DownloadsSettings_DownloadsSettingsTitle),
            FontSize = 17,
            FontWeight = Avalonia.Media.FontWeight.Bold,
            Foreground = Brushes.White,
            Margin = new Thickness(0, 10, 0, 0)
        };

        TextBlock locationDescription = new()
        {
            Text = Localization.Get(LocalizationID.Settings_DownloadsSettings_DefaultInstallLocation),
            FontSize = 15,
            Foreground = Brushes.White
        };

        // The label is a separate TextBlock beside the box, hence the empty Content. This initial
        // IsChecked is overwritten by RefreshSettings.
        _useDefaultInstall = new()
        {
            Content = "",
            IsChecked = true
        };

        StackPanel location = new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };

        location.Children.Add(_useDefaultInstall);
        location.Children.Add(new TextBlock
        {
            Text = Localization.Get(LocalizationID.Settings_DownloadsSettings_UseDefaultInstallLocation),
            Foreground = Brushes.White,
            VerticalAlignment = VerticalAlignment.Center
        });

        _locationPath = new TextBlock
        {
            FontSize = 13,
            Foreground = new SolidColorBrush(Avalonia.Media.Color.Parse("#FFAFAFAF")),
            TextWrapping = Avalonia.Media.TextWrapping.Wrap
        };

        _changeLocation = new Button()
        {
            Content = Localization.Get(LocalizationID.Settings_DownloadsSettings_ChangeLocation),
            Height = 30,
            Background = new SolidColorBrush(Avalonia.Media.Color.Parse("#FF0085FF")),
            Foreground = Brushes.White
        };

        // The picker opens at the currently shown path, and a cancelled or empty result changes
        // nothing. A chosen folder is saved immediately, but the default-install flag is not
        // touched here; OnClosed takes that from the checkbox.
        _changeLocation.Click += async (_, _) =>
        {
            string? folder = await ScreenHelper.PickFolderAsync(this, _locationPath.Text);
            if (!string.IsNullOrEmpty(folder))
            {
                SettingsManager.Settings.CustomInstallFolder = folder;
                _locationPath.Text = folder;
                SettingsManager.SaveSettings();
            }
        };

        Button closeButton = new()
        {
            Content = "Done",
            Width = 110,
            Height = 34,
            HorizontalAlignment = HorizontalAlignment.Right,
            Background = new SolidColorBrush(Avalonia.Media.Color.Parse("#FF0085FF")),
            Foreground = Brushes.White
        };

        closeButton.Click += (_, _) => Close();

        root.Children.Add(title);
        root.Children.Add(languageIntro);
        root.Children.Add(_language);
        root.Children.Add(launchAction);
        root.Children.Add(_onAppLaunch);
        root.Children.Add(resolutionLbl);
        root.Children.Add(_windowSize);
        root.Children.Add(locationHeader);
        root.Children.Add(locationDescription);
        root.Children.Add(location);
        root.Children.Add(_locationPath);
        root.Children.Add(_changeLocation);
        root.Children.Add(closeButton);

        Content = root;

        // Must run after every control above exists, since it writes to all of them.
        RefreshSettings();
    }

    public void RefreshSettings()
    {
        string lang = SettingsManager.Settings.Language;
        // Any stored value other than es_MX, including null or an unknown code, shows English.
        _language.SelectedIndex = (lang == "es_MX") ? 1 : 0;
        // Out-of-range values are pulled to the nearest item: for example, a stored 7 shows Close
        // (2) and -1 shows Open (0).
        _onAppLaunch.SelectedIndex = Math.Clamp(SettingsManager.Settings.OnAppLaunchAction, 0, 2);
        _windowSize.SelectedIndex = Math.Clamp(SettingsManager.Settings.CurrentResolution, 0, 4);
        _useDefaultInstall.IsChecked = SettingsManager.Settings.UseDefaultInstallLocation;

        if (SettingsManager.Settings.UseDefaultInstallLocation)
        {
            // The default path is display only: the current working directory joined with the main
            // app subdirectory. It is never copied into CustomInstallFolder.
            _locationPath.Text = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), LauncherConfig.MAINAPP_SUBDIRECTORY);
        }
        else
        {
            _locationPath.Text = SettingsManager.Settings.CustomInstallFolder;
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        // A SelectedIndex of -1 (nothing selected) leaves the language as it was.
        if (_language.SelectedIndex == 1)
        {
            ChangeUILanguage("es_MX");
        }
        else if (_language.SelectedIndex == 0)
        {
            ChangeUILanguage("en_US");
        }

        // Math.Max turns an empty selection (-1) into 0, so the action falls back to Open.
        SettingsManager.Settings.OnAppLaunchAction = Math.Max(0, _onAppLaunch.SelectedIndex);
        SettingsManager.Settings.UseDefaultInstallLocation = _useDefaultInstall.IsChecked ?? false;

        // When the default location is in use, the shown default path is not saved, so an earlier
        // custom folder stays stored for when the box is unchecked again.
        if (!string.IsNullOrEmpty(_locationPath.Text) && !SettingsManager.Settings.UseDefaultInstallLocation)
        {
            SettingsManager.Settings.CustomInstallFolder = _locationPath.Text;
        }

        // With no selection the old CurrentResolution is kept. The line below then simply
        // reapplies it.
        if (_windowSize.SelectedIndex >= 0)
        {
            SettingsManager.Settings.CurrentResolution = _windowSize.SelectedIndex;
        }

        SettingsManager.SaveSettings();
        Models.Window.WindowResolution.SetResolutionByIndex(SettingsManager.Settings.CurrentResolution);
    }

    private void ChangeUILanguage(string language)
    {
        Localization.SetLanguage(language);
        SettingsManager.Settings.Language = language;

        // The patcher UI is only refreshed under a desktop lifetime whose main window is a
        // MainWindow. Otherwise only Localization and the stored setting change.
        if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
            && desktop.MainWindow is MainWindow main)
        {
            main.patcherFunctions.RefreshUILanguage();
        }
    }
}
