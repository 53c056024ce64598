using System;
using System.Collections.Generic;
using System.Text;
using Tvsu.Sdk;
using Tvsu.Beans;
using Tvsu.Util;
using Tvsu.Environment;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Tvsukernel.Dialogs;
using Tvsukernel.FlowScreens;
using Tvsukernel.CustomControls;
using MessageType = Tvsukernel.Dialogs.Messages.MessageType;
using MessageChoice = Tvsukernel.Dialogs.Messages.MessageChoice;
using LicenseType = Tvsukernel.Dialogs.LicenseNotice.LicenseType;
using System.ServiceProcess;
using Tvt.XmlPackage;
using Tvsu.Util.Log;
using Tvsu.Engine;
using Tvsu.Engine.Process;
using Tvt.Util;
using Tvt.UNC_Authenticator;
using System.Security.Principal;
using UNCObject;
using Tvt.FileDownloader;
using Tvsu.EngineUtil;
using Tvt.ConnectionSettings;
using UNCRemoting;
using Tvsukernel.CustomControls.Time;
using Tvt.Helpcenter;
using Tvt.Helpcenter.Quest;
using Tvsu.Coreq;
using Tvt.Helpcenter.LocalRepositoryIndexProcessor;
using Microsoft.Win32;
using System.Management;

namespace Tvsukernel.Logic {

    /// <summary>
    /// Drives the screen flow. It switches action screens, hands each screen its event handlers,
    /// shows the prompts and turns user choices into calls on the sdk and the model. Dialog inputs
    /// and results go through instance fields (message, title, messagetype, messagechoice and
    /// others) because the dialogs run through Dispatcher.Invoke with an Action that takes no
    /// parameters.
    /// </summary>
    public class GUIController
    {
        /// <summary>
        /// Native helper in tvsutil.dll that ends a process by image name. It is used to stop
        /// UNCServer.exe on shutdown and reboot.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tvsutil.dll", EntryPoint = "KillProcess", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        private static extern int KillProcess(string process);
        /// <summary>
        /// Logger instance
        /// </summary>
        private TvsuLogger logger = TvsuLogger.Instance;

        /// <summary>
        /// The SuSdk instance.
        /// </summary>
        private SuSdk sdk;

        /// <summary>
        /// The MainFrame instance
        /// </summary>
        private MainFrame mainframe;

        /// <summary>
        /// The GUIModel instance.
        /// </summary>
        private GUIModel model;

        /// <summary>
        /// Gets the EnvironmentManager instance.
        /// </summary>
        private EnvironmentManager environment;

        /// <summary>
		/// The worker.
		/// </summary>
		private ProgressThread progressthread;

        /// <summary>
        /// The system vendor, set in DMI tables.
        /// </summary>
        private Tools.Vendor systemVendor = Tools.Vendor.Unknown;

        /// <summary>
		/// Navigation Screen Events
		/// </summary>
		private RoutedEventHandler[] navigationevents;

        /// <summary>
		/// Search Updates Screen Events
		/// </summary>
		private RoutedEventHandler[] searchevents;

        /// <summary>
		/// Search Progress Screen Events
		/// </summary>
		private RoutedEventHandler[] searchprogressevents;

        /// <summary>
		/// Pick List Screen Events
		/// </summary>
		private RoutedEventHandler[] picklistevents;

        /// <summary>
		/// Update Events
		/// </summary>
		private RoutedEventHandler[] updateevents;

        /// <summary>
		/// ReviewOnUpdate Events
		/// </summary>
		private RoutedEventHandler[] reviewevents;

        /// <summary>
		/// Install Screen Events
		/// </summary>
		private RoutedEventHandler[] installevents;

        /// <summary>
        /// UpToDate Screen Events
        /// </summary>
        private RoutedEventHandler[] up2dateevents;

        /// <summary>
        /// Results Screen Events.
        /// </summary>
        private RoutedEventHandler[] resultsevents;

        /// <summary>
        /// Settings screen events
        /// </summary>
        private RoutedEventHandler[] settingsevents;

        /// <summary>
        /// Hidden screen events
        /// </summary>
        private RoutedEventHandler[] hiddenevents;

        /// <summary>
        /// Stores the message type.
        /// </summary>
        private MessageType messagetype;

        /// <summary>
        /// Stores the message choice value.
        /// </summary>
        private MessageChoice messagechoice;

        /// <summary>
        /// Stores the user's choice when entering user information
        /// between ACCEPT, DECLINE and NEVERSHOW.
        /// </summary>
        private UserInformation.Choice userchoice;

        /// <summary>
        /// Stores the license notice's choice.
        /// </summary>
        private LicenseNotice.Choice licensenoticechoice;

        /// <summary>
        /// Sotres the value of accepting a license.
        /// </summary>
        private LicenseNotice.Choice licenseaccepted;

        /// <summary>
        /// Stores the string message to be displayed on the message box.
        /// </summary>
        private String message;

        /// <summary>
        /// Stores the title to be viewed on the message box and license viewer.
        /// </summary>
        private string title;

        private String masthead;

        /// <summary>
        /// Stores the path to the license file to be displayed on license viewer.
        /// </summary>
        private string filepath;

        /// <summary>
        /// Stores the title to be displayed on the LicenseNotice screen.
        /// </summary>
        private string dialogtitle;

        /// <summary>
        /// Stores the HTML section displayed on the message box.
        /// </summary>
        private String richHead = string.Empty;

        /// <summary>
        /// Stores the HTML section displayed on the message box.
        /// </summary>
        private String richBody = string.Empty;

        /// <summary>
        /// Stores the expired and not supported updates flag;
        /// </summary>
        private bool expirednotsupported;

        /// <summary>
        /// Stores the license file type to be displayed on the LicenseNotice Dialog.
        /// </summary>
        private LicenseType licenseType;

        /// <summary>
        /// Indicates that the current screen is a progress screen (search or install)
        /// </summary>
        private bool isprogressscreen;

        /// <summary>
        /// Stores the "rebooting" flag which indicates if a system reboot is performed in the current session.
        /// </summary>
        private bool rebooting;

        /// <summary>
        /// The closing flag
        /// </summary>
        private bool closing;

        /// <summary>
        /// The pausing flag.
        /// Indicates if the current operation of installation has been paused
        /// </summary>
        private bool pausing;

        /// <summary>
        /// Indicates if the application is exiting.
        /// </summary>
        private bool exiting;

