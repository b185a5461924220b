/*
 * Appends one timestamped line per call, tagged with the calling member, to a log file named by
 * the current date, and reports failure as false instead of throwing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PosAgent.Core.Utils
{
    public static class Logger
    {
        private static readonly object _writeLock = new object();

        /// <summary>
        /// This is a path template: each "yyyyMMdd" in it is replaced by the current date when
        /// writing, so a value without that token sends every day to one file. When it is empty,
        /// the first write fills it with a LocalApplicationData default.
        /// </summary>
        public static string LOG_PATH { get; set; } = string.Empty;

        public static bool WriteLog(string content, [CallerMemberName] string memberName = "")
        {
            try
            {
                #region 로그 폴더 생성
                if (string.IsNullOrEmpty(LOG_PATH))
                {
                    var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    var assemblyName = Assembly.GetEntryAssembly().GetName().Name;
                    LOG_PATH = $"{localAppDataPath}\\{assemblyName}\\Log\\yyyyMMdd.log";
                }

                FileUtil.CreateDirectory(LOG_PATH);
                #endregion

                #region 파일 경로 설정
                DateTime now = DateTime.Now;
                string currentDateStr = now.ToString("yyyyMMdd");
                string filePath = LOG_PATH.Replace("yyyyMMdd", currentDateStr);
                #endregion

                #region 작성할 문자열 설정
                string timestamp = now.ToString("yyyy-MM-dd HH:mm:ss");
                string logContent = $"[{timestamp}] [{memberName}] {content}{Environment.NewLine}";
                #endregion

                // 파일 I/O 이므로 전역 lock 을 잡고 쓴다.
                lock (_writeLock)
                {
                    // The lock covers only the append; the path setup above runs without it.
                    FileUtil.SaveFile(filePath, logContent);
                }

                return true;
            }
            catch (Exception)
            {
                // Any failure, including directory creation, is swallowed, and callers can only
                // check the returned flag.
                return false;
            }
        }
    }
}
