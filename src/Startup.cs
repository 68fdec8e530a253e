/*
 * Main logs OS details, reads command-line switches into static flags, loads the English and the
 * detected language dictionaries, and prepares the asset, config and application-data paths. It
 * then runs the WPF App only when no other instance holds the single-instance mutex. GetLanguage
 * picks a code from the Steam client setting or the UI culture. LoadLanguage and LoadFont depend
 * on langRd, langRdDefault and the Latin flag, so they are meaningful only after Main has set
 * them.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using TsDotNetLib;
using System.Security.Principal;
using System.Reflection;
using System.Windows;

namespace RROnlineInstaller
{
    public class Startup
    {
        /// <summary>
        /// ShowWindow command that restores a minimized window, used when another instance is
        /// already running.
        /// </summary>
        private const int SW_RESTORE = 9;
        /// <summary>
        /// English dictionary, which LoadLanguage uses as the fallback for keys missing from
        /// langRd.
        /// </summary>
        public static ResourceDictionary langRdDefault = null;
        public static ResourceDictionary langRd = null;
        /// <summary>
        /// Code returned by GetLanguage, or "en" after a failed load; it also names the XAML file
        /// under Lang.
        /// </summary>
        public static string m_strLang = null;
        /// <summary>
        /// Cleared only for zh_CN, zh_TW, ja and ko; LoadFont uses it to choose between Roboto and
        /// Noto Sans.
        /// </summary>
        private static bool bLatinLanguage = true;
        public static bool _TTFont = false;
        /// <summary>
        /// Assets folder with a trailing backslash, so UpdateImage can append a file name directly.
        /// </summary>
        public static string _Image_path = null;
        public static string strConfigPath = null;
        public static string m_strModulePath = "";
        public static string m_strProgramDataFolder = "";
        public static string m_strCosmosProgramDataFolder = "";
        public static string m_strLogFolder = "";
        /// <summary>
        /// These three flags are set by Main from the uninstall, silent and skipsteamvrcheck
        /// switches.
        /// </summary>
        public static bool m_bUninstall = false;
        public static bool m_bSilentMode = false;
        public static bool m_bSkipSteamVRCheck = false;
        /// <summary>
        /// Kept in a static field so the single-instance mutex stays referenced and owned for the
        /// life of the process.
        /// </summary>
        private static System.Threading.Mutex s_Mutex;
        public static Log m_log;
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [STAThread]
        public static void Main(string[] args)
        {
            // Each run gets its own log file in the temp folder, named down to the second.
            string strLogPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RROnlineInstaller", $"RROnlineInstaller_{DateTime.Now.ToString("yyyyMMdd_HHmmss")}.txt");
            m_log = new Log(strLogPath, "RROnlineInstaller");
            // Environment details are logged on a best-effort basis; a failure here is ignored so
            // startup continues.
            try
            {
                Microsoft.VisualBasic.Devices.Computer myComputer = new Microsoft.VisualBasic.Devices.Computer();
                Log.LogWrite(m_log, LogType.FILE, "Normal", $"OSFullName : {myComputer.Info.OSFullName}");
                Log.LogWrite(m_log, LogType.FILE, "Normal", $"OSPlatform : {myComputer.Info.OSPlatform}");
                Log.LogWrite(m_log, LogType.FILE, "Normal", $"OSVersion : {myComputer.Info.OSVersion}");
                Log.LogWrite(m_log, LogType.FILE, "Normal", $".net framework version : {Environment.Version.ToString()}");
            }
            catch (Exception) { }

            // Switches are compared in lower case and accept a "-" or "/" prefix, so "/Silent" and
            // "-SILENT" both set silent mode. Unknown arguments are ignored.
            for (int i = 0; i < args.Length; i++)
            {
                string strTemp = args[i].ToLower();
                if ((string.Compare(strTemp, "-uninstall") == 0) || (string.Compare(strTemp, "/uninstall") == 0))
                {
                    m_bUninstall = true;
                }
                if ((string.Compare(strTemp, "-silent") == 0) || (string.Compare(strTemp, "/silent") == 0))
                {
                    m_bSilentMode = true;
                }
                if ((string.Compare(strTemp, "-skipsteamvrcheck") == 0) || (string.Compare(strTemp, "/skipsteamvrcheck") == 0))
                {
                    m_bSkipSteamVRCheck = true;
                }
            }            
            try
            {
                langRdDefault = System.Windows.Application.LoadComponent(new System.Uri("/RROnlineInstaller;component/Lang/en.xaml", System.UriKind.Relative)) as ResourceDictionary;

                // A code with no matching XAML under Lang makes LoadComponent throw, and the catch
                // then reloads English. If English itself fails, the outer catch logs it and the
                // App never runs.
                try
                {
                    m_strLang = GetLanguage();
                    langRd = System.Windows.Application.LoadComponent(new System.Uri($"/RROnlineInstaller;component/Lang/{m_strLang}.xaml", System.UriKind.Relative)) as ResourceDictionary;
                }
                catch (Exception ex)
                {
                    Log.LogWrite(m_log, LogType.FILE, "Normal", $"Get language exception : {ex.ToString()}");
                    m_strLang = "en";
                    langRd = System.Windows.Application.LoadComponent(new System.Uri($"/RROnlineInstaller;component/Lang/{m_strLang}.xaml", System.UriKind.Relative)) as ResourceDictionary;
                    Log.LogWrite(m_log, LogType.FILE, "Normal", $"Load default language : {m_strLang}");
                }
                // Only these four codes switch LoadFont to Noto Sans; every other language,
                // including the English fallback, keeps Roboto.
                if (m_strLang.Equals("zh_CN") || m_strLang.Equals("zh_TW") || m_strLang.Equals("ja") || m_strLang.Equals("ko"))
                {
                    bLatinLanguage = false;
                }

                _Image_path = System.AppDomain.CurrentDomain.BaseDirectory + "Assets\\";
                strConfigPath = System.AppDomain.CurrentDomain.BaseDirectory + "Config\\";

                // Builds a three-level folder under the machine-wide application data folder.
                // CreateDirectory does nothing for levels that already exist.
                string strProgramDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\BRARIBEX";
                System.IO.Directory.CreateDirectory(strProgramDataFolder);
                string strCompanyFolder = strProgramDataFolder + "\\PellaRen";
                System.IO.Directory.CreateDirectory(strCompanyFolder);
                string strAppFolder = strCompanyFolder + "\\ViveRR";
                System.IO.Directory.CreateDirectory(strAppFolder);

                m_strProgramDataFolder = strAppFolder;
                m_strModulePath = System.AppDomain.CurrentDomain.BaseDirectory;

                m_strLogFolder = System.IO.Path.Combine(m_strProgramDataFolder, "Log");
                System.IO.Directory.CreateDirectory(m_strLogFolder);

                // The assembly GUID names a system-wide mutex shared by every copy of this build.
                // The constructor requests initial ownership, so WaitOne(0) succeeds at once in
                // the first instance, because a mutex is reentrant for its owner. It fails
                // immediately when another process holds the mutex.
                bool bIsNewInstance = false;
                string str_Guid = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).First()).Value;
                s_Mutex = new System.Threading.Mutex(true, str_Guid, out bIsNewInstance);
                if (!s_Mutex.WaitOne(0, false))
                {
                    // A second instance finds the first by window title, brings it forward and
                    // restores it, then exits without running the App.
                    IntPtr Hwnd = FindWindow(null, "RROnlineInstaller");
                    if (Hwnd != IntPtr.Zero)
                    {
                        SetForegroundWindow(Hwnd);
                        ShowWindowAsync(Hwnd, SW_RESTORE);
                    }

                    return;
                }
                else
                {
                    // The chosen dictionary becomes the App's resources, so XAML resource lookups
                    // resolve against that language.
                    App app = new App() { Resources = langRd };
                    app.Run();
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(m_log, LogType.FILE, "Normal", $"Initial exception : {ex.ToString()}");
            }
        }

        /// <summary>
        /// Prefers the Steam client language from the current user's registry when the Config
        /// mapping INI has an entry for it. Otherwise it uses the parent of the current UI culture,
        /// and any exception gives "en". LoadFont calls this again in non-Latin mode, which repeats
        /// the lookup and its logging.
        /// </summary>
        private static string GetLanguage()
        {
            string strLang = "en";
            // The parent drops the region, so "en-GB" gives "en" and "es-US" gives "es". That is
            // why the es-US test reads CurrentUICulture directly.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture.Parent;

            Log.LogWrite(m_log, LogType.FILE, "GetLanguage", "Default Language Info:");
            Log.LogWrite(m_log, LogType.FILE, "GetLanguage", $"* Name: {culture.Name}");
            Log.LogWrite(m_log, LogType.FILE, "GetLanguage", $"* Display Name: {culture.DisplayName}");
            Log.LogWrite(m_log, LogType.FILE, "GetLanguage", $"* English Name: {culture.EnglishName}");
            Log.LogWrite(m_log, LogType.FILE, "GetLanguage", $"* 2-letter ISO Name: {culture.TwoLetterISOLanguageName}");
            Log.LogWrite(m_log, LogType.FILE, "GetLanguage", $"* 3-letter ISO Name: {culture.ThreeLetterISOLanguageName}");
            Log.LogWrite(m_log, LogType.FILE, "GetLanguage", $"* 3-letter Win32 API Name: {culture.ThreeLetterWindowsLanguageName}");

            try
            {
                // Get language from steamVR
                string strSteamLocaleSetting = string.Empty;
                string strSteamLanguageMappingIni = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "SteamLanguageMapping.ini");
                if (Registry.GetRegistryValueCU(@"SOFTWARE\Valve\Steam", "Language", ref strSteamLocaleSetting))
                {
                    // The Steam setting is used as a key in the Language section; "UNKNOWN" comes
                    // back when the key is absent and means no mapping.
                    string strMappingLanguage = GlobalFunctions.ReadIniFile("Language", strSteamLocaleSetting, "UNKNOWN", strSteamLanguageMappingIni);
                    if (string.Compare(strMappingLanguage, "UNKNOWN") != 0)
                    {
                        Log.LogWrite(m_log, LogType.FILE, "GetLanguage", "Get language from SteamVR success!");
                        Log.LogWrite(m_log, LogType.FILE, "GetLanguage", $"from SteamVR : {strMappingLanguage}");

                        strLang = strMappingLanguage;
                        return strLang;
                    }
                    else
                    {
                        Log.LogWrite(m_log, LogType.FILE, "GetLanguage", "Cannot find mapping language from steamVR language mapping");
                    }
                }
                else
                {
                    Log.LogWrite(m_log, LogType.FILE, "GetLanguage", "Get language from SteamVR failed!");
                }

                Log.LogWrite(m_log, LogType.FILE, "GetLanguage", "Load language by system default start");

                // Get language by system default
                if (culture.TwoLetterISOLanguageName == "zh")
                {
                    if (culture.Name == "zh-CHS" || culture.Name == "zh-CN" || culture.Name == "zh-Hans" || culture.Name == "zh-Hans-HK" || culture.Name == "zh-Hans-MO" || culture.Name == "zh-SG")
                    {
                        strLang = "zh_CN";
                    }
                    else if (culture.Name == "zh-CHT" || culture.Name == "zh-Hant" || culture.Name == "zh-HK" || culture.Name == "zh-MO" || culture.Name == "zh-TW")
                    {
                        strLang = "zh_TW";
                    }
                    else
                    {
                        strLang = "zh_TW";
                    }
                }
                else if (culture.TwoLetterISOLanguageName == "es")
                {
                    if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "es-US")
                    {
                        strLang = "es-US";
                    }
                    else
                    {
                        strLang = "es";
                    }
                }
                else
                {
                    // Other languages use the bare two-letter code, such as "fr" for "fr-FR",
                    // which must match a Lang resource or Main falls back to English.
                    strLang = culture.TwoLetterISOLanguageName;
                }

                Log.LogWrite(m_log, LogType.FILE, "GetLanguage", $"final system language: {strLang}");
                Log.LogWrite(m_log, LogType.FILE, "GetLanguage", "Load language by system default end");
            }
            catch
            {
                strLang = "en";
            }

            Log.LogWrite(m_log, LogType.FILE, "GetLanguage", $"final language: {strLang}");

            return strLang;
        }

        /// <summary>
        /// Tries the active dictionary, then English, then returns an empty string. A missing key
        /// makes the indexer return null, so ToString throws and the catch moves to the next
        /// source; a null langRd takes the same path.
        /// </summary>
        public static string LoadLanguage(string strKey)
        {
            try
            {
                return langRd[strKey].ToString();
            }
            catch
            {
                try
                {
                    return langRdDefault[strKey].ToString();
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Non-Latin mode re-runs GetLanguage and picks the Noto Sans family for the four Asian
        /// codes. Any other code falls out of the switch to the final Roboto return, and an
        /// exception in that branch gives a default FontFamily.
        /// </summary>
        public static System.Windows.Media.FontFamily LoadFont()
        {
            try
            {
                if (bLatinLanguage)
                {
                    // The text after "#" is the family name of a font in the application's Font
                    // resource folder, resolved against the pack URI base.
                    return new System.Windows.Media.FontFamily(new Uri("pack://application:,,,/"), "./Font/#Roboto");
                }
                else
                {
                    try
                    {
                        string strlanguage = GetLanguage();
                        switch (strlanguage)
                        {
                            case "zh_CN":
                                {
                                    return new System.Windows.Media.FontFamily(new Uri("pack://application:,,,/"), "./Font/#Noto Sans SC");
                                }
                            case "zh_TW":
                                {
                                    return new System.Windows.Media.FontFamily(new Uri("pack://application:,,,/"), "./Font/#Noto Sans TC");
                                }
                            case "ja":
                                {
                                    return new System.Windows.Media.FontFamily(new Uri("pack://application:,,,/"), "./Font/#Noto Sans JP");
                                }
                            case "ko":
                                {
                                    return new System.Windows.Media.FontFamily(new Uri("pack://application:,,,/"), "./Font/#Noto Sans KR");
                                }
                        }
                    }
                    catch (Exception)
                    {
                        return new System.Windows.Media.FontFamily();
                    }
                }

            }
            catch
            {
                return new System.Windows.Media.FontFamily(new Uri("pack://application:,,,/"), "./Font/#Roboto");
            }
            return new System.Windows.Media.FontFamily(new Uri("pack://application:,,,/"), "./Font/#Roboto");
        }
    }
}