        /// <summary>
        /// Creates a GUIController object
        /// </summary>
        /// <param name="s">The SuSdk instance</param>
        /// <param name="mo">The GUIModel instance</param>
        public GUIController(SuSdk s, GUIModel mo) {
            logger.Fine("Creating GUIController...");
            environment = EnvironmentManager.Instance;
            sdk = s;
            model = mo;
            systemVendor = Tools.SystemVendor;
            navigationevents = new RoutedEventHandler[] {new RoutedEventHandler(BackToMain),
                    new RoutedEventHandler(SearchUpdates), new RoutedEventHandler(ShowDeferred),
                    new RoutedEventHandler(ShowScheduler), new RoutedEventHandler(ShowHistory),
                    new RoutedEventHandler(ShowHidden)};

            searchevents = new RoutedEventHandler[] { new RoutedEventHandler(SearchUpdates) };
            searchprogressevents = new RoutedEventHandler[] { new RoutedEventHandler(CancelSearch) };
            picklistevents = new RoutedEventHandler[] {new RoutedEventHandler(ReviewUpdates),
                    new RoutedEventHandler(CancelPickList), new RoutedEventHandler(EmptyPickList)};

            updateevents = new RoutedEventHandler[] { new RoutedEventHandler(ShowDetails),
                    new RoutedEventHandler(ShowLicense), new RoutedEventHandler(HideUpdate),
                    new RoutedEventHandler(RestoreUpdate), new RoutedEventHandler(ShowUrl)};

            reviewevents = new RoutedEventHandler[] { new RoutedEventHandler(SetPickList),
                    new RoutedEventHandler(InstallUpdates), new RoutedEventHandler(CancelPickList)};

            installevents = new RoutedEventHandler[] { new RoutedEventHandler(CancelInstall),
                    new RoutedEventHandler(PauseInstall)};
            up2dateevents = new RoutedEventHandler[] { new RoutedEventHandler(BackToMain) };
            resultsevents = new RoutedEventHandler[] { new RoutedEventHandler(BackToMain) };

            settingsevents = new RoutedEventHandler[] { new RoutedEventHandler(SaveSettings),
                    new RoutedEventHandler(CancelSettings)};

            hiddenevents = new RoutedEventHandler[] { new RoutedEventHandler(ShowHidden)};
        }

        /// <summary>
        /// Gets the ProgressThread that performs the progress report task.
        /// </summary>
        [System.ComponentModel.Description("Gets the ProgressThread that performs the progress report task.")]
        public ProgressThread ProgressThread {
            get { return this.progressthread; }
        }

        /// <summary>
        /// Gets the Sdk instance.
        /// </summary>
        [System.ComponentModel.Description("Gets the Sdk instance.")]
        public SuSdk Sdk {
            get { return this.sdk; }
        }

        /// <summary>
        /// Gets the GUIModel instance.
        /// </summary>
        [System.ComponentModel.Description("Gets the GUIModel instance.")]
        public GUIModel Model {
            get { return this.model; }
        }

        /// <summary>
        /// Gets the Navigation Panel's events
        /// </summary>
        [System.ComponentModel.Description("Gets the Navigation Panel's events")]
        public RoutedEventHandler[] NavigationEvents {
            get { return navigationevents; }
        }

        /// <summary>
        /// Gets the Updates to be displayed on the PickList screen. 
        /// This array includes the Expired and Not Supported updates too. 
        /// </summary>
        [System.ComponentModel.Description("Gets the Updates to be displayed on the PickList screen. This array includes the Expired and Not Supported updates too.")]
        public Update[] PickListUpdates {
            get {
                // The pick list shows the selectable updates followed by NOTSUPPORTED and then
                // EXPIRED ones. The last two are removed later by
                // DeleteExpiredAndNotSupportedUpdates.
                return Tools.JoinLists(model.PickListUpdates,
                        Tools.JoinLists(sdk.GetUpdatesByStatus(UpdateStatus.NOTSUPPORTED),
                            sdk.GetUpdatesByStatus(UpdateStatus.EXPIRED)));
            }
        }

        /// <summary>
        /// Gets the events that each update can perform (show readme, license, hide...)
        /// </summary>
        [System.ComponentModel.Description("Gets the events that each update can perform (show readme, license, hide...)")]
        public RoutedEventHandler[] UpdateEvents {
            get { return this.updateevents; }
        }

        /// <summary>
        /// Gets the free disk space, in bytes.
        /// </summary>
        [System.ComponentModel.Description("Gets the free disk space, in bytes.")]
        private long FreeDiskSpace {
            get {
                // WMI query on Win32_LogicalDisk for the drive in model.LogicalDisk, a drive id
                // such as "C:". Each read of this property runs a fresh query.
                ManagementObject drive = new ManagementObject("win32_logicaldisk.deviceid=\"" +
                        model.LogicalDisk + "\"");
                drive.Get();
                return Convert.ToInt64(drive["FreeSpace"].ToString());
            }
        }

        /// <summary>
        /// Calls MainFrame class to setup
        /// the current Action Screen.
        /// </summary>
        /// <param name="screen">The Action Screen to be set.</param>
        /// <param name="eh">The RoutedEventhandler[] containing
        /// the events to be attached to the controls of the 
        /// Action Screen.</param>
        private void SetScreen(string screen, RoutedEventHandler[] eh) {
            try {
                // This flag tells AskBeforeClosing whether a worker thread must be stopped. Only
                // the two progress screens set it.
                if (screen.Equals(ScreenNames.SEARCH_PROGRESS) || screen.Equals(ScreenNames.INSTALL_PROGRESS)) {
                    isprogressscreen = true;
                } else {
                    isprogressscreen = false;
                }

                // The model's CurrentScreen is updated before the frame swaps screens. If
                // SetScreen throws, the model may name a screen that is not shown; the failure is
                // only logged.
                model.CurrentScreen = screen;
                mainframe.SetScreen(screen, eh);
            } catch (Exception e) {
                logger.Severe("Could not set the ActionScreen "+screen+" due to:"+e.ToString());
            }
        }

        /// <summary>
        /// Shows an message box containing the message
        /// stored at the string message
        /// </summary>
        private void ShowMessage() {
            // The lock on model.Messages serialises message boxes raised from the worker thread
            // and from the UI.
            lock (model.Messages) {
                messagechoice = Messages.ShowStaticMessage(message, title, messagetype, false);
            }
        }

        /// <summary>
        /// Shows the Package License calling LicenseNotice.ShowTextDialog(...)
        /// </summary>
        private void ShowPackageLicense() {
            licenseaccepted = LicenseNotice.ShowTextDialog(filepath, dialogtitle, licenseType);
        }

        /// <summary>
        /// Shows an User Information screen.
        /// </summary>
        private void ShowUserInformation() {
            UserInformation.PromptMTM = this.model.PromptMTM;
            userchoice = UserInformation.ShowUserInformation(model.SystemProperties, ResourceManager.GetString(ScreenNames.USER_INFORMATION));

            // Once the MTM was entered then use it instead of the UUID for the scan
            if (this.model.PromptMTM) {
                string promptedmtm = UserInformation.MTMPrompted;
                // A prompted MTM of exactly 7 characters is always kept. For the Uke vendor any
                // length is kept.
                if (promptedmtm.Length == 7 || systemVendor == Tools.Vendor.Uke) {
                    environment.MTM = promptedmtm;
                }
                else if (promptedmtm.Length > 7
                         && (systemVendor == Tools.Vendor.Unknown || systemVendor == Tools.Vendor.Maxdata)) {
                    // For Unknown or Maxdata systems a longer entry is cut to its first 7
                    // characters. For example, "ABCDEFGHIJ" becomes "ABCDEFG". An entry shorter
                    // than 7 falls through to the else branch and is kept as typed.
                    environment.MTM = promptedmtm.Substring(0, 7);
                }
                else {
                    environment.MTM = promptedmtm;
                }
            }
        }

