/*
 * Drives the launcher's update and play cycle and keeps the main window's controls in step with
 * it. InitializeLauncher builds a GameLauncherPatcher and one PatcherAsyncListener whose events
 * update the view model through RunOnMainThread. Its OnFinish event routes to
 * CheckForUpdatesFinished or PatchFinished. These chain the next step: launcher check, launcher
 * patch, main-app check, main-app patch, then an optional launch. SetLauncherStatus maps each
 * LauncherStatus to button text, colour and click command, so the same button plays, retries,
 * installs or cancels. The static URL and directory fields are shared process-wide. The instance
 * fields isPatchingLauncher and playAfterPatch carry state from one patcher run into the next.
 */
using GameLauncherCore;
using GameLauncher.Dialogs;
using GameLauncher.Models.Game;
using System.Runtime.InteropServices;
using OperatingSystem = System.OperatingSystem;
using System.IO;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text.Json;
using System.Threading;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Media.Imaging;
using System.Diagnostics;

namespace GameLauncher.Models.Patcher
{
    public class PatcherFunctions
    {
        /// <summary>
        /// File name of the main app, joined to mainAppDirectory in PlayButtonClicked. It is also
        /// shown in the error text when that file is missing.
        /// </summary>
        public static string CURRENT_MAINAPP_EXECUTABLE = "MyApp";

        /*************** Runtime patch values ***************/
        public static string launcherDirectory = "";
        /// <summary>
        /// Folder the main-app patcher works on and the folder the game is launched from. It stays
        /// empty unless assigned from outside this class.
        /// </summary>
        public static string mainAppDirectory = "";
        public static string selfPatcherPath = "";

        public static string MY_ACCOUNT_URL = "";
        public static string WEBPAGE_URL = "";
        public static string PATCH_NOTES_URL = "";
        public static string REPORT_BUG_URL = "";
        public static string TERMS_OF_SERVICE_URL = "";
        public static string PRIVACY_POLICY_URL = "";
        public static string NEWS_CURRENT_URL = "";
        public static string GAMES_LIST_URL = "";

        /// <summary>
        /// Starts as the literal "URL". StartMainAppPatch refuses to run while it is empty or still
        /// equals that literal.
        /// </summary>
        public static string MAINAPP_VERSIONINFO_URL = "URL";
        /// <summary>
        /// Replaced in InitializeLauncher. Until then StartLauncherPatch fails on the same
        /// empty-or-"URL" check.
        /// </summary>
        public static string LAUNCHER_VERSIONINFO_URL = "URL";

        /// <summary>
        /// Shown in the launcher version label. InitializeLauncher sets it to "--" when no
        /// installed version can be read.
        /// </summary>
        public static string currentLauncherVersion = "-";
        public static readonly string currentAssetStoreLauncherVersion = "2.4.0";

        /// <summary>
        /// Appears as a folder level in ShowGameInExplorerClicked's fallback path.
        /// ChangeEnvironment replaces it.
        /// </summary>
        public static string CurrentSelectedEnvironment = "Alpha";
        /// <summary>
        /// Indexed directly by ChangeEnvironment's argument. Index 0 selects "Alpha" and 1 selects
        /// "Beta". Any other index throws ArgumentOutOfRangeException.
        /// </summary>
        private readonly List<string> ENVIRONMENT = new() { "Alpha", "Beta" };

        private const string SELF_PATCHER_EXECUTABLE = "SelfPatcher";

        public string currentRegion = "-";
        public string currentAppVersion = "-";
        /// <summary>
        /// Cleared by the first CheckForUpdates call, so the background timer is created exactly
        /// once per instance.
        /// </summary>
        private bool isFirstTimeCheckForUpdates = true;
        /// <summary>
        /// Set when a click starts a verification patch instead of launching. PatchFinished then
        /// calls PlayButtonClicked again, so the game starts after the patch.
        /// </summary>
        private bool playAfterPatch;

        public MainWindow mainWindow;
        public GameLauncherPatcher Patcher;

        /// <summary>
        /// One listener is created per InitializeLauncher call and attached to every patcher built
        /// by StartLauncherPatch and StartMainAppPatch.
        /// </summary>
        private PatcherAsyncListener patcherListener;
        /// <summary>
        /// Working directory captured at Initialization. InitializeLauncher's first patcher and
        /// ShowSelectedGameInExplorer use it.
        /// </summary>
        private string rootPath = "";
        /// <summary>
        /// Tells the finish handlers and ExecutePatch whether the current patcher targets the
        /// launcher or the main app. It also gates the ignored-path registration in
        /// OnVersionInfoFetched.
        /// </summary>
        public bool isPatchingLauncher;

        /// <summary>
        /// Held in a field so the periodic timer stays referenced for the life of this object. A
        /// System.Threading.Timer with no references can be collected and stop firing.
        /// </summary>
        private System.Threading.Timer checkForUpdatesTimer;

        /// <summary>
        /// Starts false. The first ChangeEnvironment call only flips it, so environment switching
        /// takes effect from the second call on.
        /// </summary>
        private bool isFirstTimeLoadEnvironment;

        /// <summary>
        /// Last status passed to SetLauncherStatus. RefreshUILanguage reads it to re-localize the
        /// button text.
        /// </summary>
        public LauncherStatus CurrentLauncherStatus;

        /// <summary>
        /// Only stores the window and working directory and runs the single-instance check.
        /// InitializeLauncher must be called separately before any patch method, because it creates
        /// the Patcher and the listener.
        /// </summary>
        public PatcherFunctions(MainWindow main)
        {
            Initialization(main);
        }

