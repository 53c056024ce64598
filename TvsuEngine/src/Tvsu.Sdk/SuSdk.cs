/*
 * Keeps the list of known updates and their statuses in updates.xml in the data directory.
 * SearchUpdates fills the list from the repository index, and the status setters record user
 * decisions and install results. DownloadUpdate copies a package folder to downloads/<Id>, and
 * InstallUpdate runs the package command from there. Each change rewrites the whole file under the
 * lock that guards the list. Callers download an update before they install it, because
 * InstallUpdate runs the package from the downloaded folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.Util.Log;
using Tvt.FileDownloader;
using Tvt.Helpcenter.LocalRepositoryIndexProcessor;
using Tvt.XmlPackage;

namespace Tvsu.Sdk
{
    /// <summary>
    /// Keeps every known update with its status in updates.xml in the data directory, searches
    /// the repository for this machine's updates, downloads and installs them.
    /// </summary>
    public class SuSdk
    {
        private const string UPDATES_FILE = "updates.xml";
        /// <summary>
        /// The file holds a List of Update under an "Updates" root element.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(List<Update>), new XmlRootAttribute("Updates"));
        /// <summary>
        /// This lock guards the list. Save is called only while it is held.
        /// </summary>
        private readonly object sync = new object();
        private readonly EnvironmentManager environment = EnvironmentManager.Instance;
        private readonly TvsuLogger logger = TvsuLogger.Instance;
        /// <summary>
        /// Shared by every method here; a reload replaces the whole list.
        /// </summary>
        private List<Update> updates;

        public SuSdk()
        {
            ReloadUpdateData();
        }

        private string UpdatesFile
        {
            // Read from DataDirectory on each use, so a change of DataDirectory makes later saves
            // go to the new folder.
            get { return Path.Combine(environment.DataDirectory, UPDATES_FILE); }
        }

        /// <summary>
        /// Reads updates.xml again.
        /// </summary>
        public void ReloadUpdateData()
        {
            lock (sync)
            {
                // The list is reset first, so a missing file leaves an empty list.
                updates = new List<Update>();
                if (File.Exists(UpdatesFile))
                {
                    using (FileStream file = File.OpenRead(UpdatesFile))
                    {
                        updates = (List<Update>)serializer.Deserialize(file);
                    }
                }
            }
        }

        /// <summary>
        /// INSTALLED gives INSTALL_FINISHED, FAILED gives INSTALL_FAILED and DOWNLOAD_FAILED,
        /// other statuses match exactly.
        /// </summary>
        public Update[] GetUpdatesByStatus(UpdateStatus status)
        {
            lock (sync)
            {
                // For example, FAILED returns both INSTALL_FAILED and DOWNLOAD_FAILED entries,
                // while READYTOINSTALL returns only READYTOINSTALL entries.
                return updates.Where(u => status == UpdateStatus.INSTALLED ? u.Status == UpdateStatus.INSTALL_FINISHED
                    : status == UpdateStatus.FAILED ? u.Status == UpdateStatus.INSTALL_FAILED || u.Status == UpdateStatus.DOWNLOAD_FAILED
                    : u.Status == status).ToArray();
            }
        }

        /// <summary>
        /// Reads the repository index and keeps the packages for this machine type that are not
        /// installed at the same version. Hidden and deferred ones stay as they are; the rest
        /// replace the previous search's entries as EXPIRED, NOTSUPPORTED or READYTOINSTALL.
        /// </summary>
        public void SearchUpdates()
        {
            // ReadPackages throws for an unreachable repository or an unreadable index. That
            // happens before the lock, so the stored list stays unchanged.
            Package[] packages = IndexProcessor.ReadPackages(environment.RepositoryLocation) ?? new Package[0];
            string mtm = environment.MTM;
            // Only the first four characters are matched. An eight-character MTM gives its first
            // four, and an empty MTM gives an empty machine type.
            string machineType = mtm.Length > 4 ? mtm.Substring(0, 4) : mtm;
            string os = environment.Os;
            lock (sync)
            {
                // Results of the previous search are dropped. Installed, failed, hidden, deferred,
                // resume and co-requisite entries survive.
                updates.RemoveAll(u => u.Status == UpdateStatus.READYTOINSTALL || u.Status == UpdateStatus.EXPIRED
                    || u.Status == UpdateStatus.NOTSUPPORTED);
                foreach (Package package in packages)
                {
                    // Packages that list no machine types are skipped, and matching ignores case.
                    if (package.MachineTypes == null || !package.MachineTypes.Any(m => string.Equals(m, machineType, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    // A package is skipped only at the same Id and Version. A newer version of a
                    // hidden or installed package is added again, and a failed package returns as
                    // a new entry beside its failed one.
                    if (updates.Any(u => u.Package.Id == package.Id && u.Package.Version == package.Version
                        && (u.Status == UpdateStatus.INSTALL_FINISHED || u.Status == UpdateStatus.COREQUISITED
                            || u.Status == UpdateStatus.HIDDEN || u.Status == UpdateStatus.DEFER)))
                    {
                        continue;
                    }
                    UpdateStatus status = UpdateStatus.READYTOINSTALL;
                    // Expiry is checked first, so a package that is both expired and unsupported
                    // is recorded as EXPIRED.
                    if (package.Expires.HasValue && package.Expires.Value < DateTime.Now)
                    {
                        status = UpdateStatus.EXPIRED;
                    }
                    else if (package.Os != null && package.Os.Length > 0
                        && !package.Os.Any(o => os.IndexOf(o, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        status = UpdateStatus.NOTSUPPORTED;
                    }
                    updates.Add(new Update { Package = package, Status = status });
                }
                // One save covers the whole search.
                Save();
            }
            logger.Info("Search found " + GetUpdatesByStatus(UpdateStatus.READYTOINSTALL).Length + " updates to install.");
        }

        /// <summary>
        /// Copies the package folder of the repository to downloads/.
        /// </summary>
        public void DownloadUpdate(Update u)
        {
            try
            {
                // The package's Path inside the repository is copied to downloads/<Id>.
                CopyDirectory(Path.Combine(environment.RepositoryLocation, u.Package.Path), PackageDirectory(u));
            }
            catch (Exception e)
            {
                logger.Severe("Download of " + u.Title + " failed.", e);
                SetStatus(u, UpdateStatus.DOWNLOAD_FAILED, true);
                // Only the message of the original exception is kept; the exception itself goes to
                // the log.
                throw new DownloadException("Download of " + u.Title + " failed: " + e.Message);
            }
        }

        /// <summary>
        /// Runs the package's command in its downloaded folder.
        /// </summary>
        public void InstallUpdate(Update u)
        {
            // Stays INSTALL_FAILED for any exception or nonzero exit code.
            UpdateStatus status = UpdateStatus.INSTALL_FAILED;
            try
            {
                string command = u.Package.Command.Trim();
                // A quoted program ends at the closing quote, otherwise at the first space. For
                // "\"setup x.exe\" /s" the program is "setup x.exe" with arguments "/s"; a command
                // with no space is all program.
                int end = command.StartsWith("\"") ? command.IndexOf('"', 1) : command.IndexOf(' ');
                string program = end < 0 ? command.Trim('"') : command.Substring(0, end).Trim('"');
                string arguments = end < 0 ? "" : command.Substring(end + 1).Trim();
                string directory = PackageDirectory(u);
                // The program is taken from the package folder when it exists there, otherwise it
                // is started as written.
                if (File.Exists(Path.Combine(directory, program)))
                {
                    program = Path.Combine(directory, program);
                }
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(program, arguments);
                info.UseShellExecute = false;
                info.WorkingDirectory = directory;
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(info))
                {
                    // This blocks the caller until the installer exits.
                    process.WaitForExit();
                    logger.Info(u.Title + " install exit code: " + process.ExitCode);
                    if (process.ExitCode == 0)
                    {
                        // Co-requisites that were added with IsSpecified false are recorded as
                        // COREQUISITED instead of INSTALL_FINISHED.
                        status = u.IsSpecified ? UpdateStatus.INSTALL_FINISHED : UpdateStatus.COREQUISITED;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Severe("Install of " + u.Title + " failed.", e);
            }
            // The date is stamped on success and on failure alike.
            SetStatus(u, status, true);
        }

        public void DeferUpdate(Update u)
        {
            SetStatus(u, UpdateStatus.DEFER, false);
        }

        /// <summary>
        /// Keeps the updates that an interrupted install had still to do.
        /// </summary>
        public void SavePauseUpdates(Update[] install, Update[] defer)
        {
            foreach (Update u in install)
            {
                SetStatus(u, UpdateStatus.RESUMEINSTALL, false);
            }
            foreach (Update u in defer)
            {
                SetStatus(u, UpdateStatus.RESUMEDEFERRED, false);
            }
        }

        public void DeletePauseUpdates()
        {
            RemoveAll(u => u.Status == UpdateStatus.RESUMEINSTALL || u.Status == UpdateStatus.RESUMEDEFERRED);
        }

        public void DeclineUpdate(Update u)
        {
            SetStatus(u, UpdateStatus.HIDDEN, false);
        }

        public void RestoreDeclinedUpdates(Update[] ups)
        {
            foreach (Update u in ups)
            {
                // They return as READYTOINSTALL, so the next SearchUpdates removes them and adds
                // them again from the index.
                SetStatus(u, UpdateStatus.READYTOINSTALL, false);
            }
        }

        public void DeleteExpiredAndNotSupportedUpdates()
        {
            RemoveAll(u => u.Status == UpdateStatus.EXPIRED || u.Status == UpdateStatus.NOTSUPPORTED);
        }

        /// <summary>
        /// The full path of the package's license file, empty when it has none.
        /// </summary>
        public string GetLicense(Update u)
        {
            return RepositoryFile(u, u.Package.License);
        }

        /// <summary>
        /// The full path of the package's readme file, empty when it has none.
        /// </summary>
        public string GetReadme(Update u)
        {
            return RepositoryFile(u, u.Package.Readme);
        }

        public void ShutDownApplication()
        {
            lock (sync)
            {
                Save();
            }
        }

        /// <summary>
        /// Starts the program again.
        /// </summary>
        public static void RestartApplication()
        {
            System.Diagnostics.Process.Start(Assembly.GetEntryAssembly().Location);
        }

        private string RepositoryFile(Update u, string name)
        {
            // A null or empty name gives "" instead of a path.
            return string.IsNullOrEmpty(name) ? "" : Path.Combine(environment.RepositoryLocation, u.Package.Path, name);
        }

        private string PackageDirectory(Update u)
        {
            // Version is not part of the folder, so two versions of one package share it.
            return Path.Combine(environment.DownloadDirectory, u.Package.Id);
        }

        /// <summary>
        /// Sets the status of the update and of its stored entry, which is the same object or
        /// one read again with the same package and status; an update with no entry, such as a
        /// co-requisite, is added.
        /// </summary>
        private void SetStatus(Update u, UpdateStatus status, bool stamp)
        {
            lock (sync)
            {
                // The same object is looked up first. Otherwise the match is on Id, Version and
                // the current status, which is compared before it is overwritten below.
                Update entry = updates.Find(x => x == u) ?? updates.Find(x => x.Package.Id == u.Package.Id
                    && x.Package.Version == u.Package.Version && x.Status == u.Status);
                if (entry == null)
                {
                    entry = u;
                    updates.Add(u);
                }
                // Both the caller's object and the stored entry get the new status.
                u.Status = entry.Status = status;
                if (stamp)
                {
                    u.InstallDate = entry.InstallDate = DateTime.Now.Ticks;
                }
                Save();
            }
        }

        private void RemoveAll(Predicate<Update> match)
        {
            lock (sync)
            {
                updates.RemoveAll(match);
                Save();
            }
        }

        private void Save()
        {
            // The data directory is created first, so saving works before any folder exists.
            Directory.CreateDirectory(environment.DataDirectory);
            using (FileStream file = File.Create(UpdatesFile))
            {
                serializer.Serialize(file, updates);
            }
        }

        private static void CopyDirectory(string source, string target)
        {
            // Files are listed before the target is created, so a missing source throws without
            // creating anything.
            string[] files = Directory.GetFiles(source);
            Directory.CreateDirectory(target);
            foreach (string file in files)
            {
                // Existing files are overwritten, so a download repeated into the same folder
                // replaces the earlier copy.
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            foreach (string directory in Directory.GetDirectories(source))
            {
                CopyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)));
            }
        }
    }
}
