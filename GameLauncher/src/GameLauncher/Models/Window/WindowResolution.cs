/*
 * Applies one of five fixed 16:9 window sizes to the main window and its ViewBox. The requested
 * index is first checked against the primary screen size. If it is unknown or too large, the
 * largest preset that fits is used instead, and that choice is saved through SettingsManager. The
 * saved setting changes even when no MainWindow is available to resize.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using System.Collections.Generic;
using System.Linq;

namespace GameLauncher.Models.Window
{
    public static class WindowResolution
    {
        public static void SetResolutionByIndex(int index)
        {
            var (screenWidth, screenHeight) = ScreenHelper.GetPrimaryScreenSize();

            var resolutions = new Dictionary<int, (int width, int height)>
            {
                { 0, (1024, 576) },   // Baja
                { 1, (1280, 720) },   // Media
                { 2, (1600, 900) },   // Alta
                { 3, (1920, 1080) },  // Full HD
                { 4, (2560, 1440) },  // Ultra
            };

            if (!resolutions.ContainsKey(index) || resolutions[index].width > screenWidth || resolutions[index].height > screenHeight)
            {
                index = resolutions
                    .Where(r => r.Value.width <= screenWidth && r.Value.height <= screenHeight)
                    .OrderByDescending(r => r.Value.width)
                    .ThenByDescending(r => r.Value.height)
                    .FirstOrDefault().Key;

                SettingsManager.Settings.CurrentResolution = index;
                SettingsManager.SaveSettings();
            }

            var lifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var mainWindow = lifetime?.MainWindow as MainWindow;

            if (mainWindow == null)
            {
                return;
            }

            var (width, height) = resolutions[index];

            mainWindow.Width = width;
            mainWindow.Height = height;

            mainWindow.ViewBox.Width = width;
            mainWindow.ViewBox.Height = height;
        }
    }
}