        public void Initialization(MainWindow main)
        {
            mainWindow = main;
            // Read before any patch runs, so later changes to the current directory do not move
            // rootPath.
            rootPath = Directory.GetCurrentDirectory();

            // With multiple instances disallowed, a detected second instance closes this window.
            // Any exception from the check is swallowed, so a failing check lets the launcher
            // continue.
            if (!LauncherConfig.AllowMultiplesInstances)
            {
                try
                {
                    if (PatchUtils.SingleInstanceCheck())
                    {
                        mainWindow.Close();
                        return;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// The Cdecl attribute only matters if the delegate is marshaled to native code.
        /// RunOnMainThread simply invokes it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void InvokeDelegate();

        /// <summary>
        /// Disables the button and shows a "cancelling" text right away. The button is enabled
        /// again when the next SetLauncherStatus call runs, since every status case sets
        /// PlayButtonEnabled to true.
        /// </summary>
        public void CancelProcess()
        {
            mainWindow.ViewModel.PlayButtonEnabled = false;
            mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.cancelling);
            mainWindow.ViewModel.ProgressTextDetail = Localization.Get(LocalizationID.waiting_for_the_current_file_to_finish);
            Patcher?.Cancel();
        }

        /// <summary>
        /// Runs on a thread-pool thread when the timer fires, so the check is marshaled to the UI
        /// thread. It passes false, so background checks never request file verification.
        /// </summary>
        private void OnCheckForUpdatesTimerCallback(object state)
        {
            RunOnMainThread(() =>
            {
                CheckForUpdates(false);
            });
        }

        /// <summary>
        /// Lets patcher events and timer callbacks touch Avalonia controls, which must only be
        /// changed on the UI thread.
        /// </summary>
        public static void RunOnMainThread(InvokeDelegate function)
        {
            Dispatcher uiThread = Dispatcher.UIThread;

            // On the UI thread the function runs inline. From any other thread, Dispatcher.Invoke
            // blocks the caller until the function has finished on the UI thread.
            if (!uiThread.CheckAccess())
            {
                uiThread.Invoke(() => { function(); });
            }
            else
            {
                function();
            }
        }

        /// <summary>
        /// Can run more than once, because ChangeEnvironment calls it again. Each run rebuilds the
        /// URLs, replaces Patcher and creates a fresh listener with new handlers, then reloads the
        /// game list.
        /// </summary>
        public void InitializeLauncher()
        {
            // Plain concatenation, so HOST_URL must end with a separator. With HOST_URL "X/" this
            // yields "X/Launcher/VersionInfo.info". Without the slash, the path runs into the host
            // part.
            LAUNCHER_VERSIONINFO_URL = $"{LauncherConfig.HOST_URL}Launcher/VersionInfo.info";
            GAMES_LIST_URL = $"{LauncherConfig.HOST_URL}Config/GameList.json";

            // This first patcher gets no listener and is not started. It exists so Patcher is
            // non-null, so that PatchNow passes its null check and NewVersion can be read below.
            Patcher = new GameLauncherPatcher(rootPath, LAUNCHER_VERSIONINFO_URL, false);

            // Falls back to the working directory when the executable path has no directory part.
            launcherDirectory = Path.GetDirectoryName(PatchUtils.GetCurrentExecutablePath()) ?? Directory.GetCurrentDirectory();
            selfPatcherPath = PatchUtils.GetDefaultSelfPatcherExecutablePath(SELF_PATCHER_EXECUTABLE);

            mainWindow.LoadingContent_ScrollViewer.IsVisible = true;

            // Panels

            mainWindow.Right_Panel.IsVisible = false;
            mainWindow.Alert_Menu.IsVisible = false;

            mainWindow.NewsSlideshow.SlideShow_News1.IsVisible = false;
            mainWindow.NewsSlideshow.SlideShow_News2.IsVisible = false;
            mainWindow.NewsSlideshow.SlideShow_News3.IsVisible = false;

            // With the beta environment disabled, the second dropdown entry is removed. The count
            // check keeps a repeated call from removing a non-beta item or throwing on a short
            // list.
            if (!LauncherConfig.EnableBetaEnvironment)
            {
                if (mainWindow.Dropdown_Environment.Items.Count > 1)
                {
                    mainWindow.Dropdown_Environment.Items.RemoveAt(1);
                }
            }

            ClearTexts();

            string installedAppVersion = PatchUtils.GetCurrentAppVersion();
            // An empty or null version string is shown as "--".
            currentLauncherVersion = string.IsNullOrEmpty(installedAppVersion) ? "--" : installedAppVersion;
            mainWindow.ViewModel.LauncherVersionText = currentLauncherVersion;

            // Send the last checked version for now.
            currentAppVersion = Patcher.NewVersion;
            UpdateRegionVersion();

            RefreshUILanguage();

            // Launcher listener

            patcherListener = new PatcherAsyncListener();
            // Only log lines containing "ERROR", matched case-sensitively, reach the status text.
            // Other log output is dropped here.
            patcherListener.OnLogReceived += (log) =>
            {
                if (log.Contains("ERROR"))
                {
                    RunOnMainThread(() => { mainWindow.ViewModel.StatusText = log; });
                }
            };
            // Published status details always make the status text visible and overwrite it.
            patcherListener.OnPublishStatusReceived += (detail) =>
            {
                RunOnMainThread(() =>
                {
                    mainWindow.ViewModel.StatusTextVisible = true;
                    mainWindow.ViewModel.StatusText = detail;
                });
            };
            // Manifest fetches map to checkingForUpdates, verification to verifyingFiles,
            // downloads to downloadingUpdate, and applying a patch or self-patch to patching. Any
            // other stage leaves the current status as it is.
            patcherListener.OnPatchStageChanged += (stage) =>
            {
                if (stage == PatchStage.FetchingBuildManifest || stage == PatchStage.FetchingSelfPatchManifest)
                {
                    RunOnMainThread(() => { SetLauncherStatus(LauncherStatus.checkingForUpdates); });
                }
                else if (stage == PatchStage.VerifyingPatchFiles || stage == PatchStage.VerifyingSelfPatchFiles)
                {
                    RunOnMainThread(() => { SetLauncherStatus(LauncherStatus.verifyingFiles); });
                }
                else if (stage == PatchStage.DownloadPatchFiles)
                {
                    RunOnMainThread(() => { SetLauncherStatus(LauncherStatus.downloadingUpdate); });
                }
                else if (stage == PatchStage.ApplyingPatch || stage == PatchStage.ApplySelfPatch)
                {
                    RunOnMainThread(() => { SetLauncherStatus(LauncherStatus.patching); });
                }
            };
            // Each bar is visible only while its percentage is above zero. The overall text is
            // always shown, formatted to two decimals: 45.678 becomes "45.68%".
            patcherListener.OnSingleProgressChanged += (progress) =>
            {
                RunOnMainThread(() =>
                {
                    if (progress.SinglePercentage > 0)
                    {
                        mainWindow.ViewModel.SingleProcessProgressBarVisible = true;
                    }
                    else
                    {
                        mainWindow.ViewModel.SingleProcessProgressBarVisible = false;
                    }

                    mainWindow.ViewModel.SingleProcessProgressBar = progress.SinglePercentage;

                    if (progress.OverallPercentage > 0)
                    {
                        mainWindow.ViewModel.OverallProgressBarVisible = true;
                    }
                    else
                    {
                        mainWindow.ViewModel.OverallProgressBarVisible = false;
                    }

                    mainWindow.ViewModel.OverallProgressTextVisible = true;
                    mainWindow.ViewModel.OverallProgressBar = progress.OverallPercentage;
                    mainWindow.ViewModel.OverallProgressText = $"{progress.OverallPercentage:0.00}%";
                    mainWindow.ViewModel.ProgressTextDetail = progress.OverallProgressNoFileInfo;
                });
            };
            // Unlike the single-file handler, both bars are shown or hidden together here, keyed
            // only on the overall percentage.
            patcherListener.OnOverallProgressChanged += (progress) =>
            {
                RunOnMainThread(() =>
                {
                    if (progress.OverallPercentage > 0)
                    {
                        mainWindow.ViewModel.SingleProcessProgressBarVisible = true;
                        mainWindow.ViewModel.OverallProgressBarVisible = true;
                    }
                    else
                    {
                        mainWindow.ViewModel.SingleProcessProgressBarVisible = false;
                        mainWindow.ViewModel.OverallProgressBarVisible = false;
                    }

                    mainWindow.ViewModel.OverallProgressTextVisible = true;
                    mainWindow.ViewModel.OverallProgressBar = progress.OverallPercentage;
                    mainWindow.ViewModel.OverallProgressText = $"{progress.OverallPercentage:0.00}%";
                    mainWindow.ViewModel.ProgressTextDetail = progress.OverallProgressNoFileInfo;
                });
            };
            // The count is shown only while the two numbers differ. For example, 3 of 10 shows
            // "3/10 files downloaded", while 10 of 10, or 0 of 0, hides and clears it.
            patcherListener.OnFilesDownloadedCountChanged += (fileCount, totalFileCount) =>
            {
                RunOnMainThread(() =>
                {
                    if (fileCount != totalFileCount)
                    {
                        mainWindow.ViewModel.FilesDownloadedCountVisible = true;
                        mainWindow.ViewModel.FilesDownloadedCount = $"{fileCount}/{totalFileCount} files downloaded";
                    }
                    else
                    {
                        mainWindow.ViewModel.FilesDownloadedCountVisible = false;
                        mainWindow.ViewModel.FilesDownloadedCount = "";
                    }
                });
            };
            // Same show-while-unequal rule as the download count, for processed files.
            patcherListener.OnFilesProcessedCountChanged += (fileCount, totalFileCount) =>
            {
                RunOnMainThread(() =>
                {
                    if (fileCount != totalFileCount)
                    {
                        mainWindow.ViewModel.FilesProcessedCountVisible = true;
                        mainWindow.ViewModel.FilesProcessedCount = $"{fileCount}/{totalFileCount} files processed";
                    }
                    else
                    {
                        mainWindow.ViewModel.FilesProcessedCountVisible = false;
                        mainWindow.ViewModel.FilesProcessedCount = "";
                    }
                });
            };
            // The main-app subdirectory, with a trailing slash, is registered as an ignored path
            // on the fetched version info. This happens only while the launcher itself is being
            // patched.
            patcherListener.OnVersionInfoFetched += (versionInfo) =>
            {
                if (isPatchingLauncher)
                {
                    PatchUtils.AddIgnoredPath(versionInfo, $"{LauncherConfig.MAINAPP_SUBDIRECTORY}/");
                }
            };
            // Routes by the operation the current patcher performed. A finished check goes to
            // CheckForUpdatesFinished, and any other operation goes to PatchFinished. When Patcher
            // is null, PatchFinished is called and returns at once.
            patcherListener.OnFinish += () =>
            {
                if (Patcher != null && Patcher.Operation == PatchOperation.CheckForUpdates)
                {
                    CheckForUpdatesFinished();
                }
                else
                {
                    PatchFinished();
                }
            };

            // Runs last, after the listener is wired, so any patch it starts reports through the
            // new handlers.
            mainWindow.gameFunctions.LoadGamesInfo();
        }

        /// <summary>
        /// A currentRegion still at its initial "-" selects the version-only format. Any other
        /// value selects the region-plus-version format, with the region as the first argument and
        /// the version as the second.
        /// </summary>
        private void UpdateRegionVersion()
        {
            if (currentRegion == "-")
            {
                // If the build info couldn't be fetched due to no internet/down servers, inform the user.
                mainWindow.ViewModel.RegionVersionText = string.Format(Localization.Get(LocalizationID.MainUI_Version), currentAppVersion);
            }
            else
            {
                // If the build info could be fetched, show the user the details.
                mainWindow.ViewModel.RegionVersionText = string.Format(Localization.Get(LocalizationID.MainUI_RegionVersion), currentRegion, currentAppVersion);
            }
        }

        /// <summary>
        /// Resets texts and progress bars before a new patch run. The file-count visibility flags
        /// are not touched here.
        /// </summary>
        private void ClearTexts()
        {
            mainWindow.ViewModel.ProgressTextDetail = "";

            mainWindow.NewsSlideshow.ViewModel.News_Content = Localization.Get(LocalizationID.MainUI_NoNewsAtTheMoment);

            mainWindow.ViewModel.StatusText = "";
            mainWindow.ViewModel.RegionVersionTextVisible = false;
            mainWindow.ViewModel.FilesProcessedCount = "";
            mainWindow.ViewModel.FilesDownloadedCount = "";
            mainWindow.ViewModel.OverallProgressBarVisible = false;
            mainWindow.ViewModel.SingleProcessProgressBarVisible = false;
            mainWindow.ViewModel.OverallProgressText = "";
            mainWindow.ViewModel.SingleProcessProgressBar = 0;
            mainWindow.ViewModel.OverallProgressBar = 0;
        }

        // Call this only once to start checking for a new version
        public bool StartLauncherPatch()
        {
            // Fails with a visible message when the URL is empty or still the literal "URL". It
            // returns false, so PatchNow does not go on to the main-app patch.
            if (string.IsNullOrEmpty(LAUNCHER_VERSIONINFO_URL) || LAUNCHER_VERSIONINFO_URL == "URL")
            {
                mainWindow.ViewModel.StatusText = "Please set a valid URL to LAUNCHER_VERSIONINFO_URL";
                SetLauncherStatus(LauncherStatus.failed);
                return false;
            }

            // Returning false here lets a caller tell that nothing new was started.
            if (Patcher != null && Patcher.IsRunning)
            {
                // Wait for patch calls to finish before calling a new one
                return false;
            }

            ClearTexts();

            // Must be set before the check starts, because OnVersionInfoFetched and
            // CheckForUpdatesFinished read it to pick the launcher branch.
            isPatchingLauncher = true;
            // The launcher patcher works on the executable's folder, not on rootPath, and is
            // always created with false as its third argument.
            Patcher = new GameLauncherPatcher(launcherDirectory, LAUNCHER_VERSIONINFO_URL, false).SetListener(patcherListener);
            CheckForUpdates(false);

            return true;
        }

        // Call this only once to start checking for a new version
        public bool StartMainAppPatch(bool checkForUpdates)
        {
            // Same empty-or-"URL" rule as the launcher, applied to the main-app URL.
            if (string.IsNullOrEmpty(MAINAPP_VERSIONINFO_URL) || MAINAPP_VERSIONINFO_URL == "URL")
            {
                mainWindow.ViewModel.StatusText = "Please set a valid URL to MAINAPP_VERSIONINFO_URL";
                SetLauncherStatus(LauncherStatus.failed);
                return false;
            }

            if (Patcher != null && Patcher.IsRunning)
            {
                // Wait for patch calls to finish before calling a new one
                return false;
            }

            ClearTexts();

            isPatchingLauncher = false;
            // Reads the result of the patcher being replaced. For example, after a launcher run
            // that returned Success this is true, and verification at launcher start is then
            // skipped below.
            bool launcherNeedsToUpdate = Patcher?.Result == PatchResult.Success;
            // A missing current game fails here, before any patcher is created, so the previous
            // Patcher stays in place.
            if (GameFunctions.CurrentGame == null)
            {
                SetLauncherStatus(LauncherStatus.failed);
                return false;
            }

            // Whether the current game is installed is passed through as the patcher's third
            // argument.
            Patcher = new GameLauncherPatcher(mainAppDirectory, MAINAPP_VERSIONINFO_URL, GameFunctions.CurrentGame.IsInstalled).SetListener(patcherListener);


            // With checkForUpdates true, a check runs first and CheckForUpdatesFinished decides
            // whether to patch. With false, the patch runs at once through ExecutePatch.
            if (checkForUpdates)
            {
                CheckForUpdates(!launcherNeedsToUpdate && LauncherConfig.VerifyFilesAtLauncherStart);
            }
            else
            {
                ExecutePatch();
            }

            return true;
        }

        /// <summary>
        /// A null Patcher skips the check but still runs the first-call timer setup. With an
        /// interval of 10, the timer first fires after 10 minutes and then every 10 minutes.
        /// </summary>
        private void CheckForUpdates(bool verifyFiles)
        {
            Patcher?.CheckForUpdates(verifyFiles);

            if (isFirstTimeCheckForUpdates)
            {
                isFirstTimeCheckForUpdates = false;

                // Start checking for updates every X minutes in background
                checkForUpdatesTimer = new(OnCheckForUpdatesTimerCallback, null, TimeSpan.FromMinutes(LauncherConfig.CheckForUpdatesInterval), TimeSpan.FromMinutes(LauncherConfig.CheckForUpdatesInterval));
            }
        }

        /// <summary>
        /// The operation field of the current patcher chooses between starting the self-patcher and
        /// a normal run. The isPatchingLauncher flag is passed through to Run.
        /// </summary>
        private void ExecutePatch()
        {
            if (Patcher != null)
            {
                // The patching status is shown before ApplySelfPatch is called. The self-patcher
                // receives the running executable's path.
                if (Patcher.Operation == PatchOperation.ApplySelfPatch)
                {
                    RunOnMainThread(() => { SetLauncherStatus(LauncherStatus.patching); });
                    Patcher.ApplySelfPatch(selfPatcherPath, PatchUtils.GetCurrentExecutablePath());
                }
                else
                {
                    Patcher.Run(isPatchingLauncher);
                }
            }
        }

        /// <summary>
        /// Decides the next step after a check. An up-to-date launcher moves on to the main app. An
        /// up-to-date main app refreshes the game status. A launcher with an update is patched at
        /// once. A main app with an update is patched when installed.
        /// </summary>
        private void CheckForUpdatesFinished()
        {
            if (Patcher == null)
            {
                return;
            }

            if (Patcher.Result == PatchResult.AlreadyUpToDate)
            {
                if (isPatchingLauncher)
                {
                    isPatchingLauncher = false;

                    // A null current game ends the chain silently. No status change is made.
                    if (GameFunctions.CurrentGame == null)
                    {
                        return;
                    }
                    else if (GameFunctions.CurrentGame.IsInstalled)
                    {
                        // The main-app patcher is created on the UI thread, with checkForUpdates
                        // true, so the main app is checked in turn.
                        RunOnMainThread(() => { StartMainAppPatch(true); });
                    }
                    else
                    {
                        RunOnMainThread(() => { SetLauncherStatus(LauncherStatus.requireInstall); });
                    }
                }
                else
                {
                    RunOnMainThread(() => { mainWindow.gameFunctions.UpdateSelectedGameStatus(); });
                }

                return;
            }
            else if (Patcher.Result == PatchResult.Success)
            {
                if (isPatchingLauncher)
                {
                    ExecutePatch();
                }
                else
                {
                    if (GameFunctions.CurrentGame == null)
                    {
                        return;
                    }
                    else if (GameFunctions.CurrentGame.IsInstalled)
                    {
                        // Calls StartMainAppPatch(false), which builds a fresh main-app patcher
                        // and goes straight to ExecutePatch.
                        RunOnMainThread(() => { StartMainAppPatch(false); });
                    }
                    else
                    {
                        RunOnMainThread(() => { mainWindow.gameFunctions.UpdateSelectedGameStatus(); });
                    }
                }

                return;
            }

            // Else update failed
            RunOnMainThread(() => { SetLauncherStatus(LauncherStatus.failed); });

        }

        /// <summary>
        /// Handles the end of an actual patch. Up to date or success refreshes the game status and,
        /// when playAfterPatch is set, re-enters PlayButtonClicked to launch. A successful
        /// ApplyPatch instead starts the self-patch step.
        /// </summary>
        private void PatchFinished()
        {
            if (Patcher == null)
            {
                return;
            }

            // An up-to-date patch also ends a launcher pass, so the launcher flag is cleared here.
            if (Patcher.Result == PatchResult.AlreadyUpToDate)
            {
                if (isPatchingLauncher)
                {
                    isPatchingLauncher = false;
                }

                // PlayButtonClicked runs after the status refresh. Because playAfterPatch is still
                // true at that point, the click skips verification and launches.
                RunOnMainThread(() => { mainWindow.gameFunctions.UpdateSelectedGameStatus(); if (playAfterPatch) { PlayButtonClicked(); } });

                return;
            }
            else if (Patcher.Result == PatchResult.Success)
            {
                // After a successful ApplyPatch operation, the self-patcher is started with the
                // current executable path. Any other successful operation marks the current game
                // as installed.
                if (Patcher.Operation == PatchOperation.ApplyPatch)
                {
                    Patcher.ApplySelfPatch(selfPatcherPath, PatchUtils.GetCurrentExecutablePath());
                }
                else
                {
                    if (GameFunctions.CurrentGame != null)
                    {
                        GameFunctions.CurrentGame.IsInstalled = true;
                    }

                    RunOnMainThread(() => { mainWindow.gameFunctions.UpdateSelectedGameStatus(); if (playAfterPatch) { PlayButtonClicked(); } });
                }

                return;
            }

            // Else update failed
            playAfterPatch = false;
            // The flag was cleared just above, so after a failure the next Play click verifies
            // again instead of launching.
            RunOnMainThread(() => { SetLauncherStatus(LauncherStatus.failed); });
        }

        /// <summary>
        /// Bound to the button in the failed and readyToUpdate states. It does nothing while
        /// Patcher is null or running.
        /// </summary>
        public void PatchNow()
        {
            if (Patcher != null && !Patcher.IsRunning)
            {
                // This is for first installations.
                if (StartLauncherPatch())
                {
                    // Runs only if the launcher patch was started. StartMainAppPatch itself
                    // returns false without action while the patcher reports running.
                    StartMainAppPatch(false);
                }
            }
        }

        /// <summary>
        /// A first click with VerifyFilesAtAppStart on sets playAfterPatch from
        /// StartMainAppPatch(false). Launching then happens when PatchFinished calls back in with
        /// the flag true. That second pass clears the flag and starts the process. A background
        /// update check in progress does not block a click.
        /// </summary>
        public void PlayButtonClicked()
        {
            // Only a running non-check operation blocks the click. A periodic update check that is
            // still running does not.
            if (Patcher is { IsRunning: true } && Patcher.Operation != PatchOperation.CheckForUpdates)
            {
                // Wait for the current running patch to finish before starting any new ones
                return;
            }

            // Optional: Verify files before opening the launcher to start the game; the game starts once the patch has finished
            if (LauncherConfig.VerifyFilesAtAppStart && !playAfterPatch)
            {
                // The flag is true only if the patch actually started. If StartMainAppPatch
                // returns false, the next click tries verification again.
                playAfterPatch = StartMainAppPatch(false);
                return;
            }
            playAfterPatch = false;

            if (GameFunctions.CurrentGame == null)
            {
                SetLauncherStatus(LauncherStatus.failed);
                return;
            }

            // The executable is mainAppDirectory joined with CURRENT_MAINAPP_EXECUTABLE. If that
            // file does not exist, the method ends with the "does not exist" status and the failed
            // state.
            FileInfo file = new(Path.Combine(mainAppDirectory, CURRENT_MAINAPP_EXECUTABLE));

            if (file.Exists)
            {
                // The parts are joined with single spaces. Defaults "-a", global "-b" and
                // additional "-c" with the flag on give "-a -b -c". An empty global part gives "-a
                // -c", with two spaces.
                string launchArgs = GameFunctions.CurrentGame.DefaultLaunchArgs + " ";

                launchArgs += LauncherConfig.GlobalCustomLaunchArguments;

                if (GameFunctions.CurrentGame.UseAdditionalLaunchArgs)
                {
                    launchArgs += " " + GameFunctions.CurrentGame.AdditionalLaunchArgs;
                }

                // chmod for linux and macos
                try
                {
                    if (OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
                    {
                        // On Linux and macOS, chmod adds the owner's execute bit so the file can
                        // be started directly. The call waits for chmod to exit, and any failure
                        // is ignored.
                        Process.Start(new ProcessStartInfo("chmod") { ArgumentList = { "u+x", file.FullName }, UseShellExecute = false })?.WaitForExit();
                    }
                }
                catch { }

                // Check if app is already running
                try
                {
                    // Windows process names carry no extension, so the extension is stripped
                    // there. Other systems match on the full file name. A failed lookup is
                    // ignored, and the launch then proceeds.
                    if (Process.GetProcessesByName(OperatingSystem.IsWindows() ? Path.GetFileNameWithoutExtension(file.FullName) : Path.GetFileName(file.FullName)).Length > 0)
                    {
                        MessageBox.ShowAsync(mainWindow, "App is already running", "Launcher", MsgBoxButton.OK, MsgBoxIcon.None);
                        return;
                    }
                }
                catch { }

                // Launch the game
                try
                {
                    // The working directory is set to the executable's folder. UseShellExecute
                    // false starts the file directly with the built argument string.
                    Process.Start(new ProcessStartInfo(file.FullName)
                    {
                        WorkingDirectory = file.DirectoryName,
                        Arguments = launchArgs,
                        UseShellExecute = false,
                    });
                }
                catch (Exception e)
                {
                    MessageBox.ShowAsync(mainWindow, "Could not launch the app: " + e.Message, "Launcher", MsgBoxButton.OK, MsgBoxIcon.None);
                    return;
                }

                // Close the launcher or hide it to task tray
                mainWindow.newsFunctions.PlaySlideShow(false);

                // The last-played time is saved for all available games only after the process has
                // started.
                GameFunctions.CurrentGame.LastPlayedDate = DateTime.Now;
                SettingsManager.SaveGamesInfo(mainWindow.gameFunctions.AvailableGames);

                // Action 1 minimizes the window and action 2 closes it. Any other value leaves the
                // launcher as it is.
                if (SettingsManager.Settings.OnAppLaunchAction == 1)
                {
                    mainWindow.WindowState = Avalonia.Controls.WindowState.Minimized; // Minimize app to taskbar
                    return;
                }
                else if (SettingsManager.Settings.OnAppLaunchAction == 2)
                {
                    mainWindow.Close(); // Exit the app
                    return;
                }

                return;
            }

            mainWindow.ViewModel.StatusText = Localization.Get(LocalizationID.E_XDoesNotExist, CURRENT_MAINAPP_EXECUTABLE);
            SetLauncherStatus(LauncherStatus.failed);

            return;
        }

        // UI Updaters and Events
        public void SetLauncherStatus(LauncherStatus status)
        {
            // The status is stored before the UI changes so that RefreshUILanguage can later
            // re-localize the matching button text. The region text is hidden first, and only the
            // play case shows it again.
            CurrentLauncherStatus = status;

            mainWindow.ViewModel.RegionVersionTextVisible = false;

            switch (status)
            {
                case LauncherStatus.play:
                    mainWindow.ViewModel.PlayButtonLoadingIconVisible = false;
                    mainWindow.ViewModel.StatusText = "";
                    mainWindow.ViewModel.ProgressTextDetail = "";
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_Play);
                    mainWindow.ViewModel.PlayButtonImageVisible = false;
                    UpdateRegionVersion();
                    mainWindow.ViewModel.RegionVersionTextVisible = true;
                    mainWindow.ViewModel.AlreadyInstalledContentVisible = false;
                    mainWindow.ViewModel.GameSettingsDropdownButtonVisible = true;
                    mainWindow.ViewModel.SingleProcessProgressBarVisible = false;
                    mainWindow.ViewModel.OverallProgressBarVisible = false;
                    mainWindow.ViewModel.OverallProgressTextVisible = false;
                    mainWindow.ViewModel.SingleProcessProgressBar = 0;
                    mainWindow.ViewModel.OverallProgressBar = 0;
                    mainWindow.ViewModel.OverallProgressText = "";
                    // In play state the button launches the game. The version text is rebuilt
                    // below after currentAppVersion is refreshed from the patcher's NewVersion.
                    mainWindow.ViewModel.PlayButtonChangeCommand(PlayButtonClicked);
                    mainWindow.ViewModel.PlayButtonBackground = new SolidColorBrush(Color.FromRgb(0, 194, 203));
                    mainWindow.ViewModel.PlayButtonEnabled = true;
                    if (Patcher != null)
                    {
                        currentAppVersion = Patcher.NewVersion;
                    }
                    UpdateRegionVersion();
                    break;

                // Any status without its own case also lands here. It shows Retry and binds
                // PatchNow, so a click restarts the launcher-then-main-app chain.
                case LauncherStatus.failed:
                default:
                    mainWindow.ViewModel.PlayButtonLoadingIconVisible = false;
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_Retry);
                    mainWindow.ViewModel.ProgressTextDetail = "";
                    mainWindow.ViewModel.PlayButtonImageVisible = false;
                    mainWindow.ViewModel.GameSettingsDropdownButtonVisible = true;
                    mainWindow.ViewModel.AlreadyInstalledContentVisible = false;
                    mainWindow.ViewModel.PlayButtonChangeCommand(PatchNow);
                    mainWindow.ViewModel.PlayButtonBackground = new SolidColorBrush(Color.FromRgb(120, 0, 0));
                    mainWindow.ViewModel.PlayButtonEnabled = true;
                    break;

                // Resets both bars to zero and makes them visible before progress events arrive.
                // Like the other busy states, it binds CancelProcess to the button.
                case LauncherStatus.downloadingUpdate:
                    mainWindow.ViewModel.PlayButtonLoadingIconVisible = true;
                    mainWindow.ViewModel.ProgressTextDetail = "";
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_Downloading);
                    mainWindow.ViewModel.PlayButtonImageVisible = false;
                    mainWindow.ViewModel.GameSettingsDropdownButtonVisible = true;
                    mainWindow.ViewModel.AlreadyInstalledContentVisible = false;
                    mainWindow.ViewModel.OverallProgressBarVisible = true;
                    mainWindow.ViewModel.OverallProgressTextVisible = true;
                    mainWindow.ViewModel.OverallProgressBar = 0;
                    mainWindow.ViewModel.OverallProgressText = "0%";
                    mainWindow.ViewModel.SingleProcessProgressBarVisible = true;
                    mainWindow.ViewModel.SingleProcessProgressBar = 0;
                    mainWindow.ViewModel.PlayButtonBackground = new SolidColorBrush(Color.FromRgb(0, 79, 120));
                    mainWindow.ViewModel.PlayButtonChangeCommand(CancelProcess);
                    mainWindow.ViewModel.PlayButtonEnabled = true;
                    break;

                case LauncherStatus.patching:
                    mainWindow.ViewModel.PlayButtonLoadingIconVisible = true;
                    mainWindow.ViewModel.ProgressTextDetail = "";
                    mainWindow.ViewModel.StatusText = Localization.Get(LocalizationID.MainUI_MainButtonState_Patching);
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_Patching);
                    mainWindow.ViewModel.PlayButtonImageVisible = false;
                    mainWindow.ViewModel.GameSettingsDropdownButtonVisible = true;
                    mainWindow.ViewModel.AlreadyInstalledContentVisible = false;
                    mainWindow.ViewModel.PlayButtonBackground = new SolidColorBrush(Color.FromArgb(32, 204, 0, 204));
                    mainWindow.ViewModel.PlayButtonChangeCommand(CancelProcess);
                    mainWindow.ViewModel.PlayButtonEnabled = true;
                    break;

                case LauncherStatus.checkingForUpdates:
                    mainWindow.ViewModel.PlayButtonLoadingIconVisible = true;
                    mainWindow.ViewModel.ProgressTextDetail = "";
                    mainWindow.ViewModel.StatusText = Localization.Get(LocalizationID.CheckingForUpdates);
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_Verifying);
                    mainWindow.ViewModel.PlayButtonImageVisible = false;
                    mainWindow.ViewModel.GameSettingsDropdownButtonVisible = true;
                    mainWindow.ViewModel.AlreadyInstalledContentVisible = false;
                    mainWindow.ViewModel.PlayButtonBackground = new SolidColorBrush(Color.FromArgb(32, 201, 192, 0));
                    mainWindow.ViewModel.PlayButtonChangeCommand(CancelProcess);
                    mainWindow.ViewModel.PlayButtonEnabled = true;
                    break;

                case LauncherStatus.verifyingFiles:
                    mainWindow.ViewModel.PlayButtonLoadingIconVisible = true;
                    mainWindow.ViewModel.ProgressTextDetail = "";
                    mainWindow.ViewModel.StatusText = Localization.Get(LocalizationID.MainUI_MainButtonState_VerifyingFiles);
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_VerifyingFiles);
                    mainWindow.ViewModel.PlayButtonImageVisible = false;
                    mainWindow.ViewModel.GameSettingsDropdownButtonVisible = true;
                    mainWindow.ViewModel.AlreadyInstalledContentVisible = false;
                    mainWindow.ViewModel.PlayButtonBackground = new SolidColorBrush(Color.FromArgb(32, 0, 201, 152));
                    mainWindow.ViewModel.PlayButtonChangeCommand(CancelProcess);
                    mainWindow.ViewModel.PlayButtonEnabled = true;
                    break;