        /// <summary>
        /// Shows the License Notice box calling LicenseNotice.ShowLicense(...)
        /// </summary>
        private void ShowLicenseNotice(){
            licensenoticechoice = LicenseNotice.ShowLicenseNotice(licenseType);
        }

        /// <summary>
        /// Shows a message box asking the user if she really wants to Cancel
        /// the Searching process, and then proceeds, or not, with the stopping process
        /// </summary>
        private bool CancelSearching() {
            bool cancel = false;
            // When another message box is already visible, no prompt is shown and false is
            // returned, so the search is not cancelled.
            if (!model.Messages.IsVisible) {
                message = ResourceManager.GetString("STOP_SEARCH_UPDATES_MESSAGE");
                title = ResourceManager.ProductName;
                messagetype = MessageType.QUESTION;
                // Dispatcher.Invoke is synchronous. messagechoice is therefore set by ShowMessage
                // before it is read below, even when called from the worker thread.
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                if (messagechoice.Equals(MessageChoice.ACCEPT)) {
                    cancel = true;
                }
            }
            return cancel;
        }


        /// <summary>
        /// Shows a message box asking the user if she really wants to end the operation
        /// even if the process has not finished.
        /// Example: Reboot after Install is canceled will not continue with the reboot.
        /// </summary>
        private bool CancelOperation() {
            bool cancel = false;
            message = ResourceManager.GetString("CANCEL_OPERATION_MESSAGE");
            title = ResourceManager.ProductName;
            messagetype = MessageType.QUESTION;
            mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
            if (messagechoice.Equals(MessageChoice.ACCEPT)) {
                cancel = true;
            }
            return cancel;
        }

        /// <summary>
        /// Shows a message box asking the user if she really wants to Cancel
        /// the installation process, and then proceeds, or not, with the stopping process
        /// </summary>
        private bool CancelInstallation() {
            bool cancel = false;
            message = ResourceManager.GetString("CANCEL_INSTALLATION_MESSAGE");
            title = ResourceManager.ProductName;
            messagetype = MessageType.QUESTION;
            mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
            if (messagechoice.Equals(MessageChoice.ACCEPT)) {
                cancel = true;
            }
            return cancel;
        }

        /// <summary>
        /// Shows a message box asking the user if she really wants to Cancel
        /// the paused installation process, and then proceeds, or not, with the stopping process
        /// </summary>
        private bool CancelPausedInstallation() {
            bool cancel = false;
            message = ResourceManager.GetString("CANCEL_PAUSED_INSTALLATION_MESSAGE");
            title = ResourceManager.ProductName;
            messagetype = MessageType.QUESTION;
            mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
            if (messagechoice.Equals(MessageChoice.ACCEPT)) {
                cancel = true;
            }
            return cancel;
        }

        /// <summary>
        /// Shows a message asking the user to confirm a system reboot.
        /// If the message is confirmed, then a system reboot is initiated.
        /// </summary>
        /// <param name="message">The message to display.</param>
        private bool RebootSystemMessage(string message) {
            bool reboot = false;

            // The argument is a resource key, not display text. The field of the same name
            // receives the resolved string.
            this.message = ResourceManager.GetString(message);
            title = ResourceManager.ProductName;
            messagetype = MessageType.QUESTION;
            mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
            if (messagechoice.Equals(MessageChoice.ACCEPT)) {
                reboot = true;
            }

            return reboot;
        }

        /// <summary>
        /// Calls the reboot process of the operating system.
        /// </summary>
        private void RebootSystem() {
            // The reboot request is made before the logger is closed and the injector process is
            // killed. Tools.SUExitEnvironment runs last, as in ShutdownApplication.
            sdk.ShutDownApplication();
            ExitWindows.RestartSystem();
            TvsuLogger.Instance.Close();
            // Destroy the Injector process
            KillProcess("UNCServer.exe");
            Tools.SUExitEnvironment();
        }

        /// <summary>
        /// Activates the MainFrame window
        /// </summary>
        public void StartGUI(bool showsplash) {
            // The WPF App is created here. Run at the end blocks until the main window closes.
            Startup.MyApp = new App();
            Startup.MyApp.InitializeComponent();

            TvsuLogger.Instance.Info("Starting GUI...");
            mainframe = new MainFrame();
            TvsuLogger.Instance.Info("MainFrame created successfully");

            mainframe.SetController(this);

            // The initial screen comes from model.CurrentScreen. Any screen name not listed here
            // leaves the frame without an action screen.
            if (this.model.CurrentScreen.Equals(ScreenNames.WELCOME)) {
                TvsuLogger.Instance.Info("GUI -- Welcome screen");
                BackToMain(this, new EventArgs());
            }
            else if (this.model.CurrentScreen.Equals(ScreenNames.SEARCH_PROGRESS)) {
                TvsuLogger.Instance.Info("GUI -- Search Progress screen");
                SearchUpdates(this, new EventArgs());
            }
            else if (this.model.CurrentScreen.Equals(ScreenNames.PICK_LIST)) {
                TvsuLogger.Instance.Info("GUI -- Pick List screen");
                SetPickList();
            }
            else if (this.model.CurrentScreen.Equals(ScreenNames.DEFERRED)) {
                TvsuLogger.Instance.Info("GUI -- Deferred screen");
                ShowDeferred(this, new EventArgs());
            }
            else if (this.model.CurrentScreen.Equals(ScreenNames.RESULTS)) {
                TvsuLogger.Instance.Info("GUI -- Results screen");
                ShowResults();
            }
            else if (this.model.CurrentScreen.Equals(ScreenNames.INSTALL_PROGRESS)) {
                TvsuLogger.Instance.Info("GUI -- Install Progress screen");
                ShowInstallProgress(this, new EventArgs());
            }
            else if (this.model.CurrentScreen.Equals(ScreenNames.HISTORY)) {
                TvsuLogger.Instance.Info("GUI -- HISTORY screen");
                ShowHistory(this, new EventArgs());
            }

            // Hide Splash screen
            App.DoEvents();
            // The splash is removed only after pending dispatcher work for the first screen has
            // been processed.
            Tools.KillSplash();

            Startup.MyApp.Run(mainframe);
        }

