/*
 * Holds launcher-wide options as public static mutable fields with default values, so any code can
 * read or reassign them at runtime; nothing in this class loads or saves them.
 */
using Avalonia.Controls;

namespace GameLauncher.Models.Patcher
{
    public static class LauncherConfig
    {
        public static string HOST_URL = "https://launcher.example/";
        public static string MAINAPP_SUBDIRECTORY = "Apps";
        public static bool EnableBetaEnvironment = false;
        public static bool ShowServerStatus = true;
        public static bool VerifyFilesAtLauncherStart = true;
        public static bool VerifyFilesAtAppStart = false;
        public static string GlobalCustomLaunchArguments = "";
        public static bool AllowMultiplesInstances = false;
        public static int CheckForUpdatesInterval = 60;
        public static bool PlaySlideShowOnStart = true;
        public static int SlideShowInterval = 12;
    }
}
