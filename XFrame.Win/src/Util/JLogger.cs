/*
 * Appends timestamped, level-tagged lines through one shared instance; every level goes through
 * Write, which picks the day's file from the current date.
 */
using System;
using System.IO;

namespace XFrame.Util
{
    /// <summary>
    /// Writes to a daily file, logs/yyyy-MM-dd.log in the program's folder.
    /// </summary>
    public class JLogger
    {
        private static readonly JLogger m_current = new JLogger();
        private readonly object m_lock = new object();

        public static JLogger Current
        {
            get { return m_current; }
        }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message, Exception ex)
        {
            // The exception's ToString, with its type, message and stack trace, follows the
            // message on the next lines.
            Write("ERROR", message + Environment.NewLine + ex);
        }

        public void Error(string message, string source, Exception ex)
        {
            Write("ERROR", "[" + source + "] " + message + Environment.NewLine + ex);
        }

        private void Write(string level, string message)
        {
            string folder = FileUtil.CombinePath(EnvironmentUtil.FolderPath4App, "logs");
            // The lock keeps writers in this process from interleaving their lines.
            // CreateDirectory runs on every call and does nothing when the folder already exists.
            lock (m_lock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    DateTime.Now.ToString("HH:mm:ss.fff") + " " + level + " " + message + Environment.NewLine);
            }
        }
    }
}