        /// <summary>
        /// Ask for confirmation before closing application, apply System Reboot when needed if
        /// application really closes and close the application if all is ok.
        /// </summary>
        /// <returns>True if the application was closed, false if it was not closed.</returns>
        public bool AskBeforeClosing() {
            logger.Info("Close System Update?");
            bool close = false;
            MessageChoice choice = MessageChoice.ACCEPT;

            // Once a stop has been refused because a critical process is running, closing is set.
            // Every later call then skips all prompts and returns false until the process ends.
            if (!closing) {
                if (expirednotsupported) {
                    DeleteExpiredAndNotSupportedUpdates();
                }

                // No close confirmation is asked when a reboot was already agreed, or when the
                // setting says not to ask.
                if (!rebooting && Tools.ParseTrueFalse(environment.AskBeforeClosing)) {
                    try {
                        choice = Messages.ShowStaticMessage(ResourceManager.GetString("CLOSE_APPLICATION_MESSAGE"),
                        ResourceManager.ProductName, MessageType.QUESTION, true);
                    }
                    catch (System.Exception) {
                        // If the confirmation dialog cannot be shown, the close goes ahead as if
                        // accepted.
                        choice = MessageChoice.ACCEPT;
                    }
                    if (choice.Equals(MessageChoice.ACCEPT)) {
                        close = true;
                    }
                    else if (choice.Equals(MessageChoice.DONOTSHOW)) {
                        close = true;
                        // DONOTSHOW closes now and also stores "NO", so later sessions do not ask
                        // again.
                        environment.AskBeforeClosing = "NO";
                    }
                } else {
                    close = true;
                }

                // Stop installation process if appliable...
                // better calling the Cancel method than the stop, because, "the installation thread might be paused."
                if (close && this.isprogressscreen) {
                    // A paused thread is asked about first. If the user declines to cancel, the
                    // thread is resumed before Stop is called. pausing is cleared either way.
                    if (this.pausing) {
                        this.pausing = false;
                        bool cancel = CancelPausedInstallation();
                        if (!cancel) {
                            this.progressthread.Pause(false);
                        }
                    }
                    // Only a CancelSuccessful stop lets the window close. exiting then suppresses
                    // any error dialogs the stopping thread raises.
                    if (progressthread.Stop("EXIT").Equals(ProgressThread.ThreadStatus.CancelSuccessful)) {
                        exiting = true;
                        close = true;
                    }
                    else {
                        logger.Info("Critical process running... Application will close when the process finishes.");
                        // Any other status keeps the window open and marks closing. The
                        // application is closed once the running process finishes.
                        this.closing = true;
                        close = false;
                    }
                }
            }
            logger.Info("Application will close now? "+close.ToString());
            return close;
        }

        /// <summary>
        /// Prompts for License agreement.
        /// </summary>
        /// <param name="u">The Update that contains the License file to be displayed.</param>
        /// <returns>True if the license was accepted,
        /// false if license was declined and the user decided
        /// to continue with the install operation.</returns>
        public bool AskForLicenseAgreement(Update u) {
            logger.Info("Asking for user approval on a License agreement: " + u.Title);
            bool accepted = false;
            // The license file path, title and type are passed to ShowPackageLicense through
            // fields. licenseaccepted holds the result after the Invoke returns.
            filepath = sdk.GetLicense(u);
            dialogtitle = u.Title;
            licenseType = LicenseType.PackageLicense;
            mainframe.Dispatcher.Invoke(new Action(ShowPackageLicense), new object[0]);

            // A declined package license gets a second prompt. Accepting that prompt counts as
            // accepted; any other answer returns false.
            if (licenseaccepted.Equals(LicenseNotice.Choice.DECLINE)) {
                message = ResourceManager.GetString("PACKAGE_LICENSE_MESSAGE");
                title = ResourceManager.ProductName;
                messagetype = MessageType.QUESTION;
                logger.Info("A second-chance for accepting a package license is displayed for: "+u.Title);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                if (messagechoice.Equals(MessageChoice.ACCEPT)) {
                    accepted = true;
                }
            }
            else if (licenseaccepted.Equals(LicenseNotice.Choice.ACCEPT)) {
                accepted = true;
            }
            logger.Info("User accepted " + u.Title + "? " + accepted.ToString());
            return accepted;
        }

        /// <summary>
        /// Displays the user information screen
        /// </summary>
        public bool DisplayUserInformation() {
            logger.Info("Displaying User Information screen.");
            model.Messages.HideMessage();
            bool send = false;
            mainframe.Dispatcher.Invoke(new Action(ShowUserInformation), new object[0]);
            // SEND suppresses the screen for this session only. NEVERSHOW clears the persistent
            // setting. DONOTSEND changes neither, so the screen is shown again next time.
            switch(userchoice){
                case UserInformation.Choice.SEND:
                    logger.Info("User decided to send the information.");
                    send = true;
                    model.SessionDisplayUserInformation = false;
                    break;
                case UserInformation.Choice.NEVERSHOW:
                    logger.Info("User decided to never see again the User Information screen.");
                    send = true;
                    model.DisplayUserInformation = false;
                    break;
                case UserInformation.Choice.DONOTSEND:
                    logger.Info("User refused to send the information.");
                    send = false;
                    break;
            }

            return send;
        }

        /// <summary>
        /// Displays the license notice screen.
        /// </summary>
        public bool DisplayLicenseNotice(LicenseNotice.LicenseType type)
        {
            logger.Info("Displaying License Notice.");
            model.Messages.HideMessage();
            bool display = false;
            // If the License Notice should be displayed
            if (model.SessionDisplayLicenseOnPickList)
            {
                licenseType = type;
                mainframe.Dispatcher.Invoke(new Action(ShowLicenseNotice), new object[0]);
                if (licensenoticechoice.Equals(LicenseNotice.Choice.ACCEPT))
                {
                    display = true;
                    model.SessionDisplayLicenseOnPickList = false;
                }
                else if (licensenoticechoice.Equals(LicenseNotice.Choice.DONOTSHOW))
                {
                    display = true;
                    model.DisplayLicenseOnPickList = false;
                }
            }
            else
            {
                display = true;
            }

            return display;
        }

