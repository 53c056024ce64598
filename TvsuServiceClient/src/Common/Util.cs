using System;
using System.Security.Principal;
using Tvsu.Util.Log;

namespace Tvsu.Service.Common.Util
{
    public static class Environment
    {
        /// <summary>
        /// Windows NT 6 (Vista) or later.
        /// </summary>
        public static bool IsWindowsVista
        {
            get
            {
                OperatingSystem os = System.Environment.OSVersion;
                return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
            }
        }

        /// <summary>
        /// The current user is in the Administrator role.
        /// </summary>
        public static bool IsAdministrator
        {
            get { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
        }
    }

    /// <summary>
    /// The service part's name for the one logger, TvsuLogger.
    /// </summary>
    public static class ServiceLogger
    {
        public static TvsuLogger Instance
        {
            get { return TvsuLogger.Instance; }
        }
    }
}
