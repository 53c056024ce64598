using System;
using System.IO;
using System.Linq;
using System.Management;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.Util.Log;

namespace Tvsu.Util
{
    public static class Tools
    {
        /// <summary>
        /// The process name of the splash screen shown while the kernel starts.
        /// </summary>
        private const string SPLASH_PROCESS = "TvsuSplash";

        public enum Vendor { Unknown, Uke, Maxdata }

        /// <summary>
        /// The system vendor from the DMI tables, through WMI; Unknown when that fails.
        /// </summary>
        public static Vendor SystemVendor
        {
            get
            {
                string manufacturer = QueryWmi("Win32_ComputerSystem", "Manufacturer");
                foreach (Vendor vendor in Enum.GetValues(typeof(Vendor)))
                {
                    if (manufacturer.IndexOf(vendor.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return vendor;
                    }
                }
                return Vendor.Unknown;
            }
        }

        /// <summary>
        /// a followed by b; null counts as empty.
        /// </summary>
        public static Update[] JoinLists(Update[] a, Update[] b)
        {
            return (a ?? new Update[0]).Concat(b ?? new Update[0]).ToArray();
        }

        /// <summary>
        /// True for "YES" or "TRUE" in any case.
        /// </summary>
        public static bool ParseTrueFalse(string s)
        {
            return "YES".Equals(s, StringComparison.OrdinalIgnoreCase) || "TRUE".Equals(s, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes the downloaded packages.
        /// </summary>
        public static void SUExitEnvironment()
        {
            string downloads = EnvironmentManager.Instance.DownloadDirectory;
            try
            {
                if (Directory.Exists(downloads))
                {
                    Directory.Delete(downloads, true);
                }
            }
            catch (Exception e)
            {
                TvsuLogger.Instance.Severe("Could not delete " + downloads, e);
            }
        }

        /// <summary>
        /// Ends the splash screen's process when one runs.
        /// </summary>
        public static void KillSplash()
        {
            foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcessesByName(SPLASH_PROCESS))
            {
                process.Kill();
            }
        }

        /// <summary>
        /// The property of the first instance of a WMI class, empty when WMI cannot tell.
        /// </summary>
        internal static string QueryWmi(string wmiClass, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        return Convert.ToString(item[property]).Trim();
                    }
                }
            }
            catch (Exception e)
            {
                TvsuLogger.Instance.Info("WMI " + wmiClass + "." + property + " is not available.", e);
            }
            return "";
        }
    }
}
