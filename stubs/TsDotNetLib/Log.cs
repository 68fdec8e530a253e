// Stand-in for the TsDotNetLib library, which no package registry serves: only the members that
// RROnlineInstaller calls, written from its callers.
using System;
using System.IO;

namespace TsDotNetLib
{
    public enum LogType
    {
        FILE,
    }

    /// <summary>
    /// A log bound to one file. Each write appends one timestamped line and creates the file's
    /// folder when it does not exist yet.
    /// </summary>
    public class Log
    {
        private readonly string m_strLogPath;
        private readonly string m_strName;
        private readonly object m_lock = new object();

        public Log(string strLogPath, string strName)
        {
            m_strLogPath = strLogPath;
            m_strName = strName;
        }

        public static void LogWrite(Log log, LogType type, string strCategory, string strText)
        {
            lock (log.m_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(log.m_strLogPath));
                File.AppendAllText(log.m_strLogPath, FormatLine(log.m_strName, strCategory, strText));
            }
        }

        internal static string FormatLine(string strName, string strCategory, string strText)
        {
            return $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{strName}] [{strCategory}] {strText}{Environment.NewLine}";
        }
    }
}
