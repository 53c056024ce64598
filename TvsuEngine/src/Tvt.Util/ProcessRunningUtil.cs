using System.Diagnostics;

namespace Tvt.Util
{
    public static class ProcessRunningUtil
    {
        /// <summary>
        /// True when a process of that name (without ".exe") runs.
        /// </summary>
        public static bool IsProcessRunning(string name)
        {
            return Process.GetProcessesByName(name).Length > 0;
        }
    }

    public static class URLUtility
    {
        /// <summary>
        /// Opens the address with the shell.
        /// </summary>
        public static void RunURL(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