                // Binds PatchNow, like the failed state, and builds the region text while keeping
                // it hidden.
                case LauncherStatus.readyToUpdate:
                    mainWindow.ViewModel.PlayButtonLoadingIconVisible = false;
                    mainWindow.ViewModel.ProgressTextDetail = "";
                    mainWindow.ViewModel.StatusText = "";
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_ReadyToUpdate);
                    mainWindow.ViewModel.PlayButtonImageVisible = false;
                    mainWindow.ViewModel.GameSettingsDropdownButtonVisible = true;
                    mainWindow.ViewModel.AlreadyInstalledContentVisible = false;
                    UpdateRegionVersion();
                    mainWindow.ViewModel.RegionVersionTextVisible = false;
                    mainWindow.ViewModel.PlayButtonChangeCommand(PatchNow);
                    mainWindow.ViewModel.PlayButtonBackground = new SolidColorBrush(Color.FromRgb(0, 194, 203));
                    mainWindow.ViewModel.PlayButtonEnabled = true;
                    break;

                // The button opens the install window instead of patching. This is also the only
                // case that shows the already-installed content.
                case LauncherStatus.requireInstall:
                    mainWindow.ViewModel.PlayButtonLoadingIconVisible = false;
                    mainWindow.ViewModel.ProgressTextDetail = "";
                    mainWindow.ViewModel.StatusText = "";
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_Install);
                    mainWindow.ViewModel.PlayButtonImageVisible = false;
                    mainWindow.ViewModel.GameSettingsDropdownButtonVisible = true;
                    mainWindow.ViewModel.AlreadyInstalledContentVisible = true;
                    mainWindow.ViewModel.PlayButtonChangeCommand(mainWindow.gameFunctions.OpenInstallWindow);
                    mainWindow.ViewModel.PlayButtonBackground = new SolidColorBrush(Color.FromRgb(0, 194, 203));
                    mainWindow.ViewModel.PlayButtonEnabled = true;
                    break;

                // The button opens WEBPAGE_URL, and the game settings dropdown is hidden.
                case LauncherStatus.isLinkOnly:
                    mainWindow.ViewModel.PlayButtonLoadingIconVisible = false;
                    mainWindow.ViewModel.ProgressTextDetail = "";
                    mainWindow.ViewModel.StatusText = "";
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_IsLinkOnly);
                    mainWindow.ViewModel.PlayButtonImageVisible = true;
                    mainWindow.ViewModel.RegionVersionTextVisible = false;
                    mainWindow.ViewModel.GameSettingsDropdownButtonVisible = false;
                    mainWindow.ViewModel.AlreadyInstalledContentVisible = false;
                    mainWindow.ViewModel.PlayButtonChangeCommand(() => { Utility.OpenURL(WEBPAGE_URL); });
                    mainWindow.ViewModel.PlayButtonBackground = new SolidColorBrush(Color.FromRgb(0, 194, 203));
                    mainWindow.ViewModel.PlayButtonEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Opens rootPath, the working directory captured at Initialization, and only if it still
        /// exists.
        /// </summary>
        public void ShowSelectedGameInExplorer()
        {
            string folder = rootPath;

            if (Directory.Exists(folder))
            {
                Utility.OpenURL(folder);
            }
        }

        /// <summary>
        /// Tries the main-app folder, then the per-environment default folder, then the current
        /// directory, opening the first one that exists. It does nothing when no game is selected.
        /// </summary>
        public void ShowGameInExplorerClicked(object? sender = null, EventArgs? e = null)
        {
            if (GameFunctions.CurrentGame == null) return;

            string gameFolder = PatcherFunctions.mainAppDirectory;
            // Built as current directory / MAINAPP_SUBDIRECTORY / game RootName / environment. For
            // example, "Games", "Foo" and "Alpha" give "<cwd>/Games/Foo/Alpha".
            string defaultFolder = Path.Combine(Directory.GetCurrentDirectory(), LauncherConfig.MAINAPP_SUBDIRECTORY, GameFunctions.CurrentGame.RootName, PatcherFunctions.CurrentSelectedEnvironment);
            string currentFolder = Directory.GetCurrentDirectory();

            if (Directory.Exists(gameFolder))
            {
                Utility.OpenURL(gameFolder);
            }
            else if (Directory.Exists(defaultFolder))
            {
                Utility.OpenURL(defaultFolder);
            }
            else
            {
                Utility.OpenURL(currentFolder);
            }
        }

        /// <summary>
        /// Reapplies localized text to every label and the play button, then refetches the news. It
        /// is called from InitializeLauncher and, being public, can be called again later.
        /// </summary>
        public void RefreshUILanguage()
        {
            // One try block covers all updates, so an exception from any control stops the
            // remaining updates without any message.
            try
            {
                mainWindow.TopButton_MyAccount.Text = Localization.Get(LocalizationID.MainUI_TopOptions_MyAccount);
                mainWindow.TopButton_Forum.Text = Localization.Get(LocalizationID.MainUI_TopOptions_Forum);

                UpdateRegionVersion();

                // The button text is chosen from the last stored status. Statuses with no branch
                // here keep their current text.
                if (CurrentLauncherStatus == LauncherStatus.play)
                {
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_Play);
                }
                else if (CurrentLauncherStatus == LauncherStatus.failed)
                {
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_Retry);
                }
                else if (CurrentLauncherStatus == LauncherStatus.downloadingUpdate)
                {
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_Downloading);
                }
                else if (CurrentLauncherStatus == LauncherStatus.patching)
                {
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_Patching);
                }
                else if (CurrentLauncherStatus == LauncherStatus.checkingForUpdates)
                {
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_Verifying);
                }
                else if (CurrentLauncherStatus == LauncherStatus.readyToUpdate)
                {
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_ReadyToUpdate);
                }
                else if (CurrentLauncherStatus == LauncherStatus.requireInstall)
                {
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_Install);
                }
                else if (CurrentLauncherStatus == LauncherStatus.isLinkOnly)
                {
                    mainWindow.ViewModel.PlayButtonText = Localization.Get(LocalizationID.MainUI_MainButtonState_IsLinkOnly);
                }

                mainWindow.lbl_Webpage.Text = Localization.Get(LocalizationID.MainUI_Links_Webpage);
                mainWindow.lbl_PatchNotes.Text = Localization.Get(LocalizationID.MainUI_Links_PatchNotes);
                mainWindow.lbl_EnvironmentTitle.Text = Localization.Get(LocalizationID.MainUI_EnvironmentTitle);
                mainWindow.ReloadAll_ErrorLabel.Text = Localization.Get(LocalizationID.ErrorAtGetNews);
                mainWindow.RefreshAll_lbl_Reload.Text = Localization.Get(LocalizationID.Refresh);

                mainWindow.AllGamesControl.lbl_ALLGAMES.Text = Localization.Get(LocalizationID.MainUI_Library_Topside_AllGames);
                mainWindow.lbl_FAVORITES.Text = Localization.Get(LocalizationID.MainUI_Library_Topside_Favorites);

                mainWindow.gameSettingsDropdownButton.RefreshLanguage();

                mainWindow.ListElement_AllGames.LabelContent = Localization.Get(LocalizationID.MainUI_Library_AllGames);
                mainWindow.ListElement_FreeToPlay.LabelContent = Localization.Get(LocalizationID.MainUI_Library_FreeToPlay);
                mainWindow.ListElement_Multiplayer.LabelContent = Localization.Get(LocalizationID.MainUI_Library_Multiplayer);
                mainWindow.ListElement_MacOS.LabelContent = Localization.Get(LocalizationID.MainUI_Library_MacOS);
                mainWindow.ListElement_Mobile.LabelContent = Localization.Get(LocalizationID.MainUI_Library_Mobile);
                mainWindow.ListElement_Installed.LabelContent = Localization.Get(LocalizationID.MainUI_Library_Installed);
                mainWindow.ListElement_Favorites.LabelContent = Localization.Get(LocalizationID.MainUI_Library_Favorites);

                mainWindow.SearchBar.RefreshLanguage();

                mainWindow.gameFunctions.UpdateLabelCategory();
                mainWindow.newsFunctions.FetchNews();
            }
            catch { }
        }

        /// <summary>
        /// Switches environment by name and rebuilds launcher state through InitializeLauncher. The
        /// periodic update timer is not recreated, because it only starts on the very first check.
        /// </summary>
        public void ChangeEnvironment(int index)
        {
            // The first call is consumed without switching.
            if (!isFirstTimeLoadEnvironment)
            {
                isFirstTimeLoadEnvironment = true;
                return;
            }

            // Set before InitializeLauncher so the rebuild, and later folder lookups, use the new
            // environment name.
            CurrentSelectedEnvironment = ENVIRONMENT[index];
            InitializeLauncher();
        }


    }
}