        /// <summary>
        /// Shows to the user an exception/error message
        /// depending on the kind of exception thrown.
        /// </summary>
        /// <param name="e">The Exception thrown.</param>
        public void ShowErrorMessage(Exception e) {
            // When exiting, do not display any error messages.
            if (exiting) {
                return;
            }

            model.Messages.HideMessage();
            // A restart-needed error shows an information box, then shuts down, relaunches the
            // application and exits the environment. Nothing after this branch runs.
            if (e is RestartNeededException) {
                message = ResourceManager.GetString("MSG_UTS");
                title = ResourceManager.GetString("TXT_UTS_TITLE");
                messagetype = MessageType.INFORMATION;
                logger.Info(
                    "UTS will be applied.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                sdk.ShutDownApplication();
                SuSdk.RestartApplication();
                TvsuLogger.Instance.Close();
                Tools.SUExitEnvironment();
                return;
            }

            if (e is EgatherException) {
                message = ResourceManager.GetString("HELLO_ERR_PROCESS");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Error while gathering user information.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is MappingInterfaceException) {
                message = ResourceManager.GetString("HELLO_ERR_PROCESS");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Error while gathering user information.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is HelloProcessException) {
                message = ResourceManager.GetString("HELLO_ERR_PROCESS");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Error while gathering user information.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is CertificateValidationException) {
                message = ResourceManager.GetString("MSG_ERR_INVALID_SERVER");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Error establishing a trusted connection.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is DownloadException) {
                message = ResourceManager.GetString("MSG_ERR_DOWNLOADING");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Error while downloading packages.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is ConnectException) {
                message = ResourceManager.GetString("MSG_ERR_CONNECT_HTTPS");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Unable to connect.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is NotEnoughDiskSpace) {
                message = ResourceManager.GetString("MSG_ERR_NOT_ENGH_SPACE");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Not enough disk space.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            // A cancelled proxy login is the user's own choice, so it is not reported.
            if (e is ProxyAuthenticationCanceledException) {
                return;
            }

            if (e is ProxyAuthenticationException) {
                message = ResourceManager.GetString("MSG_ERR_CONNECT_PROXY_PASSWORD");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Incorrect authentication information provided.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }
            
            if (e is ProxyConnectionException) {
                message = ResourceManager.GetString("MSG_ERR_CONNECT_PROXY");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Unable to connect to Proxy server.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is SocksConnectionException)
            {
                message = ResourceManager.GetString("MSG_ERR_CONNECT_SOCKS");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Unable to connect to Socks server.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is AutoScriptEvaluationException)
            {
                message = ResourceManager.GetString("MSG_ERR_CONNECT_AUTOPROXY");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Error evaluating autoconfiguration script.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is ConnectionFailureException) {
                message = ResourceManager.GetString("MSG_ERR_CONNECT_FAILURE");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Unable to connect to the local repository.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is LocalRepositoryDatabaseException) {
                message = ResourceManager.GetString("CORRUPTED_DATABASE_MESSAGE");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "The Local Repository database was deleted, or is corrupted.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is HelpCenterServiceDisableException) {
                message = ResourceManager.GetString("QUEST_DISABLED_MESSAGE");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Contact Quest is disabled.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            // No-results from Quest is only logged, with no message box.
            if (e is NoResultsFoundException) {
                logger.Info(
                    "No results found on Quest for the current system.", e);
                return;
            }

            if (e is HelpCenterInvalidServerException)
            {
                message = ResourceManager.GetString("QUEST_NO_HTTPS_MESSAGE");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Error trying to connect to an invalid Server.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is CatalogNotFoundException) {
                message = ResourceManager.GetString("CATALOG_NOT_FOUND_MESSAGE");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Error trying to connect to an invalid Server.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is CatalogErrorException) {
                // The CRC case is recognised only by this exact exception message text.
                if (e.Message == "CRC Match Failed") {
                    message = ResourceManager.GetString("CATALOG_CRC_ERROR_MESSAGE");
                } else {
                    message = ResourceManager.GetString("CATALOG_ERROR_MESSAGE");
                } 
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Error trying to connect to an invalid Server.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is PackageContentServerProtocolException) {
                message = ResourceManager.GetString("MSG_ERR_INVALID_SERVER");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Error contacting the Content Server.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            if (e is UnknownException) {
                message = ResourceManager.GetString("QUEST_UNAVAILABLE_MESSAGE");
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                logger.Info(
                    "Unknown error was encountered.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
                return;
            }

            // User cancellation is silent, like the proxy-cancel case above.
            if (e is UserCancelException) {
                return;
            }

            // The fallback text is a literal rather than a resource string, so it is not
            // localised.
            message = "Exception Not Expected was encountered!";
            title = ResourceManager.ProductName;
            messagetype = MessageType.ERROR;
            logger.Severe(
                    "This exception was NOT expected. This is supposed to never be logged.", e);
            mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
        }

        /// <summary>
        /// Shuts down the application
        /// </summary>
        public void ShutdownApplication() {
            logger.Info("Shutting down the application");
            sdk.ShutDownApplication();
            TvsuLogger.Instance.Close();
            // Destroy the Injector process
            KillProcess("UNCServer.exe");
            // Delete any files and or temporary folders
            Tools.SUExitEnvironment();
        }

        /// <summary>
        /// Looks for unfinalized updates, and ask user for a resume perofrmance of the operation.
        /// 
        /// PreCondition: This operation must be performed near the initialization of any GUI
        /// </summary>
        public bool OnFirstRunResume() {
            bool resume = false;
            // Updates left in a resume state by an earlier paused or interrupted session are
            // checked here.
            Update[] resumingupdates = sdk.GetUpdatesByStatus(UpdateStatus.RESUMEINSTALL);
            Update[] resumingdeferred = sdk.GetUpdatesByStatus(UpdateStatus.RESUMEDEFERRED);
            if (resumingupdates.Length != 0 || resumingdeferred.Length != 0) {
                // The pause records are deleted before the user answers. If the user declines or a
                // message box is already open, the saved state is discarded.
                sdk.DeletePauseUpdates();
                // Display Message
                if (!model.Messages.IsVisible) {
                    message = ResourceManager.GetString("LAST_SAVED_INSTALLATION_MESSAGE");
                    title = ResourceManager.ProductName;
                    messagetype = MessageType.QUESTION;
                    mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]); 
                    if (messagechoice.Equals(MessageChoice.ACCEPT)) {
                        resume = true;
                    }
                }

                if (resume) {
                    // Resuming skips the pick list: the saved updates go straight to an INSTALL
                    // thread in pause-and-resume mode.
                    this.progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALL);
                    model.UpdatesToInstall = resumingupdates;
                    model.UpdatesToDefer = resumingdeferred;
                    model.CurrentScreen = ScreenNames.INSTALL_PROGRESS;
                    this.mainframe.SetPauseAndResumeMode();
                    SetScreen(ScreenNames.INSTALL_PROGRESS, installevents);
                }
            }

            return resume;
        }

        /// <summary>
        /// Analyzes an array of Updates, and checks if
        /// all the Updates in the array are DEFER or HIDDEN Updates
        /// 
        /// Precondition:
        /// length-long array of updates is not empty (not null).
        /// </summary>
        public bool IsAllDeferOrHiddenUpdates(Update[] ups) {
            // Returns true as soon as one update is hidden or deferred and specified, or is
            // neither hidden nor deferred and its package is not marked Hide. An empty array
            // returns false.
            bool ready = false;
            foreach (Update update in ups) {
                if ((update.Status == UpdateStatus.HIDDEN || update.Status == UpdateStatus.DEFER)
                   && update.IsSpecified) {
                    ready = true;
                    break;
                }

                if (!update.Package.Hide && (update.Status != UpdateStatus.DEFER
                    && update.Status != UpdateStatus.HIDDEN)) {
                    ready = true;
                    break;
                }
            }
            return ready;
        }

        /// <summary>
        /// Handles the Click event of the Search Updates hyperlink.
        /// </summary>
        private void SearchUpdates(object sender, EventArgs args) {
            // A pending resumable install takes precedence over starting a new search.
            if (OnFirstRunResume()) {
                return;
            }
            logger.Info("Starting the Search process...");
            this.progressthread = new ProgressThread(this, ProgressThread.ProgressType.SEARCH);
            SetScreen(ScreenNames.SEARCH_PROGRESS, searchprogressevents);
        }

        /// <summary>
        /// Handles the Click event of the Deferred navigation hyperlink.
        /// </summary>
        private void ShowDeferred(object sender, EventArgs args) {
            logger.Info("Displaying the Deferred Updates screen...");
            sdk.ReloadUpdateData();
            Update[] deferred = sdk.GetUpdatesByStatus(UpdateStatus.DEFER);
            // Deferred updates are run through LoadCoreqsProcessor before display.
            model.DeferredUpdates = new LoadCoreqsProcessor().ProcessUpdates(deferred);
            SetScreen(ScreenNames.DEFERRED, picklistevents);
        }

        /// <summary>
        /// Handles the Click event of the Scheduler navigation button.
        /// </summary>
        private void ShowScheduler(object sender, EventArgs args) {
            logger.Info("Displaying the Schedule Updates screen...");
            SetScreen(ScreenNames.SCHEDULE_UPDATES, settingsevents);
        }

        /// <summary>
        /// Handles the Click event of the History navigation hyperlink.
        /// </summary>
        private void ShowHistory(object sender, EventArgs args) {
            logger.Info("Displaying the Installation History screen...");
            model.HistoryUpdates = Tools.JoinLists(
                Tools.JoinLists(sdk.GetUpdatesByStatus(UpdateStatus.INSTALLED),
                        sdk.GetUpdatesByStatus(UpdateStatus.FAILED)),
                        sdk.GetUpdatesByStatus(UpdateStatus.COREQUISITED));
            // The history screen gets no handlers; null is passed through to MainFrame.SetScreen.
            SetScreen(ScreenNames.HISTORY, null);
        }

        /// <summary>
        /// Handles the Click event of the Hidden navigation hyperlink.
        /// </summary>
        private void ShowHidden(object sender, EventArgs args) {
            logger.Info("Displaying the Hidden Updates screen...");
            sdk.ReloadUpdateData();
            model.HiddenUpdates = sdk.GetUpdatesByStatus(UpdateStatus.HIDDEN);
            SetScreen(ScreenNames.HIDDEN, hiddenevents);
        }

        /// <summary>
        /// Handles the Install Progress screen.
        /// </summary>
        private void ShowInstallProgress(object sender, EventArgs args) {
            logger.Info("Displaying the Install Progress screen...");
            progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALL);
            model.UpdatesToInstall = sdk.GetUpdatesByStatus(UpdateStatus.READYTOINSTALL);

            // Check if any update selected to install requires system reboot.
            if (model.UpdatesToInstall != null && model.UpdatesToInstall.Length > 0) {
                foreach (Update upd in model.UpdatesToInstall) {
                    if (upd.Package.Reboot != null) {
                        if (upd.Package.Reboot.Type == RebootType.REBOOT_ALWAYS || upd.Package.Reboot.Type == RebootType.REBOOT_REQUIRED) {
                            // For a resumed install, rebooting is set when any update always or
                            // necessarily reboots. This keeps the close prompt and the
                            // after-install reboot prompt from appearing.
                            rebooting = true;
                            break;
                        }
                    }
                }
            }

            model.CurrentScreen = ScreenNames.INSTALL_PROGRESS;
            SetScreen(ScreenNames.INSTALL_PROGRESS, installevents);
        }

        /// <summary>
        /// Handles the CancelSearch hyperlink.
        /// </summary>
        private void CancelSearch(object sender, EventArgs args) {
            logger.Info("Canceling the search process...");
            if (CancelSearching())
            {
                progressthread.Stop("CANCEL");
            }
        }

        /// <summary>
        /// Sets the Pick List screen.
        /// </summary>
        public void SetPickList() {
            logger.Info("Setting Pick List screen...");
            model.Messages.HideMessage();
            // The flag is set after the screen is shown. Leaving the pick list by review, cancel,
            // empty list or close then deletes those updates once.
            SetScreen(ScreenNames.PICK_LIST, picklistevents);
            // Check if there are EXPIRED or NOT SUPPORTED updates
            if (sdk.GetUpdatesByStatus(UpdateStatus.EXPIRED).Length > 0 || 
                sdk.GetUpdatesByStatus(UpdateStatus.NOTSUPPORTED).Length>0) 
            {
                expirednotsupported = true;
            }
        }

        /// <summary>
        /// Sets the Welcome screen.
        /// </summary>
        public void BackToMain() {
            logger.Info("Setting Welcome screen...");
            SetScreen(ScreenNames.WELCOME, searchevents);
            // The hidden count is per pick-list session. It feeds the results summary and is reset
            // on every return to Welcome or Results.
            model.HiddenUpdatesCount = 0;
        }

        /// <summary>
        /// Sets the Up2Date screen.
        /// </summary>
        public void ShowUpToDate() {
            logger.Info("Setting Up2Date screen...");
            model.Messages.HideMessage();
            SetScreen(ScreenNames.UP_TO_DATE, up2dateevents);
        }

        /// <summary>
        /// Handles the Click event on the ReviewUpdates button.
        /// </summary>
        private void ReviewUpdates(object sender, EventArgs args) {
            logger.Info("Setting Review screen...");
            if (expirednotsupported) {
                DeleteExpiredAndNotSupportedUpdates();
            }
            // Check that there is disk space to install the selected Updates.
            if (((PickList)mainframe.CurrentControl).DiskSpaceNeeded > FreeDiskSpace) {
                logger.Info("Disk space alert!");
                message = ResourceManager.GetString("DISK_SPACE_MESSAGE");
                title = ResourceManager.ProductName;
                messagetype = MessageType.WARNING;
                ShowMessage();
            }
            else {
                SetScreen(ScreenNames.REVIEW_UPDATES, reviewevents);
            }
        }

        /// <summary>
        /// Handles the Click event on the CancelPickList button
        /// </summary>
        private void CancelPickList(object sender, EventArgs args) {
            logger.Info("Canceling Pick List...");
            if (expirednotsupported) {
                DeleteExpiredAndNotSupportedUpdates();
            }
            if (CancelInstallation()) {
                BackToMain();
            }
        }

        /// <summary>
        /// Deletes the updates that are expired and not supported.
        /// </summary>
        private void DeleteExpiredAndNotSupportedUpdates() {
            logger.Info("Deleting Expired and Not Supported updates...");
            message = ResourceManager.GetString("INVALID_UPDATES_MESSAGE");
            title = ResourceManager.ProductName;
            messagetype = MessageType.INFORMATION;
            ShowMessage();
            sdk.DeleteExpiredAndNotSupportedUpdates();
            // The flag is cleared so the information box and the deletion happen only once per
            // pick list.
            expirednotsupported = false;
        }

        /// <summary>
        /// Handles the Show Details action.
        /// </summary>
        private void ShowDetails(object sender, EventArgs args) {
            try {
                    logger.Info("Displaying readme...");
                    // The link's parent is either an UpdatePanel on the pick list or a
                    // ReviewUpdate on the review screen. A failure while opening the readme is
                    // logged and shown.
                    UserControl obj=((SUHyperLink)sender).MyParent;
                    Update update=null;
                    if(obj is UpdatePanel)
                    {
                        update = ((UpdatePanel)obj).Update;
                    }
                    else 
                    {
                        update = ((ReviewUpdate)obj).UpdateDetails.Update;
                    }
                    
                    LicenseNotice.ShowTextDialog(sdk.GetReadme(update), update.Title, LicenseType.Readme);
            }
            catch (Exception e) {
                ShowErrorMessage(e);
            }
        }

        /// <summary>
        /// Handles the Show License action.
        /// </summary>
        private void ShowLicense(object sender, EventArgs args)
        {
                logger.Info("Displaying license...");
                UserControl obj = ((SUHyperLink)sender).MyParent;
                Update update;
                if (obj is UpdatePanel)
                {
                    update = ((UpdatePanel)obj).Update;
                }
                else
                {
                    update = ((ReviewUpdate)obj).UpdateDetails.Update;
                }
                LicenseNotice.ShowTextDialog(sdk.GetLicense(update), update.Title, LicenseType.Readme);
        }

        /// <summary>
        /// Handles the Hide Update action.
        /// </summary>
        private void HideUpdate(object sender, EventArgs args){
            logger.Info("Hiding update: "+((UpdatePanel)((SUHyperLink)sender).MyParent).Update.Title);
            Update update = ((UpdatePanel)((SUHyperLink)sender).MyParent).Update;
            Sdk.DeclineUpdate(update);
            // Counts hides made on this pick list for the ResultsInfo built in EmptyPickList.
            model.HiddenUpdatesCount++;
        }

        /// <summary>
        /// Handles the EmptyPickList routed event.
        /// </summary>
        private void EmptyPickList(object sender, EventArgs args){
            logger.Info("Pick List got empty...");
            if (expirednotsupported) {
                DeleteExpiredAndNotSupportedUpdates();
            }
            // An empty pick list goes straight to Results with zero installs and only the hidden
            // count filled in.
            model.InstallationSummary = new ResultsInfo(0, null, 0, 0, model.HiddenUpdatesCount, false);
            ShowResults();
        }

        /// <summary>
        /// Displays the specified URL.
        /// </summary>
        private void ShowUrl(object sender, EventArgs e){
            logger.Info("Displaying url...");
            // For this event the sender is the URL string itself, not a control.
            String url = (string)sender;
            try{
                // Uses the UNCAuthenticator if UNCServer is running
                if( ProcessRunningUtil.IsProcessRunning(EnvironmentManager.UncServerProcess)){
                    Connector conn = UNCAuthenticator.UNCConnector;
                    // Authenticates the URL with the current proxy credentials
                    conn.DoEvent(UNCAction.OPEN_HTML, url);
                }else{
                    URLUtility.RunURL(url);
                }
            }catch (Exception ex){
                message = ResourceManager.GetString("MSG_ERR_OPEN_URL");
                logger.Info(
                    "Can open the url ", ex);
                title = ResourceManager.ProductName;
                messagetype = MessageType.ERROR;
                mainframe.Dispatcher.Invoke(new Action(ShowMessage), new object[0]);
            }
        }

        /// <summary>
        /// Handles the Set Pick List action.
        /// </summary>
        private void SetPickList(object sender, EventArgs args) {
            SetPickList();
        }

        /// <summary>
        /// Handles the Install Updates action.
        /// </summary>
        private void InstallUpdates(object sender, EventArgs args) {
            logger.Info("Installing updates...");
            ReviewUpdates screen = (ReviewUpdates)this.mainframe.CurrentControl;
            LicenseHandling handling;
            try {
                handling = new LicenseHandling(screen.UpdatesToInstall,
                                               screen.UpdatesToDefer, screen.AllUpdates, this);
                handling.ProcessUpdates();
            }
            catch (Exception e) {
                ShowErrorMessage(e);
                // Returns to Welcome Screen in all exceptions
                BackToMain();
                return;
            }
            // If license handling left nothing to install or defer, the review screen stays as it
            // is.
            if ((handling.InstallDetails.Length + handling.DeferDetails.Length) == 0) {
                return;
            }

            logger.Info("**About to Install " + handling.InstallDetails.Length.ToString()
                + " updates.\n" +
                "**About to Defer " + handling.DeferDetails.Length.ToString() + " updates.");

            // Flag that the packages were aceepted by the user who is planning to Install them
            EnvironmentManager.PackageFromUser = true;

            model.UpdatesToInstall = handling.InstallDetails;
            model.UpdatesToDefer = handling.DeferDetails;
            bool ready = false;

            bool showRebootMessage = false;
            // Check if any update selected to install requires system reboot.
            foreach (Update upd in handling.InstallDetails) {
                if (upd.Package.Reboot != null) {
                    if (upd.Package.Reboot.Type == RebootType.REBOOT_ALWAYS || upd.Package.Reboot.Type == RebootType.REBOOT_REQUIRED) {
                        showRebootMessage = true;
                        break;
                    }
                }
            }

            if (showRebootMessage) {
                this.logger.Info("Updates selected to install require a system reboot...");
                // If any selected package always or necessarily reboots, the user must agree to a
                // reboot before installing. Declining leaves the review screen unchanged.
                if (RebootSystemMessage("REBOOT_BEFORE_INSTALL_MESSAGE")) {
                    ready = true;
                    // rebooting suppresses the close prompt and the after-install reboot prompt,
                    // since a reboot is already agreed.
                    rebooting = true;
                }
            }
            else {
                ready = true;
            }

            if (ready) {
                // A NORMAL pick list installs. Any other mode means the review came from the
                // deferred list, so the thread installs deferred updates instead.
                if(screen.Mode.Equals(PickList.PickListMode.NORMAL)){
                    this.progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALL);
                }else{
                    this.progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALLDEFERRED);
                }
                SetScreen(ScreenNames.INSTALL_PROGRESS, installevents);
            }
        }

