/*
 * Writes timestamped log lines either to the console or to one file per name per day under the
 * local application data folder. The console path skips level filtering entirely. The file path
 * drops any message whose level is above a threshold, which is loaded lazily from a DWORD
 * "LogLevel" value under a current-user registry key. Valid stored levels are 1 to 4, and anything
 * else falls back to 2. WriteLevel updates both the registry and the cached threshold. InitConsole
 * and FreeConsole switch writes between console and files.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using MideRia.Tools;

namespace MideRia
{
    public static class Logger
    {
        /// <summary>
        /// Relative folder appended to LocalApplicationData; every log file lands directly in it.
        /// </summary>
        private const string LOGPATH = @"SollaNo\CynoNor VoiceWriter\Log\";
        internal const string SUB_KEY_PATH = @"SOFTWARE\SollaNo\AIPPJr";

        /// <summary>
        /// Serializes file appends so concurrent writers don't collide on the same daily file.
        /// </summary>
        private static readonly object m_sLockFlag = new object();
        /// <summary>
        /// Zero means the threshold has not been read yet; IsNeedWritelog loads it on first use,
        /// and WriteLevel overwrites it.
        /// </summary>
        private static int _log_level = 0;
        private static readonly string logPath;
        private static bool isWriteToConsole = false;

        static Logger()
        {
            try
            {
                logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), LOGPATH);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public static string GetLogPath()
        {
            return logPath;
        }

        /// <summary>
        /// The date goes between the file name and its extension, and ".log" is used when there is
        /// none. For example, "Startup" becomes Startup followed by the yyyyMMdd date and ".log".
        /// </summary>
        public static void WriteLog(string fileName, LOG_LEVEL level, string log)
        {
            // In console mode every message is printed, whatever its level.
            if (isWriteToConsole)
            {
                string ts = DateTime.Now.ToString("HH:mm:ss:fff", CultureInfo.InvariantCulture);
                Console.WriteLine($"[{ts}] ({(int)level}) {log}");
            }
            else if (IsNeedWritelog(level))
            {
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
                string filePrefix = Path.GetFileNameWithoutExtension(fileName);
                string fileExt = Path.GetExtension(fileName);
                if (string.IsNullOrEmpty(fileExt)) fileExt = ".log";
                string today = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                string filePath = Path.Combine(logPath, filePrefix + today + fileExt);
                // Only the append itself is locked; directory creation and path building run
                // outside the lock.
                lock (m_sLockFlag)
                {
                    // Write failures are swallowed, so logging never throws into the caller.
                    try
                    {
                        using (var stream = File.AppendText(filePath))
                        {
                            string ts = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:fff", CultureInfo.InvariantCulture);
                            stream.WriteLine($"[{ts}] ({level}) {log}");
                        }
                    }
                    catch { }
                }
            }
        }

        private static bool IsNeedWritelog(LOG_LEVEL iLevel)
        {
            // GetLogLevel never returns 0, so the registry is read only once unless WriteLevel has
            // already set the cache.
            if (_log_level == 0) _log_level = (int)GetLogLevel();
            // Higher numbers are more verbose, and a message is kept only when its level is at or
            // below the threshold. With a threshold of 2, a level-3 message is dropped.
            if (iLevel > (LOG_LEVEL)_log_level)
                return false;
            return true;
        }

        /// <summary>
        /// Clamps the cached value into 1..4 and reports LL_SERIOUS_ERROR while the threshold has
        /// not been loaded yet (0).
        /// </summary>
        public static LOG_LEVEL GetLogLevelNow()
        {
            if (_log_level > 4)
                return LOG_LEVEL.LL_TRACE_LOG;
            else if (_log_level < 1)
                return LOG_LEVEL.LL_SERIOUS_ERROR;
            else
                return (LOG_LEVEL)_log_level;
        }

        /// <summary>
        /// A missing key, a missing value or a non-DWORD value all give 0, which then becomes 2. An
        /// out-of-range value such as 7 also becomes 2, and any registry exception leaves the
        /// default in place.
        /// </summary>
        public static LOG_LEVEL GetLogLevel()
        {
            int logLevel = 0;
            try
            {
                var key = Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH);
                if (key != null)
                {
                    var value = key.GetValue("LogLevel");
                    if (value != null)
                    {
                        var valueKind = key.GetValueKind("LogLevel");
                        if (valueKind != RegistryValueKind.DWord)
                        {
                            logLevel = 0;
                        }
                        else
                        {
                            logLevel = Convert.ToInt32(value);
                        }
                    }
                    else
                    {
                        logLevel = 0;
                    }
                    key.Close();
                    key.Dispose();
                    key = null;
                }
            }
            catch { }

            logLevel = logLevel == 0 ? 2 : logLevel; //default is LL_SUB_FUNC
            if (logLevel > 4 || logLevel < 1)
                logLevel = 2;

            return (LOG_LEVEL)logLevel;
        }

        /// <summary>
        /// Rejects levels outside 1..4. It opens the key writable, or creates it when absent, and
        /// returns false if either attempt fails or throws.
        /// </summary>
        public static bool WriteLevel(LOG_LEVEL level = LOG_LEVEL.LL_SUB_FUNC)
        {
            int logLevel = (int)level;
            if (logLevel > 4 || logLevel < 1)
                return false;
            try
            {
                var key = Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH, true);
                if (key != null)
                {
                    key.SetValue("LogLevel", logLevel);
                    key.Close();
                    key.Dispose();
                    key = null;
                }
                else
                {
                    key = Registry.CurrentUser.CreateSubKey(SUB_KEY_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (key != null)
                    {
                        key.SetValue("LogLevel", logLevel);
                        key.Close();
                        key.Dispose();
                        key = null;
                    }
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            // The cache is updated only after the registry write succeeds, so later filtering uses
            // the new level without a reread.
            _log_level = logLevel;
            return true;
        }

        /// <summary>
        /// An existing valid DWORD level (1..4) is left untouched and true is returned. Otherwise
        /// LL_SUB_FUNC is written, and the result of that write is returned.
        /// </summary>
        public static bool TrySetDefaultLogLevel()
        {
            bool hasSetBefore = false;

            try
            {
                var key = Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH);
                if (key != null)
                {
                    var value = key.GetValue("LogLevel");
                    if (value != null)
                    {
                        var valueKind = key.GetValueKind("LogLevel");
                        if (valueKind == RegistryValueKind.DWord)
                        {
                            var logLevel = Convert.ToInt32(value);
                            if (logLevel > 0 && logLevel <= 4)
                                hasSetBefore = true; // If log has been set before, won't modify the value
                        }
                    }

                    key.Close();
                    key.Dispose();
                }
            }
            catch { }

            if (hasSetBefore)
                return true;
            else
                return WriteLevel(LOG_LEVEL.LL_SUB_FUNC);
        }

        /// <summary>
        /// Returns true only when a new console was allocated. When attaching to an existing
        /// console succeeds, console output is still turned on but false is returned.
        /// </summary>
        public static bool InitConsole()
        {
            //For VS debug phase, we create console window.
            if (!Win32.AttachConsole(-1))
            {
                isWriteToConsole = Win32.AllocConsole();
                return isWriteToConsole;
            }
            else
            {
                isWriteToConsole = true;
                return false;
            }
        }

        /// <summary>
        /// Releases the console only if console mode is active, which sends later writes back to
        /// the daily files.
        /// </summary>
        public static void FreeConsole()
        {
            if (isWriteToConsole)
            {
                Win32.FreeConsole();
                isWriteToConsole = false;
            }
        }
    }
}
