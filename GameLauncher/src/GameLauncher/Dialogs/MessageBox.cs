using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace GameLauncher.Dialogs;

public enum MsgBoxButton
{
    OK
}

public enum MsgBoxIcon
{
    None,
    Warning,
    Error
}

public class MessageBox : Window
{
    public TextBlock Text { get; }

    private MessageBox(string text, string title, MsgBoxIcon icon)
    {
        Width = 420;
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Title = title;

        StackPanel root = new() { Margin = new Thickness(22), Spacing = 14 };
        if (icon != MsgBoxIcon.None)
        {
            root.Children.Add(new TextBlock
            {
                Text = icon == MsgBoxIcon.Error ? "⛔" : "⚠",
                FontSize = 30,
                Foreground = Brushes.OrangeRed,
                HorizontalAlignment = HorizontalAlignment.Center
            });
        }

        Text = new TextBlock
        {
            Text = text,
            FontSize = 14,
            Foreground = Brushes.White,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center
        };
        root.Children.Add(Text);

        Button ok = new()
        {
            Content = "OK",
            Width = 110,
            Height = 34,
            HorizontalAlignment = HorizontalAlignment.Center,
            Background = new SolidColorBrush(Color.Parse("#FF0085FF")),
            Foreground = Brushes.White
        };
        ok.Click += (_, _) => Close();
        root.Children.Add(ok);

        Content = root;
    }

    public static Task ShowAsync(Window owner, string text, string title, MsgBoxButton button = MsgBoxButton.OK, MsgBoxIcon icon = MsgBoxIcon.None)
    {
        MessageBox box = new(text, title, icon);
        if (owner != null && owner.IsVisible)
        {
            return box.ShowDialog(owner);
        }
        box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        TaskCompletionSource closed = new();
        box.Closed += (_, _) => closed.TrySetResult();
        box.Show();
        return closed.Task;
    }
}