        /// <summary>
        /// Handles the CancelInstall action.
        /// </summary>
        private void CancelInstall(object sender, EventArgs args)
        {
            if (CancelInstallation()) {
                // Same pause handling as in AskBeforeClosing. A paused thread is resumed if the
                // user declines the second prompt, and it is stopped either way.
                if (this.pausing) {
                    this.pausing = false;
                    bool cancel = CancelPausedInstallation();
                    if (!cancel)
                    {
                        this.progressthread.Pause(false);
                    }
                }

                logger.Info("User canceled the installation...");
                // rebooting is cleared only when the cancel succeeds. ShowRebootMessage can then
                // still ask about a reboot for what was already installed.
                if (this.progressthread.Stop("CANCEL").Equals(ProgressThread.ThreadStatus.CancelSuccessful)) {
                    this.rebooting = false;
                }
            }
        }

        /// <summary>
        /// Handles the PauseInstall action.
        /// </summary>
        private void PauseInstall(object sender, EventArgs args) {
            Button button = (sender as Button);
            if (button != null)
            {
                // The button is disabled while Pause runs so repeated clicks cannot overlap.
                // pausing and the caption change only when Pause reports success.
                button.IsEnabled = false;
                if (!pausing)
                {
                    if(progressthread.Pause(true)){
                        button.Content = ResourceManager.GetString("CONTINUE_TEXT", new string[] { "0" });
                        pausing = true;
                    }
                }
                else if (progressthread.Pause(false))
                {
                    button.Content = ResourceManager.GetString("PAUSE_TEXT", new string[] { "0" });
                    pausing = false;
                }
                button.IsEnabled = true;
            }
        }

