/*
 * Holds the program's stored settings and a few values it detects about this machine. The settings
 * are read once from settings.xml in the executable's folder when the single instance is first
 * requested, and kept in memory. Every property setter writes the whole file back at once.
 * Detected values such as the MTM, the OS and the UI language are never written to the file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Tvsu.Beans;
using Tvsu.Util;

namespace Tvsu.Environment
{
    /// <summary>
    /// The stored settings, kept in settings.xml beside the executable.
    /// </summary>
    [XmlRoot("Settings")]
    public class Settings
    {
        /// <summary>
        /// These initializers are the defaults. XmlSerializer builds a Settings object through this
        /// constructor before it reads the file, so any element missing from settings.xml keeps its
        /// default value.
        /// </summary>
        public string RepositoryLocation { get; set; } = Path.Combine(EnvironmentManager.InstallDirectory, "repository");
        public string DataDirectory { get; set; } = Path.Combine(EnvironmentManager.InstallDirectory, "data");
        public string AskBeforeClosing { get; set; } = "YES";
        public bool DisplayUserInformation { get; set; } = true;
        public bool DisplayLicenseOnPickList { get; set; } = true;
        public bool DisplayLicenseOnSettings { get; set; } = true;
        public SchedulerInfo SchedulerInfo { get; set; } = new SchedulerInfo();
    }

    /// <summary>
    /// The program's settings and what it detects of this machine. Every set writes settings.xml.
    /// </summary>
    public sealed class EnvironmentManager
    {
        /// <summary>
        /// This lock is shared by Instance and Save. Creating the instance and writing the file
        /// therefore never overlap across threads.
        /// </summary>
        private static readonly object sync = new object();
        private static EnvironmentManager instance;
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Settings));
        private readonly Settings settings;
        /// <summary>
        /// Null until MTM is first read, after which it holds the cached WMI answer.
        /// </summary>
        private string mtm;

        private EnvironmentManager()
        {
            settings = new Settings();
            // Without a settings file, the defaults stay in memory only; nothing is written until
            // the first setter runs.
            if (File.Exists(SettingsFile))
            {
                using (FileStream file = File.OpenRead(SettingsFile))
                {
                    // An unreadable or malformed file throws out of the constructor. Instance then
                    // stays null, so the next call tries to read the file again.
                    settings = (Settings)serializer.Deserialize(file);
                }
            }
        }

        public static EnvironmentManager Instance
        {
            get
            {
                lock (sync)
                {
                    // The instance is created lazily under the lock, so the settings file is read
                    // once, on first access.
                    return instance ?? (instance = new EnvironmentManager());
                }
            }
        }

        /// <summary>
        /// The executable's folder.
        /// </summary>
        public static string InstallDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string UncServerProcess
        {
            get { return "UNCServer"; }
        }

        /// <summary>
        /// Set before an install that the user chose.
        /// </summary>
        public static bool PackageFromUser { get; set; }

        /// <summary>
        /// The settings always sit beside the executable, even when DataDirectory points somewhere
        /// else.
        /// </summary>
        private static string SettingsFile
        {
            get { return Path.Combine(InstallDirectory, "settings.xml"); }
        }

        public string RepositoryLocation
        {
            get { return settings.RepositoryLocation; }
            // Each setter updates memory first and then rewrites the whole file, so a failed write
            // still leaves the new value in memory.
            set { settings.RepositoryLocation = value; Save(); }
        }

        public string DataDirectory
        {
            get { return settings.DataDirectory; }
            set { settings.DataDirectory = value; Save(); }
        }

        /// <summary>
        /// The folder in the data directory that packages are downloaded to.
        /// </summary>
        public string DownloadDirectory
        {
            // Derived on every read and never stored, so it moves whenever DataDirectory changes.
            get { return Path.Combine(DataDirectory, "downloads"); }
        }

        public string AskBeforeClosing
        {
            get { return settings.AskBeforeClosing; }
            set { settings.AskBeforeClosing = value; Save(); }
        }

        public bool DisplayUserInformation
        {
            get { return settings.DisplayUserInformation; }
            set { settings.DisplayUserInformation = value; Save(); }
        }

        public bool DisplayLicenseOnPickList
        {
            get { return settings.DisplayLicenseOnPickList; }
            set { settings.DisplayLicenseOnPickList = value; Save(); }
        }

        public bool DisplayLicenseOnSettings
        {
            get { return settings.DisplayLicenseOnSettings; }
            set { settings.DisplayLicenseOnSettings = value; Save(); }
        }

        public SchedulerInfo SchedulerInfo
        {
            get { return settings.SchedulerInfo; }
            set { settings.SchedulerInfo = value; Save(); }
        }

        /// <summary>
        /// The machine type and model, detected once through WMI; empty when that fails.
        /// </summary>
        public string MTM
        {
            // Only null triggers a query. An empty result from a failed WMI query is cached as
            // well and is not asked for again.
            get { return mtm ?? (mtm = Tools.QueryWmi("Win32_ComputerSystemProduct", "Name")); }
            // Setting null makes the next read query WMI again.
            set { mtm = value; }
        }

        public string Os
        {
            get { return System.Environment.OSVersion.VersionString; }
        }

        public string OsLanguage
        {
            get { return CultureInfo.InstalledUICulture.Name; }
        }

        private void Save()
        {
            lock (sync)
            {
                // File.Create creates or truncates the file, so the serialized settings replace
                // the whole previous content.
                using (FileStream file = File.Create(SettingsFile))
                {
                    serializer.Serialize(file, settings);
                }
            }
        }
    }
}
