using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Tvsu.Beans;
using Tvsu.Coreq;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsukernel.Dialogs;
using Tvsukernel.FlowScreens;

namespace Tvsukernel.Logic
{
    /// <summary>
    /// The worker behind the progress screens: a search, or the install of the reviewed updates.
    /// </summary>
    public class ProgressThread
    {
        public enum ProgressType { SEARCH, INSTALL, INSTALLDEFERRED }

        public enum ThreadStatus { CancelSuccessful, CriticalProcess }

        public delegate void ProgressHandler(string text, int percent);

        /// <summary>
        /// Raised on the worker thread with the text and percent to show.
        /// </summary>
        public event ProgressHandler Progress;

        private readonly TvsuLogger logger = TvsuLogger.Instance;
        private readonly object sync = new object();
        private readonly GUIController controller;
        private readonly ProgressType type;
        private Thread thread;
        private bool paused;
        private bool stopped;
        private string stopReason;
        /// <summary>
        /// True while an installer runs; a stop waits for it to end.
        /// </summary>
        private bool critical;
        private bool exitAfterCriticalProcess;
        private readonly List<Update> pendingInstall = new List<Update>();
        private readonly List<Update> pendingDefer = new List<Update>();

        public ProgressThread(GUIController controller, ProgressType type)
        {
            this.controller = controller;
            this.type = type;
        }

