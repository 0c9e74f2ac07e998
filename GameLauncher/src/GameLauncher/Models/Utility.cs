using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Avalonia.Styling;

namespace GameLauncher.Models
{
    public static class Utility
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        // The launcher's main window, through the desktop lifetime.
        public static MainWindow MainWindow => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;

        // Opens an address or a folder with the desktop's own handler.
        public static void OpenURL(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                else
                {
                    Process.Start(new ProcessStartInfo(OperatingSystem.IsMacOS() ? "open" : "xdg-open") { ArgumentList = { url }, UseShellExecute = false });
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("Could not open " + url + ": " + e.Message);
            }
        }

        // The text at url, or null when it could not be had after the given tries.
        public static async Task<string> DownloadTextFileAsync(string url, int retries)
        {
            for (int attempt = 0; attempt < Math.Max(1, retries); attempt++)
            {
                try
                {
                    return await http.GetStringAsync(url);
                }
                catch (Exception e)
                {
                    if (e is InvalidOperationException || e is UriFormatException)
                    {
                        return null;
                    }
                    else if (!(e is HttpRequestException || e is TaskCanceledException))
                    {
                        throw;
                    }
                }
            }
            return null;
        }

        public static async Task<Bitmap> DownloadImageAsync(string url)
        {
            try
            {
                byte[] data = await http.GetByteArrayAsync(url);
                return new Bitmap(new MemoryStream(data));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void CreateOpacityAnimation(Visual control, double from, double to, double seconds)
        {
            control.Opacity = to;
            new Animation
            {
                Duration = TimeSpan.FromSeconds(seconds),
                Children =
                {
                    new KeyFrame { Cue = new Cue(0), Setters = { new Setter(Visual.OpacityProperty, from) } },
                    new KeyFrame { Cue = new Cue(1), Setters = { new Setter(Visual.OpacityProperty, to) } }
                }
            }.RunAsync(control);
        }

        public static void FadeIn(Avalonia.Controls.Control control, double seconds)
        {
            control.IsVisible = true;
            control.IsHitTestVisible = true;
            CreateOpacityAnimation(control, control.Opacity, 1, seconds);
        }

        // A faded-out panel stops taking clicks, since the game and library panels lie on each other.
        public static void FadeOut(Avalonia.Controls.Control control, double seconds)
        {
            control.IsHitTestVisible = false;
            CreateOpacityAnimation(control, control.Opacity, 0, seconds);
        }
    }
}
