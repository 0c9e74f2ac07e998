using System;
using System.Collections.Generic;
using System.IO;
using GameLauncher.Models.Patcher;
using Newtonsoft.Json;

namespace GameLauncher.Models.Game
{
    public class GameInfo
    {
        public int Id;
        public string DisplayTitle = "";
        public string Subtitle = "";
        public string RootName = "";
        public string ExecutableName = "";
        public bool Show = true;
        public string CoverURL = "";
        public string IconURL = "";
        public string LogoURL = "";
        public string ColorHEX = "";
        public string DefaultLaunchArgs = "";
        public bool LinkOnly;
        public bool? IsMultiplayer;
        public bool? IsMobile;
        public bool? IsWindows;
        public bool? IsMacOS;
        public bool? IsFreeToPlay;

        public bool IsInstalled;
        public DateTime? InstallDate;
        public DateTime? LastPlayedDate;
        public string InstallPath = "";
        public bool AutomaticUpdates = true;
        public string DefaultLanguage = "";
        public bool IsFavorite;
        public bool UseAdditionalLaunchArgs;
        public string AdditionalLaunchArgs = "";

        // Where the game goes when it is installed at the default location.
        [JsonIgnore]
        public string DefaultInstallPath => Path.Combine(PatcherFunctions.launcherDirectory, LauncherConfig.MAINAPP_SUBDIRECTORY, RootName ?? "", PatcherFunctions.CurrentSelectedEnvironment);
    }

    public class GameList
    {
        public List<GameInfo> Games;
    }
}
