/*
 * Shows a confirmation dialog before a game is uninstalled, with a warning sign and localized text
 * that includes the game's display title. The answer is reported through Confirmed, which becomes
 * true only when the uninstall button is clicked. Cancelling or closing the window any other way
 * leaves it false, so a caller reads Confirmed after the window has closed.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using GameLauncher.Models.Game;
using GameLauncherCore;

namespace GameLauncher.Views;

public class UninstallWindow : Window
{
    public bool Confirmed { get; private set; }
    public GameInfo gameInfo;

    /// <summary>
    /// The ref parameter is only read: the field takes what it holds at construction, so later
    /// reassignment of the caller's variable is not seen.
    /// </summary>
    public UninstallWindow(ref GameInfo gameInfo)
    {
        this.gameInfo = gameInfo;

        Width = 460;
        Height = 220;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Title = "Uninstall";

        StackPanel root = new() { Margin = new Avalonia.Thickness(22), Spacing = 14 };

        TextBlock warning = new()
        {
            Text = "⚠",
            FontSize = 30,
            Foreground = Brushes.OrangeRed,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
        };

        root.Children.Add(warning);

        TextBlock confirmationText = new()
        {
            Text = Localization.Get(LocalizationID.Uninstall_UninstallText, gameInfo.DisplayTitle),
            FontSize = 14,
            Foreground = Brushes.White,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            TextAlignment = Avalonia.Media.TextAlignment.Center
        };

        root.Children.Add(confirmationText);

        StackPanel row = new()
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
            Spacing = 10
        };

        Button cancel = new()
        {
            Content = Localization.Get(LocalizationID.Uninstall_No),
            Width = 120,
            Height = 36,
            Background = new SolidColorBrush(Avalonia.Media.Color.FromArgb(60, 255, 255, 255)),
            Foreground = Brushes.White
        };

        cancel.Click += (_, _) => Close();

        Button uninstall = new()
        {
            Content = Localization.Get(LocalizationID.Uninstall_Yes),
            Width = 160,
            Height = 36,
            Background = new SolidColorBrush(Avalonia.Media.Color.Parse("#FFB00000")),
            Foreground = Brushes.White
        };

        uninstall.Click += (_, _) =>
        {
            // Set before Close so the flag is already true when close handlers run.
            Confirmed = true;
            Close();
        };

        row.Children.Add(cancel);
        row.Children.Add(uninstall);

        root.Children.Add(row);

        Content = root;
    }
}
