// Stand-in for the TsDotNetLib library, which no package registry serves: only the members that
// RROnlineInstaller calls, written from its callers.
using System;
using System.IO;

namespace TsDotNetLib
{
    /// <summary>
    /// One process-wide log file, opened by BeginLog and closed by StopLog. Lines are buffered
    /// until a flush; writes from any thread are serialised.
    /// </summary>
    public static class LogManager
    {
        private static readonly object s_lock = new object();
        private static StreamWriter s_writer = null;
        private static string s_strName = string.Empty;

        public static void BeginLog(string strFolder, string strName)
        {
            lock (s_lock)
            {
                if (s_writer != null)
                    return;
                Directory.CreateDirectory(strFolder);
                string strPath = Path.Combine(strFolder, $"{strName}_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
                s_writer = new StreamWriter(strPath, true);
                s_strName = strName;
            }
        }

        public static bool IsLogReady()
        {
            lock (s_lock)
            {
                return s_writer != null;
            }
        }

        public static void WriteLog(string strText, string strCategory)
        {
            lock (s_lock)
            {
                if (s_writer != null)
                    s_writer.Write(Log.FormatLine(s_strName, strCategory, strText));
            }
        }

        public static void WriteLogAndFlush(string strText, string strCategory)
        {
            lock (s_lock)
            {
                WriteLog(strText, strCategory);
                FlushLog(false);
            }
        }

        /// <summary>
        /// Writes the buffered lines to the file; with bClose the log is stopped as well.
        /// </summary>
        public static void FlushLog(bool bClose)
        {
            lock (s_lock)
            {
                if (s_writer != null)
                    s_writer.Flush();
                if (bClose)
                    StopLog();
            }
        }

        public static void StopLog()
        {
            lock (s_lock)
            {
                if (s_writer != null)
                    s_writer.Dispose();
                s_writer = null;
            }
        }
    }
}
