using System;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;

namespace GameLauncher.Models
{
    public static class ScreenHelper
    {
        // The primary screen's size in pixels; unbounded while no window can tell it.
        public static (int width, int height) GetPrimaryScreenSize()
        {
            var screen = Utility.MainWindow?.Screens.Primary;
            return screen == null ? (int.MaxValue, int.MaxValue) : (screen.Bounds.Width, screen.Bounds.Height);
        }

        // The system's folder picker; the chosen folder's path, or null when cancelled or when the typed folder does not exist.
        public static async Task<string> PickFolderAsync(Avalonia.Controls.Window window, string start)
        {
            var options = new FolderPickerOpenOptions { AllowMultiple = false };
            if (!string.IsNullOrEmpty(start))
            {
                options.SuggestedStartLocation = await window.StorageProvider.TryGetFolderFromPathAsync(start);
            }
            try
            {
                var folders = await window.StorageProvider.OpenFolderPickerAsync(options);
                return folders.Count > 0 ? folders[0].TryGetLocalPath() : null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
