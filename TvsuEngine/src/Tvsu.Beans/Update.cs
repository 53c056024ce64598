using System.Xml.Serialization;
using Tvt.XmlPackage;

namespace Tvsu.Beans
{
    /// <summary>
    /// A package of the repository with what has happened to it on this machine.
    /// </summary>
    public class Update
    {
        public Package Package { get; set; }

        public UpdateStatus Status { get; set; }

        /// <summary>
        /// When it was installed or failed, in ticks.
        /// </summary>
        public long InstallDate { get; set; }

        /// <summary>
        /// True for an update the search found, false for one added as another's co-requisite.
        /// </summary>
        public bool IsSpecified { get; set; } = true;

        [XmlIgnore]
        public string Title
        {
            get { return Package.Title; }
        }
    }

    /// <summary>
    /// INSTALLED and FAILED are query names only: INSTALLED asks for INSTALL_FINISHED, FAILED
    /// for INSTALL_FAILED and DOWNLOAD_FAILED.
    /// </summary>
    public enum UpdateStatus
    {
        READYTOINSTALL, DEFER, HIDDEN, EXPIRED, NOTSUPPORTED, RESUMEINSTALL, RESUMEDEFERRED,
        INSTALL_FINISHED, INSTALL_FAILED, DOWNLOAD_FAILED, COREQUISITED, INSTALLED, FAILED
    }

    public class SystemProperties
    {
        public string Mtm { get; set; }

        public string Os { get; set; }

        public string OsLanguage { get; set; }
    }

    /// <summary>
    /// The schedule of the searches that susetsched.exe runs.
    /// </summary>
    public class SchedulerInfo
    {
        private static readonly string[] notifyOptionsKeys = { "DOWNLOADANDINSTALL", "NOTIFY", "DOWNLOADANDINSTALL -INCLUDEREBOOT" };

        public bool Enabled { get; set; }

        /// <summary>
        /// The day, such as "MONDAY".
        /// </summary>
        public string RunOnKey { get; set; } = "MONDAY";

        /// <summary>
        /// The time, "HH:MM:SS".
        /// </summary>
        public string RunAtKey { get; set; } = "12:00:00";

        /// <summary>
        /// "CRITICAL" or "RECOMMENDED".
        /// </summary>
        public string TypeOfUpdatesKey { get; set; } = "CRITICAL";

        /// <summary>
        /// Index 0 to 2 of the notify options.
        /// </summary>
        public int NotifyOptions { get; set; }

        public string NotifyOptionsKey
        {
            get { return notifyOptionsKeys[NotifyOptions]; }
        }
    }

    /// <summary>
    /// The summary shown on the Results screen.
    /// </summary>
    public class ResultsInfo
    {
        public ResultsInfo(int installed, Update[] updates, int failed, int deferred, int hidden, bool rebootNeeded)
        {
            Installed = installed;
            Updates = updates;
            Failed = failed;
            Deferred = deferred;
            Hidden = hidden;
            RebootNeeded = rebootNeeded;
        }

        public int Installed { get; private set; }

        public Update[] Updates { get; private set; }

        public int Failed { get; private set; }

        public int Deferred { get; private set; }

        public int Hidden { get; private set; }

        public bool RebootNeeded { get; private set; }
    }
}
