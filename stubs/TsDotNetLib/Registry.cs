// Stand-in for the TsDotNetLib library, which no package registry serves: only the members that
// RROnlineInstaller calls, written from its callers.
using Microsoft.Win32;

namespace TsDotNetLib
{
    public static class Registry
    {
        /// <summary>
        /// Reads a value under HKEY_LOCAL_MACHINE. Returns true and sets strValue when the value
        /// exists; otherwise returns false and leaves strValue as it was.
        /// </summary>
        public static bool GetRegistryValueLM(string strSubKey, string strValueName, ref string strValue)
        {
            return GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, strSubKey, strValueName, ref strValue);
        }

        /// <summary>
        /// The same as GetRegistryValueLM, under HKEY_CURRENT_USER.
        /// </summary>
        public static bool GetRegistryValueCU(string strSubKey, string strValueName, ref string strValue)
        {
            return GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, strSubKey, strValueName, ref strValue);
        }

        private static bool GetRegistryValue(RegistryKey root, string strSubKey, string strValueName, ref string strValue)
        {
            using (RegistryKey key = root.OpenSubKey(strSubKey))
            {
                object value = key?.GetValue(strValueName);
                if (value == null)
                    return false;
                strValue = value.ToString();
                return true;
            }
        }
    }
}