        /// <summary>
        /// Sets the Install Results screen.
        /// </summary>
        public void ShowResults() {
            this.logger.Info("Displaying install results...");
            model.Messages.HideMessage();
            SetScreen(ScreenNames.RESULTS, resultsevents);
            model.HiddenUpdatesCount = 0;
        }

        /// <summary>
        /// Shows a message box asking the user to confirm the system reboot
        /// after the installation has finished.
        /// If user agrees, then system is rebooted, after the installation.
        /// </summary>
        public void ShowRebootMessage() {
            // When a reboot was agreed before the install, no second prompt is shown. Otherwise
            // the prompt appears only if the summary says a reboot is needed.
            if (!this.rebooting) {
                if (model.InstallationSummary.RebootNeeded) {
                    if (RebootSystemMessage("REBOOT_AFTER_INSTALL_MESSAGE"))
                    {
                        this.RebootSystem();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Back To Main action
        /// </summary>
        private void BackToMain(object sender, EventArgs args)
        {
            BackToMain();
        }

        /// <summary>
        /// Handles the Save button on the Schedule Settings screen.
        /// </summary>
        private void SaveSettings(object sender, EventArgs args)
        {
            logger.Info("Save button pressed...");
            bool save = false;
            SchedulerInfo scheInfo = ((ScheduleUpdates)mainframe.CurrentControl).SchedulerInfo;
            // Check License notice option
            // If user chose to get notice when modifiying scheduler.
            if (scheInfo.NotifyOptions == 0 || scheInfo.NotifyOptions == 2) {
                if (model.SessionDisplayLicenseOnSettings) {
                    this.licenseType = LicenseType.ScheduleLicense;
                    mainframe.Dispatcher.Invoke(new Action(ShowLicenseNotice), new object[0]);
                    if (licensenoticechoice.Equals(LicenseNotice.Choice.ACCEPT)) {
                        save = true;
                        model.SessionDisplayLicenseOnSettings = false;
                    }
                    else if (licensenoticechoice.Equals(LicenseNotice.Choice.DONOTSHOW)) {
                        save = true;
                        model.DisplayLicenseOnSettings = false;
                    }
                }
                else {
                    save = true;
                }
            }
            else {
                save = true;
            }

            if (save) {
                SaveTaskScheduler(scheInfo);
                logger.Info("Saving scheduler information...");
                model.SchedulerInfo = scheInfo;
                BackToMain();
            }
        }
        /// <summary>
        /// Sets the settings of the task scheduler sync update.
        /// </summary>
        /// <param name="scheInfo">The scheduler information.</param>
        private void SaveTaskScheduler(SchedulerInfo scheInfo) {
            int notifyOptions = 0;
            // RunAtKey must hold at least three ':'-separated parts, "HH:MM:SS"; fewer parts throw
            // IndexOutOfRangeException.
            string runAtHour = scheInfo.RunAtKey.Split(':')[0];
            string runAtMinute = scheInfo.RunAtKey.Split(':')[1];
            string runAtSecond = scheInfo.RunAtKey.Split(':')[2];
            string args = "";
            if (scheInfo.Enabled) {
                // RECOMMENDED always maps to 1 whatever the notify option. Otherwise NOTIFY maps
                // to 2, DOWNLOADANDINSTALL to 3 and DOWNLOADANDINSTALL -INCLUDEREBOOT to 4. An
                // unmatched key stays 0.
                if (scheInfo.TypeOfUpdatesKey == "RECOMMENDED") {
                    notifyOptions = 1;
                }
                else {
                    if (scheInfo.NotifyOptionsKey == "NOTIFY") {
                        notifyOptions = 2;
                    }
                    if (scheInfo.NotifyOptionsKey == "DOWNLOADANDINSTALL") {
                        notifyOptions = 3;
                    }
                    if (scheInfo.NotifyOptionsKey == "DOWNLOADANDINSTALL -INCLUDEREBOOT") {
                        notifyOptions = 4;
                    }
                }
                // The date part is fixed and only the time comes from settings. For example,
                // RunAtKey "03:30:00", RunOnKey "MONDAY" and NOTIFY give "update
                // time=2000-01-01T03:30:00 day=MONDAY argument=2".
                args = "update time=2000-01-01T" + runAtHour + ":" + runAtMinute + ":" + runAtSecond + " day=" + scheInfo.RunOnKey + " argument=" + notifyOptions;
            }
            else {
                // A disabled schedule asks the helper to delete the task.
                args = "deleteone";
            }
            // Get program files Directory where SU resides
            string fileAt = EnvironmentManager.InstallDirectory;
            // Strip any trailing \ character from the install path if it exists
            if (fileAt.EndsWith("\\")) {
                // Without this, a trailing backslash would produce a doubled separator before
                // susetsched.exe.
                fileAt = fileAt.Substring(0, fileAt.Length - 1);
            }
            System.Diagnostics.Process scheduler = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = fileAt + "\\susetsched.exe";
            startInfo.Arguments = args;
            startInfo.CreateNoWindow = true;
            scheduler.StartInfo = startInfo;
            scheduler.Start();
            // This waits on the calling (UI) thread until the scheduler helper exits, so the
            // settings are saved before returning to Welcome.
            if (!scheduler.HasExited) {
                scheduler.WaitForExit();
            }
            scheduler.Close();
        }

        /// <summary>
        /// Handles the Cancel button on the Settings screen.
        /// </summary>
        private void CancelSettings(object sender, EventArgs args) {
            logger.Info("Cancel button pressed...");
            // With no changes made, Cancel leaves at once. With changes, leaving needs
            // confirmation.
            if (((ScheduleUpdates)mainframe.CurrentControl).ChangesMade) {
                if (CancelOperation()) {
                    BackToMain();
                }
            }
            else {
                BackToMain();
            }
        }

        /// <summary>
        /// Handles the Restore Update action.
        /// </summary>
        private void RestoreUpdate(object sender, EventArgs args) {
            // The sender here is an SUButton whose parent is a ReviewUpdate.
            logger.Info("Restoring hidden update: "+((ReviewUpdate)((SUButton)sender).MyParent).UpdateDetails.Update.Title);
            sdk.RestoreDeclinedUpdates(new Update[] { ((ReviewUpdate)((SUButton)sender).MyParent).UpdateDetails.Update });
        }
    }

}
