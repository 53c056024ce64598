using System;
using System.IO;
using System.Text;
using Tvsu.Environment;

namespace Tvsu.Util.Log
{
    /// <summary>
    /// The one logger of Tvsukernel and TvsuCommandLauncher. Appends timestamped lines with
    /// their level to tvsu.log in the data directory; the file is shared for writing by both
    /// programs, so every line is written at the current end of the file.
    /// </summary>
    public sealed class TvsuLogger
    {
        private const string LOG_FILE = "tvsu.log";
        private static readonly TvsuLogger instance = new TvsuLogger();
        private readonly object sync = new object();
        private FileStream stream;

        private TvsuLogger()
        {
        }

        public static TvsuLogger Instance
        {
            get { return instance; }
        }

        public void Fine(string message) { Write("FINE", message, null); }

        public void Fine(string message, Exception e) { Write("FINE", message, e); }

        public void Info(string message) { Write("INFO", message, null); }

        public void Info(string message, Exception e) { Write("INFO", message, e); }

        public void Severe(string message) { Write("SEVERE", message, null); }

        public void Severe(string message, Exception e) { Write("SEVERE", message, e); }

        /// <summary>
        /// Closes the log file; a later line opens it again.
        /// </summary>
        public void Close()
        {
            lock (sync)
            {
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }
        }

        private void Write(string level, string message, Exception e)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message
                + (e == null ? "" : " " + e) + System.Environment.NewLine;
            byte[] bytes = Encoding.UTF8.GetBytes(line);
            lock (sync)
            {
                try
                {
                    if (stream == null)
                    {
                        string directory = EnvironmentManager.Instance.DataDirectory;
                        Directory.CreateDirectory(directory);
                        stream = new FileStream(Path.Combine(directory, LOG_FILE), FileMode.OpenOrCreate,
                            FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                    }
                    stream.Seek(0, SeekOrigin.End);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // A log line that cannot be written is dropped; logging never stops the program.
                }
            }
        }
    }
}
