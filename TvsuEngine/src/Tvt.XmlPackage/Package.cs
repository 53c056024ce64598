using System;
using System.Xml.Serialization;

namespace Tvt.XmlPackage
{
    /// <summary>
    /// A package of the repository index, database.xml.
    /// </summary>
    public class Package
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// The machine types (the first four characters of an MTM) that the package is for.
        /// </summary>
        [XmlArrayItem("MachineType")]
        public string[] MachineTypes { get; set; }

        /// <summary>
        /// The operating systems it supports; none given means all.
        /// </summary>
        [XmlArrayItem("Os")]
        public string[] Os { get; set; }

        /// <summary>
        /// In bytes.
        /// </summary>
        public long Size { get; set; }

        public DateTime? Expires { get; set; }

        public bool Hide { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// The license file's name in the package folder.
        /// </summary>
        public string License { get; set; }

        /// <summary>
        /// The readme file's name in the package folder.
        /// </summary>
        public string Readme { get; set; }

        /// <summary>
        /// The package folder in the repository.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The install command line, run in the package folder.
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// Null when the package needs no reboot.
        /// </summary>
        public Reboot Reboot { get; set; }

        [XmlArrayItem("Package")]
        public Package[] Coreqs { get; set; }
    }

    public class Reboot
    {
        public RebootType Type { get; set; }
    }

    /// <summary>
    /// REBOOT_ALWAYS and REBOOT_REQUIRED: the installer restarts the machine itself, so the user
    /// is asked before the install. REBOOT_SUGGESTED: the install needs a restart that the
    /// installer leaves to Tvsu, which asks for it after the install.
    /// </summary>
    public enum RebootType
    {
        REBOOT_ALWAYS, REBOOT_REQUIRED, REBOOT_SUGGESTED
    }
}
