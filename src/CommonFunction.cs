/*
 * Static helpers for folder paths, colors, images, processes and folder permissions. UpdateImage
 * reads Startup._Image_path, which Startup.Main sets, so it works only after Main has run. Most
 * helpers catch exceptions and return a fallback value (empty string, opaque black, false or -1)
 * instead of throwing.
 */
using Microsoft.Win32;
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace RROnlineInstaller
{
    class CommonFunction
    {
        [System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// Returns the parent directory's full path, so "C:\a\b" gives "C:\a". A root such as "C:\"
        /// has no parent and yields an empty string. Null, empty and invalid paths that make
        /// GetParent throw also yield an empty string.
        /// </summary>
        public static string GetUpperFolder(string strFolder)
        {
            if(!string.IsNullOrEmpty(strFolder))
            {
                try
                {
                    System.IO.DirectoryInfo parent = System.IO.Directory.GetParent(strFolder);
                    if (parent != null)
                    {
                        return parent.FullName;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                catch
                {
                    return string.Empty;
                }                
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Accepts "RGB", "ARGB", "RRGGBB" or "AARRGGBB", with or without "#". Short forms double
        /// each digit, so "#F0A" becomes FF, 00, AA and gives alpha 255, red 255, green 0, blue
        /// 170. Any other length keeps the defaults and returns opaque black, as do null input and
        /// non-hex digits through the catch.
        /// </summary>
        public static Color ColorFromString(string htmlColor)
        {
            try
            {
                htmlColor = htmlColor.Replace("#", "");
                byte a = 255;
                byte r = 0;
                byte g = 0;
                byte b = 0;
                switch (htmlColor.Length)
                {
                    case 3:
                        r = byte.Parse(new string(htmlColor[0], 2), System.Globalization.NumberStyles.HexNumber);
                        g = byte.Parse(new string(htmlColor[1], 2), System.Globalization.NumberStyles.HexNumber);
                        b = byte.Parse(new string(htmlColor[2], 2), System.Globalization.NumberStyles.HexNumber);
                        break;
                    case 4:
                        a = byte.Parse(new string(htmlColor[0], 2), System.Globalization.NumberStyles.HexNumber);
                        r = byte.Parse(new string(htmlColor[1], 2), System.Globalization.NumberStyles.HexNumber);
                        g = byte.Parse(new string(htmlColor[2], 2), System.Globalization.NumberStyles.HexNumber);
                        b = byte.Parse(new string(htmlColor[3], 2), System.Globalization.NumberStyles.HexNumber);
                        break;
                    case 6:
                        r = byte.Parse(htmlColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                        g = byte.Parse(htmlColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                        b = byte.Parse(htmlColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                        break;
                    case 8:
                        a = byte.Parse(htmlColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                        r = byte.Parse(htmlColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                        g = byte.Parse(htmlColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                        b = byte.Parse(htmlColor.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
                        break;
                }
                return Color.FromArgb(a, r, g, b);
            }
            catch(Exception)
            {
                return Color.FromArgb(255, 0, 0, 0);
            }
        }

        /// <summary>
        /// Writes only red, green and blue as two uppercase hex digits each, so alpha is dropped:
        /// alpha 128 with RGB 255, 16, 0 becomes "#FF1000".
        /// </summary>
        public static String StringFromColor(Color bg_color)
        {
            try
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", bg_color.R, bg_color.G, bg_color.B);
            }
            catch(Exception)
            {
                return "#FFFF00";
            }
        }

        /// <summary>
        /// The name is appended straight to the Assets path, so it must be a file name or a
        /// relative subpath. A missing file or any load error returns false and leaves the
        /// control's current source unchanged.
        /// </summary>
        public static bool UpdateImage(System.Windows.Controls.Image sender, string name)
        {
            try
            {
                if (!System.IO.File.Exists(Startup._Image_path + name))
                {
                    return false;
                }

                var uriSource = new System.Uri(Startup._Image_path + name, System.UriKind.Absolute);
                sender.Source = new System.Windows.Media.Imaging.BitmapImage(uriSource);
                return true;
            }
            catch(Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// The loop body runs at most once, so this only tests whether GetProcessesByName found any
        /// match. That call expects the name without ".exe".
        /// </summary>
        public static bool IsProcessAliveByName(string strName)
        {
            bool bret = false;
            System.Array arrProcess = System.Diagnostics.Process.GetProcessesByName(strName);
            for (int i = 0; i < arrProcess.Length; i++)
            {
                bret = true;
                break;
            }
            return bret;
        }

        /// <summary>
        /// Starts ICACLS with a hidden window (show command 0). It grants full control, inherited
        /// by files (OI) and subfolders (CI), to the given security identifier, and re-enables
        /// inheritance. The result is the ShellExecute value, returned without waiting for ICACLS
        /// to finish, or -1 if launching throws.
        /// </summary>
        public static int OpenFolderAccessRight(string strFolderPath)
        {
            try
            {
                string strExeFile = "ICACLS.exe";
                string strSafePath = (strFolderPath ?? string.Empty).Replace("\"", string.Empty);
                // A trailing backslash would sit right before the closing quote and be parsed as
                // an escaped quote, so it is doubled: C:\x\ becomes C:\x\\. Null input becomes an
                // empty path.
                if (strSafePath.EndsWith("\\"))
                {
                    strSafePath += "\\";
                }
                string strParameter = string.Format("\"{0}\" /grant \"*S-1-5-32-545\":(OI)(CI)F /inheritance:e", strSafePath);
                return (int)ShellExecute(IntPtr.Zero, null, strExeFile, strParameter, null, 0);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