        /// <summary>
        /// Starts the work once; the progress screen calls it when it is shown.
        /// </summary>
        public void Start()
        {
            lock (sync)
            {
                if (thread != null)
                {
                    return;
                }
                thread = new Thread(type == ProgressType.SEARCH ? new ThreadStart(Search) : new ThreadStart(Install));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Stops the work. While an installer runs the stop takes effect after it ends. A stop for
        /// "EXIT" keeps the updates not yet done for the next session.
        /// </summary>
        public ThreadStatus Stop(string reason)
        {
            lock (sync)
            {
                stopped = true;
                // Once an EXIT stop was asked for, a later CANCEL does not undo it.
                stopReason = stopReason == "EXIT" ? stopReason : reason;
                Monitor.PulseAll(sync);
                if (critical)
                {
                    exitAfterCriticalProcess |= reason == "EXIT";
                    return ThreadStatus.CriticalProcess;
                }
                if (reason == "EXIT")
                {
                    SavePending();
                }
                return ThreadStatus.CancelSuccessful;
            }
        }

        /// <summary>
        /// Pauses or continues the install between updates and before Results.
        /// </summary>
        /// <returns>False when it already was in that state.</returns>
        public bool Pause(bool pause)
        {
            lock (sync)
            {
                if (paused == pause)
                {
                    return false;
                }
                paused = pause;
                Monitor.PulseAll(sync);
                return true;
            }
        }

        private void Report(string text, int percent)
        {
            ProgressHandler handler = Progress;
            if (handler != null)
            {
                handler(text, percent);
            }
        }

        private void OnScreen(Action action)
        {
            MainFrame.Instance.Dispatcher.Invoke(action);
        }

        private void Search()
        {
            GUIModel model = controller.Model;
            Report(ResourceManager.GetString("SEARCHING_TEXT"), 0);
            if (model.PromptMTM || (model.DisplayUserInformation && model.SessionDisplayUserInformation))
            {
                if (!controller.DisplayUserInformation() || model.PromptMTM)
                {
                    OnScreen(controller.BackToMain);
                    return;
                }
            }
            try
            {
                controller.Sdk.SearchUpdates();
            }
            catch (Exception e)
            {
                controller.ShowErrorMessage(e);
                OnScreen(controller.BackToMain);
                return;
            }
            if (stopped)
            {
                OnScreen(controller.BackToMain);
                return;
            }
            Report(ResourceManager.GetString("SEARCHING_TEXT"), 100);
            model.PickListUpdates = new LoadCoreqsProcessor().ProcessUpdates(controller.Sdk.GetUpdatesByStatus(UpdateStatus.READYTOINSTALL));
            if (controller.IsAllDeferOrHiddenUpdates(controller.PickListUpdates))
            {
                if (!controller.DisplayLicenseNotice(LicenseNotice.LicenseType.PickListLicense))
                {
                    OnScreen(controller.BackToMain);
                    return;
                }
                OnScreen(controller.SetPickList);
            }
            else
            {
                OnScreen(controller.ShowUpToDate);
            }
        }

        private void Install()
        {
            GUIModel model = controller.Model;
            Update[] install = model.UpdatesToInstall ?? new Update[0];
            Update[] defer = model.UpdatesToDefer ?? new Update[0];
            pendingInstall.AddRange(install);
            pendingDefer.AddRange(defer);
            List<Update> done = new List<Update>();
            int total = Math.Max(1, install.Length + defer.Length);
            int installed = 0, failed = 0, deferred = 0;
            bool rebootNeeded = false;

            foreach (Update update in install.Concat(defer))
            {
                bool installing = install.Contains(update);
                if (HoldWhilePaused())
                {
                    break;
                }
                Report(ResourceManager.GetString(installing ? "INSTALLING_TEXT" : "DEFERRING_TEXT", new string[] { update.Title }),
                    done.Count * 100 / total);
                try
                {
                    // Deferred updates are downloaded again: the downloads of an earlier session
                    // were deleted when it ended.
                    controller.Sdk.DownloadUpdate(update);
                    lock (sync)
                    {
                        critical = !stopped;
                    }
                    if (critical && installing)
                    {
                        controller.Sdk.InstallUpdate(update);
                    }
                    else if (critical)
                    {
                        controller.Sdk.DeferUpdate(update);
                    }
                }
                catch (Exception e)
                {
                    logger.Severe("Could not process " + update.Title, e);
                    controller.ShowErrorMessage(e);
                }
                lock (sync)
                {
                    if (critical || update.Status == UpdateStatus.DOWNLOAD_FAILED)
                    {
                        pendingInstall.Remove(update);
                        pendingDefer.Remove(update);
                        done.Add(update);
                    }
                    critical = false;
                }
                if (update.Status == UpdateStatus.INSTALL_FINISHED || update.Status == UpdateStatus.COREQUISITED)
                {
                    installed++;
                    rebootNeeded |= update.Package.Reboot != null;
                }
                else if (update.Status == UpdateStatus.DEFER)
                {
                    deferred++;
                }
                else if (update.Status == UpdateStatus.INSTALL_FAILED || update.Status == UpdateStatus.DOWNLOAD_FAILED)
                {
                    failed++;
                }
            }

            // A pause that came during the last update holds before Results.
            HoldWhilePaused();
            if (stopped && stopReason == "EXIT")
            {
                if (exitAfterCriticalProcess)
                {
                    // The window waited for the installer that ran at the stop, and closes now.
                    lock (sync)
                    {
                        SavePending();
                    }
                    OnScreen(Application.Current.Shutdown);
                }
                return;
            }
            Report(ResourceManager.GetString("INSTALL_FINISHED_TEXT"), 100);
            model.InstallationSummary = new ResultsInfo(installed, done.ToArray(), failed, deferred, model.HiddenUpdatesCount, rebootNeeded);
            OnScreen(controller.ShowResults);
            controller.ShowRebootMessage();
        }

        /// <summary>
        /// Waits while the install is paused and not stopped.
        /// </summary>
        /// <returns>True when it was stopped.</returns>
        private bool HoldWhilePaused()
        {
            lock (sync)
            {
                while (paused && !stopped)
                {
                    Monitor.Wait(sync);
                }
                return stopped;
            }
        }

        private void SavePending()
        {
            controller.Sdk.SavePauseUpdates(pendingInstall.ToArray(), pendingDefer.ToArray());
        }
    }
}
