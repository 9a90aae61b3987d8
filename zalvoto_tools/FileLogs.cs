using System;
using System.IO;

namespace zalvoto_tools
{
    /// <summary>Dated log lines in the logs folder beside the executable, a file for each source and day.</summary>
    public static class FileLogs
    {
        private static readonly string LogDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
        private static readonly object Sync = new object();

        public static void CreateLogs()
        {
            Directory.CreateDirectory(LogDir);
        }

        public static void WriteLog(string source, string text)
        {
            lock (Sync)
            {
                CreateLogs();
                DateTime now = DateTime.Now;
                File.AppendAllText(Path.Combine(LogDir, source + "_" + now.ToString("yyyyMMdd") + ".log"), now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }
    }
}
