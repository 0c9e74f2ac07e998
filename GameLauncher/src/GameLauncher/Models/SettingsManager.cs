using System;
using System.Collections.Generic;
using System.IO;
using GameLauncher.Models.Game;
using GameLauncherCore;
using Newtonsoft.Json;

namespace GameLauncher.Models
{
    public class LauncherSettings
    {
        public int CurrentResolution = 2;
        public string Language = "en_US";
        public int OnAppLaunchAction;
        public int LastSelectedGameId;
        public bool UseDefaultInstallLocation = true;
        public string CustomInstallFolder = "";
    }

    public static class SettingsManager
    {
        private static LauncherSettings settings;

        private static string SettingsPath => Path.Combine(LauncherStorage.SettingsDirectory, "settings.json");
        private static string GamesPath => Path.Combine(LauncherStorage.SettingsDirectory, "games.json");

        public static LauncherSettings Settings
        {
            get
            {
                if (settings == null)
                {
                    settings = Read<LauncherSettings>(SettingsPath) ?? new LauncherSettings();
                }
                return settings;
            }
        }

        public static void SaveSettings() => Write(SettingsPath, Settings);

        public static List<GameInfo> LoadGamesInfo() => Read<List<GameInfo>>(GamesPath);

        public static void SaveGamesInfo(List<GameInfo> games) => Write(GamesPath, games);

        private static T Read<T>(string path) where T : class
        {
            try
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void Write(string path, object value)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
