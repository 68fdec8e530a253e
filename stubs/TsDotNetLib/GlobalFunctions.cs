// Stand-in for the TsDotNetLib library, which no package registry serves: only the members that
// RROnlineInstaller calls, written from its callers.
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace TsDotNetLib
{
    public static class GlobalFunctions
    {
        /// <summary>
        /// Reads key from [section] of an INI file. Section and key names ignore case, as in
        /// Windows; ';' and '#' start comment lines. Returns strDefault when the file, the section
        /// or the key is missing.
        /// </summary>
        public static string ReadIniFile(string strSection, string strKey, string strDefault, string strPath)
        {
            if (!File.Exists(strPath))
                return strDefault;

            bool bInSection = false;
            foreach (string strRawLine in File.ReadAllLines(strPath))
            {
                string strLine = strRawLine.Trim();
                if (strLine.Length == 0 || strLine.StartsWith(";") || strLine.StartsWith("#"))
                    continue;
                if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                {
                    bInSection = string.Equals(strLine.Substring(1, strLine.Length - 2).Trim(), strSection, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int nEqual = strLine.IndexOf('=');
                if (bInSection && nEqual > 0 && string.Equals(strLine.Substring(0, nEqual).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                    return strLine.Substring(nEqual + 1).Trim();
            }
            return strDefault;
        }

        /// <summary>
        /// Creates, or opens when the name is taken, an event that every user may wait on and set.
        /// An empty name makes an unnamed event. bCreatedNew tells whether it was newly created.
        /// </summary>
        public static EventWaitHandle CreateEventForEveryone(bool bManualReset, bool bInitialState, string strName, ref bool bCreatedNew)
        {
            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            security.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.FullControl, AccessControlType.Allow));
            EventResetMode mode = bManualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset;
            return new EventWaitHandle(bInitialState, mode, string.IsNullOrEmpty(strName) ? null : strName, out bCreatedNew, security);
        }
    }
}
