/*
 * Runs the installer window: in interactive, silent or uninstall mode it prepares an install
 * folder, copies a bundled updater, downloads the application through it, runs an elevated update
 * manager and then launches the console app. The constructor reads the AppPath registry value and
 * the start-up flags on Startup to pick the mode; button handlers and a worker thread then drive
 * StartInstall, StartSilentInstall or StartUninstall. Worker threads never touch controls
 * directly: ChangePanel, SetProgress and SetErrorMessage marshal through Dispatcher.Invoke.
 * m_strInstallFolder and m_nProgress are shared between the UI thread, the worker thread and the
 * timer thread; logging starts lazily on the first WriteLog call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using TsDotNetLib;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Resources;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Reflection;
using System.Globalization;
using Microsoft.VisualBasic.Devices;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using IWshRuntimeLibrary;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using File = System.IO.File;
using RROnlineInstaller;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RROnlineInstaller
{
    public partial class MainWindow : Window
    {
        //======== Install Progress Number ========
        public const int PROGRESS_SELECT_FOLDER = 10;
        /// <summary>
        /// Progress-bar values for each install stage. The fake-progress timer adds 1 per second on
        /// top of whichever value was last set, so the bar keeps moving during long steps.
        /// </summary>
        public const int PROGRESS_DOWNLOAD = 20;
        public const int PROGRESS_INSTALL = 40;
        public const int PROGRESS_COMPLETE = 80;
        //=========================================
        private String m_strDefaultInstallFolder = String.Empty;
        /// <summary>
        /// Target folder for every copy, download and launch step; it starts as the registry or
        /// default folder and changeFolderBtn_Click replaces it.
        /// </summary>
        private String m_strInstallFolder = String.Empty;
        /// <summary>
        /// Event created in the constructor and set in the Closing handler; the reference is
        /// cleared afterwards, so it is set at most once.
        /// </summary>
        private EventWaitHandle m_hEventTerminate = null;

        private Log _log = null;

        /// <summary>
        /// Values pick which of the four grids ChangePanel shows; exactly one grid is visible after
        /// each switch.
        /// </summary>
        private enum StepPanelEnum
        {
            Prepare_Page = 0,       //第0個是第0個步驟
            Progressing_Page = 1,   //第一個
            Finished_Page = 2,      //第二個
            Error_Page = 3,         //第三個
        }

        /// <summary>
        /// Only read for the log line in ChangePanel; no code shown here assigns it after this
        /// initializer.
        /// </summary>
        StepPanelEnum currentPage = StepPanelEnum.Prepare_Page;

        /// <summary>
        /// The window font is set before any text is shown. The log then records version, OS and
        /// culture details, and the install folder is resolved. Finally one of three start modes is
        /// chosen.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            //======== Get system font language from language ID ========
            this.FontFamily = Startup.LoadFont();

            bool bOpenResult = false;
            // The bOpenResult out value is filled but not read afterwards.
            m_hEventTerminate = GlobalFunctions.CreateEventForEveryone(true, false, "", ref bOpenResult);

            // Version.txt is read as an INI file next to the module; "Unknown" is logged when the
            // key or file is missing.
            var productVersion = GlobalFunctions.ReadIniFile("ProductVersion", "Version", "Unknown", Startup.m_strModulePath + "\\Version.txt");
            WriteLog("RROnlineInstaller Product Version : " + productVersion);

            Assembly assembly = Assembly.GetExecutingAssembly();
            WriteLog("RROnlineInstaller APP version : " + assembly.FullName);
            WriteLog("Language : " + Startup.m_strLang);
            try
            {
                Microsoft.VisualBasic.Devices.Computer computerInfo = new Microsoft.VisualBasic.Devices.Computer();
                WriteLog("Computer Info:");
                WriteLog(String.Format("OSFullName -> {0}", computerInfo.Info.OSFullName));
                WriteLog(String.Format("OSPlatform -> {0}", computerInfo.Info.OSPlatform));
                WriteLog(String.Format("OSVersion -> {0}", computerInfo.Info.OSVersion));
                WriteLog(String.Format(".net framework version -> {0}", Environment.Version.ToString()));
                // The parent of the current UI culture is logged, so a specific culture such as a
                // region variant reports its neutral language. All culture and OS logging is
                // wrapped so a failure here never stops start-up.
                CultureInfo windowsCultureInfo = CultureInfo.CurrentUICulture.Parent;
                WriteLog("Default windows language Info:");
                WriteLog(String.Format("Name -> {0}", windowsCultureInfo.Name));
                WriteLog(String.Format("Display Name -> {0}", windowsCultureInfo.DisplayName));
                WriteLog(String.Format("English Name -> {0}", windowsCultureInfo.EnglishName));
                WriteLog(String.Format("2-letter ISO Name -> {0}", windowsCultureInfo.TwoLetterISOLanguageName));
                WriteLog(String.Format("3-letter ISO Name -> {0}", windowsCultureInfo.ThreeLetterISOLanguageName));
                WriteLog(String.Format("3-letter Win32 API Name -> {0}", windowsCultureInfo.ThreeLetterWindowsLanguageName));
            }
            catch (Exception) { }

            //找安裝路徑，當PC版安裝過就有資料可以抓路徑，當沒有裝過再指定安裝路徑
            String strInstallFolder = String.Empty;
            // An AppPath value means a previous install exists and its folder is reused; otherwise
            // the fallback below is taken.
            Registry.GetRegistryValueLM(@"SOFTWARE\Wow6432Node\BraribexViveRR", "AppPath", ref strInstallFolder);
            if (String.IsNullOrEmpty(strInstallFolder))
            {
                WriteLog("No installed folder found from registry.");
                // Fallback: a fixed subfolder under the 64-bit Program Files folder, expanded from
                // %ProgramW6432%.
                strInstallFolder = Environment.ExpandEnvironmentVariables(@"%ProgramW6432%") + @"\VIVE Business Streaming";
            }

            // The folder is created up front so it exists before the user sees it; a failure here
            // is swallowed and surfaces later when the copy steps run.
            if (!String.IsNullOrEmpty(strInstallFolder) &&
                !Directory.Exists(strInstallFolder))
            {
                try
                {
                    Directory.CreateDirectory(strInstallFolder);
                }
                catch (Exception)
                { }
            }

            m_strDefaultInstallFolder = strInstallFolder;
            SelectFolderPath_tb.Text = strInstallFolder;
            m_strInstallFolder = strInstallFolder;
            // Uninstall mode only hides the window and shows the progress page here; the uninstall
            // itself starts in ContentRendered. Silent mode starts its worker thread immediately.
            if (Startup.m_bUninstall)
            {
                Hide();
                ChangePanel(StepPanelEnum.Progressing_Page);
            }
            else if (Startup.m_bSilentMode)
            {
                Hide();
                // A separate thread is used so the constructor returns; StartSilentInstall ends by
                // shutting the application down itself.
                new Thread(() => { StartSilentInstall(); }).Start();
            }
            else
                ChangePanel(StepPanelEnum.Prepare_Page);

            // Runs in every mode, so the hint and policy text are filled even when the window is
            // hidden.
            InitialMainPage();
        }

        /// <summary>
        /// Logging is started lazily on first use, so calls from the constructor, worker threads or
        /// the timer all work without an explicit start-up call.
        /// </summary>
        private void WriteLog(String strLog, String strCategory = "Log")
        {
            if (!LogManager.IsLogReady())
            {
                LogManager.BeginLog(Startup.m_strLogFolder, "RROnlineInstaller");
            }
            LogManager.WriteLog(strLog, strCategory);
        }

        /// <summary>
        /// Same lazy start as WriteLog, but the entry is flushed at once.
        /// </summary>
        private void WriteLogAndFlush(String strLog, String strCategory = "Log")
        {
            if (!LogManager.IsLogReady())
            {
                LogManager.BeginLog(Startup.m_strLogFolder, "RROnlineInstaller");
            }
            LogManager.WriteLogAndFlush(strLog, strCategory);
        }

        /// <summary>
        /// Fills the main page texts. A failure in loading or rich-text building is logged and
        /// leaves the page partly filled instead of stopping the window.
        /// </summary>
        private void InitialMainPage()
        {
            try
            {
                NeedSpaceText.Text = Startup.LoadLanguage("MainPanelNeedRemainFixedSpaceHint");

                // Link numbers for the two %LINK: markers expected in the policy text; 900 and 902
                // map to the EULA and privacy links in LinkEventTrigger. The count must match the
                // markers or CreateRichText adds nothing.
                int[] ar_Button = new int[] { 900, 902 };
                CreateRichText(PolicyRichTextbox, Startup.LoadLanguage("PolicyText"), ar_Button);
            }
            catch (Exception e)
            {
                WriteLog(e.ToString(), "InitialMainPage");
            }
        }

        //======== ChangePanel Function ========
        private void ChangePanel(StepPanelEnum stepPanel)
        {
            // Invoke is synchronous, so the grid visibility has changed by the time ChangePanel
            // returns, whether it was called from the UI thread or a worker.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    String strLog = String.Format("[ChangePanel] Change page from {0} to {1}", currentPage.ToString(), stepPanel.ToString());
                    WriteLog(strLog);
                    switch (stepPanel)//依傳入目標stepPanel切換該panel畫面，其餘關掉
                    {
                        case StepPanelEnum.Prepare_Page:
                            Main_Grid.Visibility = Visibility.Visible;
                            Proccessing_Grid.Visibility = Visibility.Hidden;
                            InstallFinish_Grid.Visibility = Visibility.Hidden;
                            InstallError_Grid.Visibility = Visibility.Hidden;

                            break;
                        case StepPanelEnum.Progressing_Page:
                            Main_Grid.Visibility = Visibility.Hidden;
                            Proccessing_Grid.Visibility = Visibility.Visible;
                            InstallFinish_Grid.Visibility = Visibility.Hidden;
                            InstallError_Grid.Visibility = Visibility.Hidden;

                            break;
                        case StepPanelEnum.Finished_Page:
                            Main_Grid.Visibility = Visibility.Hidden;
                            Proccessing_Grid.Visibility = Visibility.Hidden;
                            InstallFinish_Grid.Visibility = Visibility.Visible;
                            InstallError_Grid.Visibility = Visibility.Hidden;

                            break;
                        case StepPanelEnum.Error_Page:
                            Main_Grid.Visibility = Visibility.Hidden;
                            Proccessing_Grid.Visibility = Visibility.Hidden;
                            InstallFinish_Grid.Visibility = Visibility.Hidden;
                            InstallError_Grid.Visibility = Visibility.Visible;

                            break;
                    }
                }));
        }

        //======== Create Shortcut Function ========
        private bool CreateShortCut(string strShortcutFilename, string strLaunchFullPath, string strParam, string strWorkingDir, string strDescription, string strIconFilePath, Environment.SpecialFolder folderType)
        {
            // Logs every argument before any work, so a failed shortcut can be traced from the log
            // alone.
            WriteLog("Create Shortcut : " + strShortcutFilename);
            WriteLog("\t\tLaunch File : " + strLaunchFullPath);
            WriteLog("\t\tParameters : " + strParam);
            WriteLog("\t\tWorking Dir : " + strWorkingDir);
            WriteLog("\t\tDescription : " + strDescription);
            WriteLog("\t\tIcon Path : " + strIconFilePath);
            WriteLog("\t\tType : " + Environment.GetFolderPath(folderType));

            // An empty result means the special folder is unavailable; false is returned and no
            // shortcut is written.
            var shortcutFolder = Environment.GetFolderPath(folderType);
            if (String.IsNullOrEmpty(shortcutFolder))
            {
                WriteLog("CreateShortcut Fail : Fail to GetSpecialFolderPath, Type = " + shortcutFolder);
                return false;
            }

            String shortcutLocation = shortcutFolder + "\\" + strShortcutFilename;
            // Uses the Windows Script Host COM object; CreateShortcut returns a shortcut object
            // for the .lnk path, and the file is only written by Save.
            WshShell shell = new WshShell();
            IWshShortcut shortcut = shell.CreateShortcut(shortcutLocation) as IWshShortcut;
            // When the cast yields null nothing is saved, yet the method still returns true below.
            if (shortcut != null)
            {
                shortcut.TargetPath = strLaunchFullPath;
                shortcut.Arguments = strParam;
                shortcut.WorkingDirectory = strWorkingDir;
                shortcut.Description = strDescription;
                shortcut.IconLocation = strIconFilePath;

                shortcut.Save();
            }

            // True here does not guarantee the .lnk exists; callers ignore the result anyway.
            return true;
        }

        //======== LaunchRRConsole (launch）========
        protected void LaunchRRConsole()
        {
            // The console path is rebuilt from the registry rather than m_strInstallFolder; if
            // AppPath is empty the path becomes a relative-rooted \RRConsole\RRConsole.exe.
            String strInstallFolder = String.Empty;
            Registry.GetRegistryValueLM(@"SOFTWARE\Wow6432Node\BraribexViveRR", "AppPath", ref strInstallFolder);
            String strVbsConsoleExecPath = strInstallFolder + "\\RRConsole" + "\\RRConsole.exe";

            //=== Launch RRConsole.exe ===
            Process process = Process.Start(new ProcessStartInfo(strVbsConsoleExecPath));
            if (process != null)
            {
                WriteLog("Prepare launch OK.");
                // Waits at most three seconds, which only delays the shutdown below; the console
                // keeps running after this process exits.
                process.WaitForExit(3000);
                process.Close();
            }
            else
            {
                var strLog = string.Format("Fail to launch {0})", strVbsConsoleExecPath);
                WriteLog(strLog);
            }

            // Shutdown is posted to the UI thread because this method runs on a worker thread.
            Dispatcher.Invoke(DispatcherPriority.Background,
                new Action(delegate { Application.Current.Shutdown(); }));
        }

        /// <summary>
        /// Interactive install run on a worker thread. Steps in order: runtime check, copy bundled
        /// updater, open folder access rights, download if needed, copy and run the update manager,
        /// then handle ActiveCode.ini. Each failing step disposes the timer, shows an error text
        /// with support links, resets progress to PROGRESS_SELECT_FOLDER and switches to the error
        /// page. Because it starts on a plain thread, code after each await resumes on a
        /// thread-pool thread, so all UI work stays behind the Dispatcher.
        /// </summary>
        private async void StartInstall()
        {
            // A new timer is made on every start, retries included, because every failure path
            // disposes the last one before showing the error page. It adds 1 each second.
            timerFakeProgress = new Timer(timerIncreaseProgress, null, 1000, 1000);

            // The skip option is hidden at the start of each run; it only reappears when the
            // runtime check fails again.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                SkipSteamVRcheckStack.Visibility = Visibility.Hidden;

            }));

            // The check is skipped when either the command-line flag or the user's retry choice
            // allows it. GetSteamVRPath returns an empty string on any miss, and File.Exists of an
            // empty string is false, so every miss lands in the catch.
            if (!Startup.m_bSkipSteamVRCheck && !m_bUserConfirmSkipSteamVRCheck)
            {
                try
                {
                    if (!File.Exists(GetSteamVRPath()))
                    {
                        throw new Exception("SteamVr doesn't exist.");
                    }
                }
                catch (Exception)
                {
                    WriteLog("SteamVr doesn't exist.");
                    timerFakeProgress.Dispose();
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // Link number 102 maps to the support page in LinkEventTrigger; the
                        // message must contain exactly one %LINK: marker for it to render.
                        int[] ar_Button = new int[] { 102 };
                        SetErrorMessage(Startup.LoadLanguage("MUI_SteamVRNotfound"), ar_Button);
                        SetProgress(PROGRESS_SELECT_FOLDER);
                        SkipSteamVRcheckStack.Visibility = Visibility.Visible;
                        ChangePanel(StepPanelEnum.Error_Page);
                    }));

                    return;
                }
            }

            //===============================
            //Step 1 : Copy Updater data from current directory
            String strCurrentUpdaterFolder = "";
            try
            {
                strCurrentUpdaterFolder = Startup.m_strModulePath + "\\Updater";
                // Destination comes first in CopyFolder: the updater next to this executable is
                // copied into the install folder's Updater subfolder. A missing source still
                // counts as success there, so this only fails on an unexpected exception.
                if (!CopyFolder(m_strInstallFolder + "\\Updater", strCurrentUpdaterFolder))
                {
                    WriteLog(String.Format("Fail to copy updater folder [{0}].", strCurrentUpdaterFolder));
                    throw new Exception("Fail to copy updater folder.");
                }
            }
            catch (Exception)
            {
                timerFakeProgress.Dispose();
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // Link number 3 also opens the support page.
                    int[] ar_Button = new int[] { 3 };
                    SetErrorMessage(Startup.LoadLanguage("ErrorPanelCopyDataFailed"), ar_Button);
                    SetProgress(PROGRESS_SELECT_FOLDER);
                    ChangePanel(StepPanelEnum.Error_Page);
                }));
                return;
            }
            WriteLog("Copy updater folder complete.");

            //===============================
            //Step 2 : Open access right for updater default folder
            try
            {
                //======== Open Folder : CommonApplicationData\BRARIBEX ========
                String strProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\BRARIBEX";
                // Each folder's access right change runs off the worker via Task.Run. A failure of
                // any one is only logged, and the whole block swallows exceptions, so this step
                // never stops the install.
                int nRet = await Task.Run(() => { return CommonFunction.OpenFolderAccessRight(strProgramDataFolder); });
                // Values above 32 are treated as success, following the ShellExecute return
                // convention named in the log text.
                if (nRet > 32)
                    WriteLog(String.Format("ShellExecute ICACLS success on {0}, Return Code = {1}", strProgramDataFolder, nRet));
                else
                    WriteLog(String.Format("ShellExecute ICACLS fail on {0}, Return Code = {1}", strProgramDataFolder, nRet));

                //======== Open Folder : Updater\Config ========
                String strUpdaterConfigFolder = m_strInstallFolder + @"\Updater\Config";
                nRet = await Task.Run(() => { return CommonFunction.OpenFolderAccessRight(strUpdaterConfigFolder); });
                if (nRet > 32)
                    WriteLog(String.Format("ShellExecute ICACLS success on {0}, Return Code = {1}", strUpdaterConfigFolder, nRet));
                else
                    WriteLog(String.Format("ShellExecute ICACLS fail on {0}, Return Code = {1}", strUpdaterConfigFolder, nRet));

                //======== Open Folder : Updater\Temp ========
                String strUpdaterTempFolder = m_strInstallFolder + @"\Updater\Temp";
                nRet = await Task.Run(() => { return CommonFunction.OpenFolderAccessRight(strUpdaterTempFolder); });
                if (nRet > 32)
                    WriteLog(String.Format("ShellExecute ICACLS success on {0}, Return Code = {1}", strUpdaterTempFolder, nRet));
                else
                    WriteLog(String.Format("ShellExecute ICACLS fail on {0}, Return Code = {1}", strUpdaterTempFolder, nRet));
            }
            catch (Exception) { }
            WriteLog("Open access right folder complete.");


            //===============================
            //Step 3 : Download to install
            SetProgress(PROGRESS_DOWNLOAD);

            // When the bundled Updater already carries an App folder, that content was copied in
            // step 1 and the download is skipped.
            if (!Directory.Exists(Path.Combine(Startup.m_strModulePath, "Updater", "App")))
            {
                WriteLog("Start download via updater.");
                int nExitCode = -1;

                try
                {
                    // DoDownload blocks until Updater.exe exits; -1 means the updater could not be
                    // found or started.
                    nExitCode = await Task.Run(() => { return DoDownload(m_strInstallFolder); });
                    if (nExitCode == 0)
                    {
                        WriteLog("Download successful via updater.");
                    }
                    else
                    {
                        throw new Exception("Fail to download.");
                    }
                }
                catch (Exception)
                {
                    WriteLog(String.Format("Fail to download. [ExitCode:{0}]", nExitCode));
                    timerFakeProgress.Dispose();
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // Exit codes 3 and 5 are reported as network errors with a support link
                        // (103); every other non-zero code gets the general download error without
                        // links.
                        if (nExitCode == 3 || nExitCode == 5)
                        {
                            WriteLog("Fail to download (network error).");
                            int[] ar_Button = new int[] { 103 };
                            SetErrorMessage(Startup.LoadLanguage("ErrorPanelInternetErrorFailed"), ar_Button);
                        }
                        else
                        {
                            WriteLog("Fail to download (general error).");
                            SetErrorMessage(Startup.LoadLanguage("ErrorPanelDownloadFailed"));
                        }
                        SetProgress(PROGRESS_SELECT_FOLDER);
                        ChangePanel(StepPanelEnum.Error_Page);
                    }));
                    return;
                }
            }

            //===============================
            //Step 4 : Copy RRUpdateManager.exe
            String strUpdateManagerFolder = m_strInstallFolder + @"\RRUpdateManager";
            // Source is the update manager delivered inside Updater\App, either by step 1 or by
            // the download.
            String strSrcFolder = m_strInstallFolder + @"\Updater\App\RRUpdateManager";

            try
            {
                // A missing source folder still returns true, so a later missing-executable check
                // in step 5 is what catches an absent update manager.
                bool check = await Task.Run(() => { return CopyFolder(strUpdateManagerFolder, strSrcFolder); });
                if (!check)
                {
                    throw new Exception("Fail to download.");
                }
            }
            catch (Exception)
            {
                WriteLog("Fail to download.");
                timerFakeProgress.Dispose();
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SetErrorMessage(Startup.LoadLanguage("ErrorPanelDownloadFailed"));
                    SetProgress(PROGRESS_SELECT_FOLDER);
                    ChangePanel(StepPanelEnum.Error_Page);
                }));

                return;
            }

            //===============================
            //Step 5 : Call RRUpdateManager.exe
            SetProgress(PROGRESS_INSTALL);
            // The executable is run from the copied folder, not from the Updater\App source.
            String strUpdateManagerExecPath = strUpdateManagerFolder + "\\RRUpdateManager.exe";
            try
            {
                // The launch runs on a pool thread because WaitForExit blocks until the update
                // manager finishes. Only exit code 0 counts as success.
                bool check = await Task.Run(() =>
                {
                    if (!File.Exists(strUpdateManagerExecPath))
                    {
                        WriteLog("RRUpdateManager.exe not found. : " + strUpdateManagerExecPath);
                        return false;
                    }

                    bool bResult = false;

                    //=== Launch RRUpdateManager.exe ===
                    string strParas = "-install";
                    // The skip flag is forwarded so the update manager does not repeat a runtime
                    // check the user or command line already waived.
                    if (Startup.m_bSkipSteamVRCheck || m_bUserConfirmSkipSteamVRCheck)
                        strParas += " -skipsteamvrcheck";
                    // The "runas" verb asks Windows to start the process elevated; declining the
                    // prompt throws and lands in the catch below.
                    Process process = Process.Start(new ProcessStartInfo(strUpdateManagerExecPath, strParas)
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Verb = "runas"
                    });

                    process.WaitForExit();//很重要! 要等RRUpdateManager安裝行為結束，再來做exitCode判斷
                    int exitCode = process.ExitCode;
                    process.Close();
                    if (process != null)
                    {
                        WriteLog("RRUpdateManager launch success.");
                        WriteLog(string.Format("RRUpdateManager exit = {0}", exitCode));
                        // Exit code is read before Close, since the Process object no longer
                        // exposes it after Close.
                        bResult = (exitCode == 0);
                    }

                    return bResult;
                });
                if (!check)
                {
                    throw new Exception("Fail to launch RRUpdateManager.");
                }
            }
            catch (Exception)
            {
                WriteLog("Fail to launch RRUpdateManager.");
                timerFakeProgress.Dispose();
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SetErrorMessage(Startup.LoadLanguage("ErrorPanelDownloadFailed"));
                    SetProgress(PROGRESS_SELECT_FOLDER);
                    ChangePanel(StepPanelEnum.Error_Page);
                }));
                return;
            }

            //===============================
            //After installed done
            SetProgress(PROGRESS_COMPLETE);

            // The installer's ActiveCode.ini overwrites the one in the program data folder. When
            // the installer has none, any old copy there is deleted, so the data folder always
            // mirrors what this installer carries.
            String strActiveCodeIniFileProgramData = Startup.m_strProgramDataFolder + "\\ActiveCode.ini";
            String strActiveCodeFileInInstaller = Startup.m_strModulePath + "\\ActiveCode.ini";

            try
            {
                // Failures in this step are only logged; the install is still reported as
                // finished.
                if (File.Exists(strActiveCodeFileInInstaller))
                {
                    File.Copy(strActiveCodeFileInInstaller, strActiveCodeIniFileProgramData, true);
                    WriteLog("ActiveCode.ini copy success.");
                }
                else
                {
                    WriteLog(String.Format("ActiveCode.ini[{0}] not found.", strActiveCodeFileInInstaller));
                    if (File.Exists(strActiveCodeIniFileProgramData))
                    {
                        WriteLog("Delete original ActiveCode.ini");
                        File.Delete(strActiveCodeIniFileProgramData);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog("[Copy ActiveCode.ini] " + e.ToString());
            }

            // The timer must be disposed before the finished page is shown, or it would keep
            // raising the bar after completion.
            timerFakeProgress.Dispose();
            ChangePanel(StepPanelEnum.Finished_Page);
        }

        //======== Start Silent InstallRRConsole ========
        private async void StartSilentInstall()
        {
            //======== Check SteamVR exist ========
            if (!Startup.m_bSkipSteamVRCheck)
            {
                // Silent mode only honours the command-line skip flag; there is no user to confirm
                // a skip, so a missing runtime ends the process.
                try
                {
                    if (!File.Exists(GetSteamVRPath()))
                        throw new Exception("SteamVr doesn't exist.");
                }
                catch (Exception)
                {
                    WriteLog("SteamVr doesn't exist.");

                    Dispatcher.Invoke(DispatcherPriority.Background,
                        new Action(delegate { Application.Current.Shutdown(); }));
                    return;
                }
            }

            //======== Copy Updater data from current directory ========
            String strCurrentUpdaterFolder = "";
            try
            {
                strCurrentUpdaterFolder = Startup.m_strModulePath + "\\Updater";
                if (!CopyFolder(m_strInstallFolder + "\\Updater", strCurrentUpdaterFolder))
                {
                    WriteLog(String.Format("Fail to copy updater folder[{0}].", strCurrentUpdaterFolder));
                    throw new Exception("Fail to copy updater folder.");
                }
            }
            catch (Exception)
            {
                // Every silent failure shuts the application down instead of showing a page, since
                // the window is hidden.
                Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(delegate { Application.Current.Shutdown(); }));
                return;
            }
            WriteLog("Copy updater folder complete.");


            //======== Open Access Right on Common folder ================
            try
            {
                //======== Open Folder : CommonApplicationData\BRARIBEX ========
                String strProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\BRARIBEX";
                int nRet = await Task.Run(() => { return CommonFunction.OpenFolderAccessRight(strProgramDataFolder); });
                if (nRet > 32)
                    WriteLog(String.Format("ShellExecute ICACLS success on {0}, Return Code = {1}", strProgramDataFolder, nRet));
                else
                    WriteLog(String.Format("ShellExecute ICACLS fail on {0}, Return Code = {1}", strProgramDataFolder, nRet));

                //======== Open Folder : Updater\Config ========
                String strUpdaterConfigFolder = m_strInstallFolder + @"\Updater\Config";
                nRet = await Task.Run(() => { return CommonFunction.OpenFolderAccessRight(strUpdaterConfigFolder); });
                if (nRet > 32)
                    WriteLog(String.Format("ShellExecute ICACLS success on {0}, Return Code = {1}", strUpdaterConfigFolder, nRet));
                else
                    WriteLog(String.Format("ShellExecute ICACLS fail on {0}, Return Code = {1}", strUpdaterConfigFolder, nRet));

                //======== Open Folder : Updater\Temp ========
                String strUpdaterTempFolder = m_strInstallFolder + @"\Updater\Temp";
                nRet = await Task.Run(() => { return CommonFunction.OpenFolderAccessRight(strUpdaterTempFolder); });
                if (nRet > 32)
                    WriteLog(String.Format("ShellExecute ICACLS success on {0}, Return Code = {1}", strUpdaterTempFolder, nRet));
                else
                    WriteLog(String.Format("ShellExecute ICACLS fail on {0}, Return Code = {1}", strUpdaterTempFolder, nRet));
            }
            catch (Exception)
            {
                // Unlike the interactive path, an exception during the access right step ends the
                // silent install.
                Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(delegate { Application.Current.Shutdown(); }));
                return;
            }
            WriteLog("Open access right folder complete.");

            //======== Start Downloader ========
            if (!Directory.Exists(Path.Combine(Startup.m_strModulePath, "Updater", "App")))//因為有第一次還是會用到網路來載入的狀况，所以要檢查一次。
            {
                WriteLog("Start download via updater.");
                int nExitCode = -1;

                try
                {
                    // Same download call as StartInstall; codes 3 and 5 are only logged
                    // differently here because there is no error page.
                    nExitCode = await Task.Run(() => { return DoDownload(m_strInstallFolder); });
                    if (nExitCode == 0)
                    {
                        WriteLog("Download successful via updater.");
                    }
                    else
                    {
                        throw new Exception("Fail to download.");
                    }
                }
                catch (Exception)
                {
                    WriteLog(String.Format("Fail to download. [ExitCode:{0}]", nExitCode));
                    if (nExitCode == 3 || nExitCode == 5)
                    {
                        WriteLog("Fail to download (network error).");

                    }
                    else
                    {
                        WriteLog("Fail to download (general error).");
                    }

                    Dispatcher.Invoke(DispatcherPriority.Background,
                        new Action(delegate { Application.Current.Shutdown(); }));
                    return;
                }
            }

            //======== Move RR Update Manager over EXE folder ========
            String strUpdateManagerFolder = m_strInstallFolder + @"\RRUpdateManager";
            // Same copy as interactive step 4: from the updater's App folder into the install
            // folder's RRUpdateManager subfolder.
            String strSrcFolder = m_strInstallFolder + @"\Updater\App\RRUpdateManager";

            try
            {
                bool check = await Task.Run(() => { return CopyFolder(strUpdateManagerFolder, strSrcFolder); });
                if (!check)
                {
                    throw new Exception("Fail to download.");
                }
            }
            catch (Exception)
            {
                WriteLog("Fail to download.");

                Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(delegate { Application.Current.Shutdown(); }));
                return;
            }

            //======== Launch RRUpdateManager.exe ========
            String strUpdateManagerExecPath = strUpdateManagerFolder + "\\RRUpdateManager.exe";

            try
            {
                bool check = await Task.Run(() =>
                {
                    if (!File.Exists(strUpdateManagerExecPath))
                    {
                        WriteLog("RRUpdateManager.exe not found. : " + strUpdateManagerExecPath);
                        return false;
                    }

                    bool bResult = false;

                    //=== Launch RRUpdateManager.exe ===
                    string strParas = "-install";
                    if (Startup.m_bSkipSteamVRCheck || m_bUserConfirmSkipSteamVRCheck)
                        strParas += " -skipsteamvrcheck";
                    Process process = Process.Start(new ProcessStartInfo(strUpdateManagerExecPath, strParas)
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Verb = "runas"
                    });

                    process.WaitForExit();//很重要! 要等RRUpdateManager安裝行為結束，再來做exitCode判斷
                    int exitCode = process.ExitCode;
                    process.Close();
                    if (process != null)
                    {
                        WriteLog("RRUpdateManager launch success.");
                        WriteLog(string.Format("RRUpdateManager exit = {0}", exitCode));
                        bResult = (exitCode == 0);
                    }

                    return bResult;
                });
                if (!check)
                {
                    throw new Exception("Fail to launch RRUpdateManager.");
                }
            }
            catch (Exception)
            {
                WriteLog("Fail to launch RRUpdateManager.");

                // Reached when the executable is missing, the elevated launch throws, or the exit
                // code is non-zero.
                Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(delegate { Application.Current.Shutdown(); }));
                return;
            }

            //======== Copy Active Code to Program Data ========
            String strActiveCodeIniFileProgramData = Startup.m_strProgramDataFolder + "\\ActiveCode.ini";
            String strActiveCodeFileInInstaller = Startup.m_strModulePath + "\\ActiveCode.ini";

            // A failure while copying or deleting ActiveCode.ini ends the silent install, whereas
            // the interactive path only logs it.
            try
            {
                if (File.Exists(strActiveCodeFileInInstaller))
                {
                    File.Copy(strActiveCodeFileInInstaller, strActiveCodeIniFileProgramData, true);
                    WriteLog("ActiveCode.ini copy success.");
                }
                else
                {
                    WriteLog(String.Format("ActiveCode.ini[{0}] not found.", strActiveCodeFileInInstaller));
                    if (File.Exists(strActiveCodeIniFileProgramData))
                    {
                        WriteLog("Delete original ActiveCode.ini");
                        File.Delete(strActiveCodeIniFileProgramData);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog("[Copy ActiveCode.ini] " + e.ToString());
                // Shutdown is posted with Background priority so pending dispatcher work runs
                // first.
                Dispatcher.Invoke(DispatcherPriority.Background,
                new Action(delegate { Application.Current.Shutdown(); }));
                return;
            }

            //======== Create shortcut, Default : Startup ========
            String strInstallFolder = String.Empty;
            String strVbsConsoleFolder = String.Empty;
            String strVbsConsoleExecPath = String.Empty;
            // Reads the folder the update manager recorded, which may differ from
            // m_strInstallFolder.
            Registry.GetRegistryValueLM(@"SOFTWARE\Wow6432Node\BraribexViveRR", "AppPath", ref strInstallFolder);//AccessPath
            strVbsConsoleFolder = strInstallFolder + @"\RRConsole";
            strVbsConsoleExecPath = strVbsConsoleFolder + @"\RRConsole.exe";
            if (!String.IsNullOrEmpty(strInstallFolder))
            {
                // The hidden window's checkbox is read on the UI thread; its state decides whether
                // a start-up shortcut is created with no user input.
                if (Dispatcher.Invoke(() => StartupCUConfirm_CheckBox.IsChecked.Value))
                {
                    CreateShortCut("VIVE Business Streaming.lnk", strVbsConsoleExecPath, "", strVbsConsoleFolder, "VIVE Business Streaming", strVbsConsoleExecPath, Environment.SpecialFolder.Startup);
                }
            }

            //======== Launch RRConsole, Default : StartInstall UI ========
            new Thread(() => { LaunchRRConsole(); }).Start();
        }

        /// <summary>
        /// Timer callback on a thread-pool thread: one step per second. A long step can carry the
        /// bar past the next stage value until the next SetProgress call sets it back.
        /// </summary>
        private void timerIncreaseProgress(Object obj)
        {
            // Read and write of m_nProgress are not combined, so a stage SetProgress racing this
            // tick can be overwritten by the tick's value plus one.
            SetProgress(m_nProgress + 1);
        }

        /// <summary>
        /// Last value given to the progress bar; shared by the timer, the worker thread and the UI
        /// handlers.
        /// </summary>
        private int m_nProgress = 0;
        /// <summary>
        /// Set only by retryButton_Click when the user ticks the skip box; it persists for later
        /// retries in this process.
        /// </summary>
        bool m_bUserConfirmSkipSteamVRCheck = false;
        /// <summary>
        /// Created at the start of each StartInstall and disposed on every exit path of that
        /// method.
        /// </summary>
        private Timer timerFakeProgress = null;
        /// <summary>
        /// The field is written on the calling thread, and the bar is updated synchronously through
        /// the Dispatcher from any thread.
        /// </summary>
        private void SetProgress(int nProgress)
        {
            m_nProgress = nProgress;

            // The lambda reads the field at run time, so it may show a newer value than nProgress
            // if another thread wrote in between.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                Install_ProgressBar.Value = m_nProgress;
            }));
        }

        /// <summary>
        /// Copies the source tree into the destination, overwriting files. The parameter order is
        /// destination first, then source. A missing source folder is logged and still returns
        /// true; a single file's IOException is logged and skipped; any other exception returns
        /// false.
        /// </summary>
        private bool CopyFolder(String strDestFolder, String strSrcFolder, bool bSubfolder = true, bool bWriteLog = true)
        {
            if (bWriteLog)
            {
                WriteLog("Copy folder from " + strSrcFolder + " to " + strDestFolder);
            }
            // The destination is created before the source check, so it exists even when nothing
            // is copied.
            Directory.CreateDirectory(strDestFolder);

            // Directory.CreateDirectory does nothing for a folder that already exists, so repeated
            // copies are fine.
            if (Directory.Exists(strSrcFolder))
            {
                try
                {
                    //建立資料夾
                    foreach (string dirPath in Directory.GetDirectories(strSrcFolder, "*", SearchOption.AllDirectories))
                    {
                        // Destination paths come from text replacement of the source prefix, e.g.
                        // C:\A\Updater\Temp with source C:\A\Updater and destination D:\B\Updater
                        // gives D:\B\Updater\Temp.
                        Directory.CreateDirectory(dirPath.Replace(strSrcFolder, strDestFolder));
                    }

                    //複製檔案
                    foreach (string newPath in Directory.GetFiles(strSrcFolder, "*.*", SearchOption.AllDirectories))
                    {
                        try
                        {
                            // The third argument true overwrites existing files, so a rerun
                            // replaces earlier copies.
                            File.Copy(newPath, newPath.Replace(strSrcFolder, strDestFolder), true);

                            if (bWriteLog)
                            {
                                String strDestFilePath = newPath.Replace(strSrcFolder, strDestFolder);
                                WriteLog("Copy file from " + newPath + " to " + strDestFilePath);
                            }
                        }
                        catch (IOException)
                        {
                            // A locked or unwritable file is logged and skipped, so the copy can
                            // succeed with some files missing.
                            WriteLog("Copy file exception at : " + newPath.Replace(strSrcFolder, strDestFolder));
                            continue;
                        }
                    }
                }
                catch (Exception copyExc)
                {
                    // Reached for errors outside a single file copy, such as enumeration failures
                    // or non-IO exceptions from File.Copy.
                    WriteLog(copyExc.ToString());
                    return false;
                }
            }
            else
            {
                // Logged only; the method still returns true below.
                WriteLog(String.Format("Cannot find source file in ({0})", strSrcFolder));
            }
            // True means no unexpected exception occurred, not that any file was copied.
            return true;
        }

        /// <summary>
        /// Runs Updater.exe from the install folder with no UI and blocks until it exits. Returns
        /// the updater's exit code, or -1 when the executable is missing or Process.Start returns
        /// null.
        /// </summary>
        private int DoDownload(String strInstallFolder)
        {
            int nExitCode = -1;

            String strUpdaterFolder = strInstallFolder + @"\Updater";
            String strUpdaterExecPath = strUpdaterFolder + @"\Updater.exe";

            // Checked before launching because Process.Start would otherwise throw for a missing
            // file.
            if (!File.Exists(strUpdaterExecPath))
            {
                WriteLog("Download failed, file not found : " + strUpdaterExecPath);
                return nExitCode;
            }

            // The current process id is passed in the -ExitWhenParentDie argument.
            String strParas = string.Format("-NoUI VIVERR -SkipAdditionTasks -KillBrothers -ExitWhenParentDie:{0}", Process.GetCurrentProcess().Id);

            //Start updater.exe
            Process process = Process.Start(new ProcessStartInfo(strUpdaterExecPath, strParas)
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                Verb = "runas"
            });
            // Process.Start can return null for a shell launch that reuses an existing process;
            // that case returns -1.
            if (process != null)
            {
                process.WaitForExit();
                nExitCode = process.ExitCode;
                process.Close();
                WriteLog("Updater launch success.");
                WriteLog(String.Format("Updater exit = {0}", nExitCode));

                return nExitCode;
            }

            // Reached only when no process object was returned.
            return nExitCode;
        }

        /// <summary>
        /// Launches the uninstaller from the registered install folder with -uninstall and shuts
        /// this process down without waiting for it. Runs on a worker thread started by
        /// ContentRendered.
        /// </summary>
        private void StartUninstall()
        {
            String strInstallFolder = String.Empty;
            // If AppPath is missing the path becomes \Uninstall\VBSUninstaller.exe, and
            // Process.Start then throws.
            Registry.GetRegistryValueLM(@"SOFTWARE\WOW6432Node\BraribexViveRR", "AppPath", ref strInstallFolder);
            WriteLog("Installed folder : " + strInstallFolder);
            var strUninstallerDir = strInstallFolder + @"\Uninstall";
            var strUninstallerPath = strUninstallerDir + @"\VBSUninstaller.exe";
            var strUninstallerPara = "-uninstall";

            WriteLog("Launch folder : " + strUninstallerDir);
            WriteLog("Launch path : " + strUninstallerPath);
            WriteLog("Launch param : " + strUninstallerPara);

            // A null return only means no new process object was handed back; the log treats it as
            // failure.
            if (Process.Start(new ProcessStartInfo(strUninstallerPath) { Arguments = strUninstallerPara }) != null)
            {
                WriteLog("Launch RRInstaller -uninstall with  OK.");
            }
            else
            {
                WriteLog("Fail to uninstall RR server, please check troubleshooting and try again.");
            }

            // Shutdown is posted to the UI thread whether or not the launch succeeded.
            Dispatcher.Invoke(DispatcherPriority.Background,
                new Action(delegate { Application.Current.Shutdown(); }));
        }

        //======== RRInstaller CLOSE Function ========
        private void RROnlineInstallerMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The log is flushed and stopped here, so WriteLog calls after closing would start a
            // new log session through the lazy start in WriteLog.
            WriteLog("Terminated.");
            LogManager.FlushLog(false);
            LogManager.StopLog();

            // Set before the reference is cleared, so the event is signalled once when the window
            // closes.
            m_hEventTerminate.Set();
            m_hEventTerminate = null;
        }

        /// <summary>
        /// Starts uninstall work only after the window has rendered. Silent install was already
        /// started by the constructor, so that branch only logs.
        /// </summary>
        private void RROnlineInstallerMainWindow_ContentRendered(object sender, EventArgs e)
        {
            // The uninstall runs on a new thread because StartUninstall does file and process work
            // and ends with a dispatched shutdown.
            if (Startup.m_bUninstall)
            {
                WriteLog("Begin uninstall.");
                Hide();
                new Thread(() => { StartUninstall(); }).Start();
                return;
            }

            if (Startup.m_bSilentMode)
            {
                WriteLog("Begin silent install.");
                return;
            }

            WriteLog("Begin install / update.");

        }

        //======== Quit Button Function ========
        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("Quit Button Click");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Replaces m_strInstallFolder only when the dialog returns OK with a non-empty path; the
        /// fixed subfolder name is appended to whatever folder the user picks.
        /// </summary>
        private void changeFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("Change Folder Button Click");
            // The WinForms dialog is disposed by the using block after the choice is read.
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();//windowsForms其中一種方法

                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(fbd.SelectedPath))
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // E.g. choosing D:\Apps makes the target D:\Apps plus the fixed subfolder
                        // name, not D:\Apps itself.
                        String tmpSelectFolder = Path.Combine(fbd.SelectedPath, @"VIVE Business Streaming");
                        SelectFolderPath_tb.Text = tmpSelectFolder;
                        m_strInstallFolder = tmpSelectFolder;
                    }));
                }
            }
        }

        /// <summary>
        /// The install button follows the checkbox state, so installing requires the agreement box
        /// to be ticked.
        /// </summary>
        private void agreeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("Agree CheckBox Click");
            CheckBox checkBox = sender as CheckBox;

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // IsChecked.Value assumes a two-state checkbox; an indeterminate state would throw
                // here.
                MainPanelInstallBtn.IsEnabled = checkBox.IsChecked.Value;
            }));
        }

        /// <summary>
        /// Forces the arrow cursor over the policy text so it does not show the text-edit cursor.
        /// </summary>
        private void PolicyRichTextbox_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            RichTextBox richTextBox = sender as RichTextBox;
            if (richTextBox != null)
                richTextBox.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Resets progress, shows the progress page and starts StartInstall on its own thread so
        /// the UI stays responsive.
        /// </summary>
        private void MainPanelInstallBtn_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("MainPanel Install Button Click");
            SetProgress(PROGRESS_SELECT_FOLDER);
            ChangePanel(StepPanelEnum.Progressing_Page);
            // StartInstall creates its own timer, so no timer state from an earlier attempt is
            // reused.
            new Thread(() => { StartInstall(); }).Start();
        }

        //======== Close Install Finish butto ========
        private void InstallFinishButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs after an interactive install: optionally writes a start-up shortcut to the
            // console executable, hides the window and launches the console, which then shuts this
            // process down.
            WriteLog("Install Finish Button Click");
            String strInstallFolder = String.Empty;
            String strVbsConsoleFolder = String.Empty;
            String strVbsConsoleExecPath = String.Empty;

            // The console path comes from the registry value written by the install, not from
            // m_strInstallFolder.
            Registry.GetRegistryValueLM(@"SOFTWARE\Wow6432Node\BraribexViveRR", "AppPath", ref strInstallFolder);//AccessPath
            strVbsConsoleFolder = strInstallFolder + @"\RRConsole";
            strVbsConsoleExecPath = strVbsConsoleFolder + @"\RRConsole.exe";
            // Without an AppPath value no shortcut is made, but the console launch is still
            // attempted.
            if (!String.IsNullOrEmpty(strInstallFolder))
            {
                if (StartupCUConfirm_CheckBox.IsChecked.Value)
                {
                    CreateShortCut("VIVE Business Streaming.lnk", strVbsConsoleExecPath, "", strVbsConsoleFolder, "VIVE Business Streaming", strVbsConsoleExecPath, Environment.SpecialFolder.Startup);
                }
            }

            // Hidden rather than closed, so the app stays alive until LaunchRRConsole shuts it
            // down.
            Hide();
            new Thread(() => { LaunchRRConsole(); }).Start();
        }

        /// <summary>
        /// Restarts the whole StartInstall sequence from step one, after recording whether the user
        /// chose to skip the runtime check.
        /// </summary>
        private void retryButton_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("Retry Button Click");
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // The skip choice is only taken when the skip option was shown for a runtime
                // failure and its box is ticked; once set it is not cleared.
                if (m_bUserConfirmSkipSteamVRCheck == false && SkipSteamVRcheckStack.Visibility == Visibility.Visible)
                {
                    if (SkipSteamVRcheck_CheckBox.IsChecked == true)
                    {
                        m_bUserConfirmSkipSteamVRCheck = true;
                        SkipSteamVRcheckStack.Visibility = Visibility.Hidden;
                    }
                }
            }));

            // Progress restarts at the folder stage; the new run's timer counts up from here.
            SetProgress(PROGRESS_SELECT_FOLDER);
            ChangePanel(StepPanelEnum.Progressing_Page);
            new Thread(() => { StartInstall(); }).Start();
        }

        /// <summary>
        /// Lets the window be dragged by pressing anywhere on it.
        /// </summary>
        private void RROnlineInstallerMainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Same cursor override as for the policy text, applied to the error message box.
        /// </summary>
        private void ErrorMessageText_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            RichTextBox richTextBox = sender as RichTextBox;
            if (richTextBox != null)
                richTextBox.Cursor = System.Windows.Input.Cursors.Arrow;
        }


        /// <summary>
        /// Builds the error text on the UI thread. Link numbers must match the %LINK: markers in
        /// the message; when null, any links render but do nothing when clicked.
        /// </summary>
        private void SetErrorMessage(String strErrorMsg, int[] arnButtonNumber = null)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                CreateRichText(ErrorMessageText, strErrorMsg, arnButtonNumber);
            }));
        }

        /// <summary>
        /// Turns text with %LINK:…%$ markers into a paragraph of plain runs and hyperlinks. Markers
        /// are stripped while their link positions are recorded. Link numbers are then assigned in
        /// order from arnButtonNumber. Finally the text is cut into runs and hyperlinks.
        /// </summary>
        private void CreateRichText(RichTextBox richTextbox, string strText, int[] arnButtonNumber = null)
        {
            List<HyperLinkStructure> listLink = new List<HyperLinkStructure>();

            String workingString = strText;
            int startPos = 0;
            while (true)
            {
                // Searching always restarts at 0, which works because each found marker is removed
                // before the next search.
                int nLinkStart = workingString.IndexOf("%LINK:", startPos);
                if (nLinkStart < 0)
                    break;

                // The end marker is searched from after the 6-character opening marker.
                int nLinkEnd = workingString.IndexOf("%$", nLinkStart + 6);
                // Also catches IndexOf returning -1; an unterminated marker stops parsing and
                // leaves it as plain text.
                if (nLinkEnd < (nLinkStart + 6))
                    break;

                HyperLinkStructure tempLink = new HyperLinkStructure();
                tempLink.nStart = nLinkStart;
                // Subtracting 6 accounts for the opening marker removed below. E.g. in "Read
                // %LINK:terms%$ now." the start is 5 and the end marker is at 16, giving nEnd 10;
                // after stripping, "Read terms now." has "terms" at 5 to 9.
                tempLink.nEnd = nLinkEnd - 6;
                listLink.Add(tempLink);

                // The end marker is removed first so the start index stays valid; removing the
                // opener first would shift the end position by 6.
                workingString = workingString.Remove(nLinkEnd, 2);
                workingString = workingString.Remove(nLinkStart, 6);
            }

            //參數個數=> 超連結解析出來的數量，兩個相等關係才開始做指定
            if (arnButtonNumber != null)
            {
                // On a count mismatch the method returns before building anything, so the box
                // keeps its previous content.
                if (listLink.Count != arnButtonNumber.Length)
                {
                    WriteLog("Wording link number doesn't match button number count");
                    return;
                }

                //轉換link number
                for (int i = 0; i < listLink.Count; i++)
                {
                    // The link is a struct copy, so it is written back to the list after changing
                    // its number.
                    HyperLinkStructure link = listLink[i];
                    link.nLinkNum = arnButtonNumber[i];
                    listLink[i] = link;
                }
            }

            //割規則
            Paragraph paragraph = new Paragraph();
            // No margin and a fixed 20-unit line height give the paragraph a consistent layout in
            // both text boxes.
            paragraph.Margin = new Thickness(0);
            paragraph.LineHeight = 20;

            startPos = 0;
            // Each pass consumes either the text before and including the next link, or all
            // remaining text. The loop ends when startPos reaches the end.
            while (startPos != workingString.Length)
            {
                if (listLink.Count != 0)
                {
                    HyperLinkStructure link = listLink[0];

                    // Text before the link becomes a plain run; a link at the current position
                    // adds no empty run.
                    if (link.nStart > startPos)
                    {
                        Run run = new Run(workingString.Substring(startPos, link.nStart - startPos));
                        run.Foreground = new SolidColorBrush(CommonFunction.ColorFromString("#B6C3D6"));
                        paragraph.Inlines.Add(run);
                    }

                    Hyperlink hyperlink = new Hyperlink();
                    hyperlink.IsEnabled = true;
                    // The visible link text is the stripped text between the two markers, from
                    // nStart up to the exclusive nEnd.
                    hyperlink.Inlines.Add(workingString.Substring(link.nStart, link.nEnd - link.nStart));
                    hyperlink.NavigateUri = new Uri(@"https://www.vendor.example/tw/");
                    // link is declared inside the loop body, so each hyperlink's handler keeps its
                    // own link number; without a number list it passes 0, which LinkEventTrigger
                    // ignores.
                    hyperlink.RequestNavigate += (sender, args) => LinkEventTrigger(link.nLinkNum);
                    hyperlink.Style = this.FindResource("HyperLinkStyle") as Style;
                    paragraph.Inlines.Add(hyperlink);

                    // Continues right after the link text; links are processed in the order they
                    // were found, which is text order.
                    startPos = link.nEnd;

                    // The handled link is removed so listLink[0] is always the next one.
                    listLink.RemoveAt(0);
                }
                else
                {
                    // With no links left, the rest of the text is added as one run and the loop
                    // ends.
                    Run run = new Run(workingString.Substring(startPos, workingString.Length - startPos));
                    run.Foreground = new SolidColorBrush(CommonFunction.ColorFromString("#B6C3D6"));
                    paragraph.Inlines.Add(run);
                    startPos = workingString.Length;
                }
            }

            // The new paragraph is added at the end and the first block is then removed, so a box
            // that held one block shows only the new paragraph. Repeated calls, as on retries, do
            // not pile up.
            richTextbox.Document.Blocks.Add(paragraph);
            //=========================================================
            //***fix richtextbox on wpf press tab to select all text bug***
            richTextbox.Document.Blocks.Remove(richTextbox.Document.Blocks.FirstBlock);
            // Forces layout right away so the new text is measured and shown without waiting for
            // the next pass.
            richTextbox.UpdateLayout();
            //=========================================================
        }

        /// <summary>
        /// Maps a link number to a localized address and opens it through the shell. Unknown
        /// numbers, including 0, do nothing, and a failing launch is only logged.
        /// </summary>
        private void LinkEventTrigger(int nLinkNum)
        {
            try
            {
                // Numbers 1 to 3 and 100 to 103 all open the support page; the 900 range opens
                // legal documents.
                switch (nLinkNum)
                {
                    case 1://Language start
                    case 2:
                    case 3:
                    case 100://Language end
                    case 101:
                    case 102:
                    case 103:
                        {
                            WriteLog("Click support link");
                            Process.Start(Startup.LoadLanguage("LinkSupportPage"));
                        }
                        break;
                    // 900 is the first link in the policy text, the EULA.
                    case 900:
                        Process.Start(Startup.LoadLanguage("LegalLinkEULA"));
                        break;
                    case 901:
                        Process.Start(Startup.LoadLanguage("EnterpriseSolutionAgreement"));
                        break;
                    case 902:
                        Process.Start(Startup.LoadLanguage("PrivacyPolicy"));
                        break;
                }
            }
            catch (Exception e)
            {
                WriteLog(e.ToString());
            }
        }

        /// <summary>
        /// Reads the OpenVR paths file and scans each runtime folder's bin tree for vrserver.exe.
        /// It returns an empty string if the file, the folder or the executable is missing. A
        /// runtime folder without a bin subfolder is passed over, and the next one is checked.
        /// </summary>
        String GetSteamVRPath()
        {
            //SteamVR安裝路徑在openvr/openvrpaths.vrpath(第一個runtime/0)
            //C:\Users\[user]\AppData\Local\openvr\openvrpaths.vrpath
            String openvrPathsFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\openvr\openvrpaths.vrpath";
            // Stays empty unless an executable named vrserver is found.
            String steamvrPath = String.Empty;
            // A missing paths file is logged and yields an empty result without parsing.
            if (File.Exists(openvrPathsFile))
            {
                try
                {
                    // Invalid JSON throws here and is caught below, giving an empty result.
                    var jObject = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(openvrPathsFile));
                    // If "runtime" is absent or not an array, the cast gives null and the foreach
                    // throws, which the catch turns into an empty result.
                    var runtime = jObject.GetValue("runtime") as Newtonsoft.Json.Linq.JArray;
                    List<String> strPaths = new List<String>();
                    foreach (var runtimePath in runtime)//先檢查上次內容裡的steamvr的路徑
                    {
                        String strTempPath = runtimePath.ToString();
                        // Each runtime entry is taken as a folder path; empty entries are passed
                        // over.
                        if (!String.IsNullOrEmpty(strTempPath) && Directory.Exists(Path.Combine(strTempPath, "bin")))
                        {
                            foreach (String strExeFile in Directory.GetFiles(Path.Combine(strTempPath, "bin"), "*.exe", SearchOption.AllDirectories))
                            {
                                // The name comparison is case-sensitive and ignores the extension.
                                if (Path.GetFileNameWithoutExtension(strExeFile).Equals("vrserver"))//檔名為vrserver
                                {
                                    steamvrPath = strExeFile;
                                    WriteLog(String.Format("Find SteamVR path in {0}", steamvrPath));
                                    // This only leaves the inner file loop; the outer loop keeps
                                    // checking further runtime entries, so a later match replaces
                                    // an earlier one.
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteLog(e.ToString());
                }
            }
            else
            {
                WriteLog(String.Format("config file [{0}] not found", openvrPathsFile));
            }

            // Callers test the result with File.Exists, so an empty string counts as not found.
            return steamvrPath;
        }
    }
}
