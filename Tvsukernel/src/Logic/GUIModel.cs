using System.IO;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.Sdk;
using Tvsukernel.Dialogs;

namespace Tvsukernel.Logic
{
    /// <summary>
    /// What the screens show and what the user chose. The persistent choices are the settings
    /// of EnvironmentManager; each Session one starts as its persistent value, and setting a
    /// license notice's persistent value also sets its Session one.
    /// </summary>
    public class GUIModel
    {
        private readonly EnvironmentManager environment = EnvironmentManager.Instance;

        public GUIModel(SuSdk sdk)
        {
            Messages = new Messages();
            CurrentScreen = ScreenNames.WELCOME;
            PickListUpdates = sdk.GetUpdatesByStatus(UpdateStatus.READYTOINSTALL);
            InstallationSummary = new ResultsInfo(0, null, 0, 0, 0, false);
            SessionDisplayUserInformation = DisplayUserInformation;
            SessionDisplayLicenseOnPickList = DisplayLicenseOnPickList;
            SessionDisplayLicenseOnSettings = DisplayLicenseOnSettings;
        }

        public Messages Messages { get; private set; }

        public string CurrentScreen { get; set; }

        public Update[] PickListUpdates { get; set; }

        public Update[] DeferredUpdates { get; set; }

        public Update[] HiddenUpdates { get; set; }

        public Update[] HistoryUpdates { get; set; }

        public Update[] UpdatesToInstall { get; set; }

        public Update[] UpdatesToDefer { get; set; }

        public int HiddenUpdatesCount { get; set; }

        public ResultsInfo InstallationSummary { get; set; }

        public bool SessionDisplayUserInformation { get; set; }

        public bool SessionDisplayLicenseOnPickList { get; set; }

        public bool SessionDisplayLicenseOnSettings { get; set; }

        public bool DisplayUserInformation
        {
            get { return environment.DisplayUserInformation; }
            set { environment.DisplayUserInformation = value; }
        }

        public bool DisplayLicenseOnPickList
        {
            get { return environment.DisplayLicenseOnPickList; }
            set { environment.DisplayLicenseOnPickList = SessionDisplayLicenseOnPickList = value; }
        }

        public bool DisplayLicenseOnSettings
        {
            get { return environment.DisplayLicenseOnSettings; }
            set { environment.DisplayLicenseOnSettings = SessionDisplayLicenseOnSettings = value; }
        }

        public SchedulerInfo SchedulerInfo
        {
            get { return environment.SchedulerInfo; }
            set { environment.SchedulerInfo = value; }
        }

        /// <summary>
        /// True while the machine type is not known, so the user must type it.
        /// </summary>
        public bool PromptMTM
        {
            get { return string.IsNullOrEmpty(environment.MTM); }
        }

        public SystemProperties SystemProperties
        {
            get { return new SystemProperties { Mtm = environment.MTM, Os = environment.Os, OsLanguage = environment.OsLanguage }; }
        }

        /// <summary>
        /// The drive of the data directory, such as "C:".
        /// </summary>
        public string LogicalDisk
        {
            get { return Path.GetPathRoot(Path.GetFullPath(environment.DataDirectory)).TrimEnd('\\'); }
        }
    }
}
