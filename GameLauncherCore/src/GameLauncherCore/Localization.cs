namespace GameLauncherCore
{
    // The texts of LocalizationTranslations, by name.
    public enum LocalizationID
    {
        MainUI_TopOptions_MyAccount,
        MainUI_TopOptions_Forum,
        MainUI_Library_Topside_AllGames,
        MainUI_Library_Topside_Favorites,
        MainUI_Library_AllGames,
        MainUI_Library_FreeToPlay,
        MainUI_Library_Multiplayer,
        MainUI_Library_MacOS,
        MainUI_Library_Mobile,
        MainUI_Library_Installed,
        MainUI_Library_Favorites,
        SearchBar_Placeholder,
        MainUI_MainButtonState_Play,
        MainUI_MainButtonState_Retry,
        MainUI_MainButtonState_DownloadingUpdate,
        MainUI_MainButtonState_Downloading,
        MainUI_MainButtonState_Patching,
        MainUI_MainButtonState_Checking,
        MainUI_MainButtonState_CheckingForUpdates,
        MainUI_MainButtonState_Verifying,
        MainUI_MainButtonState_VerifyingFiles,
        MainUI_MainButtonState_ReadyToUpdate,
        MainUI_MainButtonState_Install,
        MainUI_MainButtonState_IsLinkOnly,
        MainUI_RegionVersion,
        MainUI_Version,
        MainUI_Links_Webpage,
        MainUI_Links_PatchNotes,
        MainUI_EnvironmentTitle,
        MainUI_NoNewsAtTheMoment,
        ErrorAtGetNews,
        Refresh,
        Settings,
        Settings_MainOptions_Launcher,
        Settings_MainOptions_Downloads,
        Settings_MainOptions_About,
        Settings_LauncherSettings_LauncherSettingsTitle,
        Settings_LauncherSettings_UILanguage,
        Settings_LauncherSettings_OnAppLaunch,
        Settings_LauncherSettingsOnAppLaunchDropdown_Open,
        Settings_LauncherSettingsOnAppLaunchDropdown_Minimize,
        Settings_LauncherSettingsOnAppLaunchDropdown_Close,
        Settings_DownloadsSettings_DownloadsSettingsTitle,
        Settings_DownloadsSettings_DefaultInstallLocation,
        Settings_DownloadsSettings_CustomInstallLocation,
        Settings_DownloadsSettings_UseDefaultInstallLocation,
        Settings_DownloadsSettings_ChangeLocation,
        Settings_About_AboutSettingsTitle,
        Settings_About_GetGameLauncher,
        TERMS_OF_SERVICE,
        PRIVACY_POLICY,
        GameSettingsDropdown_Repair,
        GameSettingsDropdown_ShowInExplorer,
        GameSettingsDropdown_GameSettings,
        GameSettingsDropdown_LauncherSettings,
        GameSettingsDropdown_Uninstall,
        GameSettings_InstallLocation,
        GameSettings_EnableAutomaticUpdates,
        GameSettings_UseAdditionalLaunchParameters,
        GameSettings_Installed,
        Uninstall_UninstallText,
        Uninstall_Yes,
        Uninstall_No,
        CalculatingFilesToDownload,
        CalculatingFilesToUpdate,
        CalculatingRequiredFreeDiskSpace,
        CheckingAvailablePatchMethods,
        CheckingForUpdates,
        CheckingFreeDiskSpace,
        CleaningCache,
        DownloadingFiles,
        E_InsufficientSpaceXNeededInY,
        GettingVersionInfo,
        InitializingDownload,
        InitializingIncrementalPatch,
        InitializingInstallerPatch,
        InitializingRepairPatch,
        StartingIncrementalPatch,
        StartingInstallerPatch,
        StartingPatching,
        StartingRepairPatch,
        UpdatingX,
        DownloadingXProgressInfo,
        E_XDoesNotExist,
        E_LaunchBlockedByAppControl,
        MainUI_FilesDownloaded,
        MainUI_FilesProcessed,
        cancelling,
        waiting_for_the_current_file_to_finish
    }

    public static class Localization
    {
        private const string FallbackLanguage = "en_US";

        public static string CurrentLanguage { get; private set; } = FallbackLanguage;

        public static void SetLanguage(string code)
        {
            CurrentLanguage = LocalizationTranslations.SupportedLanguages.Any(language => language.Key == code) ? code : FallbackLanguage;
        }

        // The text of the current language, else of another of the same language (es_MX reads es_ES), else en_US;
        // formatted with args.
        public static string Get(LocalizationID id, params object[] args)
        {
            string text = Find(id);
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        private static string Find(LocalizationID id)
        {
            foreach (string language in new[] { CurrentLanguage, CurrentLanguage.Substring(0, 3), FallbackLanguage })
                foreach (var texts in LocalizationTranslations.Languages)
                    if (texts.Key.StartsWith(language) && texts.Value.TryGetValue(id, out string text))
                        return text;
            return id.ToString();
        }
    }
}
