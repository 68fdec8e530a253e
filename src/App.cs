/*
 * Starts the WPF installer: creates the main window, merges English strings into application
 * resources, then shows or hides the window by the static silent-mode flag.
 */
using System;
using System.IO.Compression;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using IWshRuntimeLibrary;
using System.Security.Cryptography;
using System.Management;

namespace RROnlineInstaller
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // allways call base
                base.OnStartup(e);

                MainWindow Main = new MainWindow();

                // Relative component URI loads Lang/en.xaml compiled into the RROnlineInstaller
                // assembly.
                ResourceDictionary langRd = LoadComponent(new Uri("/RROnlineInstaller;component/Lang/en.xaml", UriKind.Relative)) as ResourceDictionary;

                System.Windows.Application.Current.Resources.MergedDictionaries.Add(langRd);

                if (RROnlineInstaller.Startup.m_bSilentMode)
                {
                    Main.Hide();
                }
                else
                {
                    Main.Show();
                }
            }
            catch (Exception)
            {
            }

            // Set outside the try, so it applies even when startup throws; a hidden window still
            // counts as open and keeps the process running.
            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;
        }
    }
}
