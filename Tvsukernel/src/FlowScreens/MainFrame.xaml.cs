using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Tvsukernel.CustomControls;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// The main window: the navigation panel, the current screen and three buttons below it.
    /// </summary>
    public partial class MainFrame : Window
    {
        private static readonly string[] navigationKeys = { ScreenNames.WELCOME, "SEARCH_UPDATES_TEXT", ScreenNames.DEFERRED,
            ScreenNames.SCHEDULE_UPDATES, ScreenNames.HISTORY, ScreenNames.HIDDEN };

        private GUIController controller;
        /// <summary>
        /// The handlers of the current screen, taken off the buttons when the screen changes.
        /// </summary>
        private RoutedEventHandler[] currentActions;

        public MainFrame()
        {
            InitializeComponent();
            Instance = this;
            Title = ResourceManager.ProductName;
            new WindowInteropHelper(this).EnsureHandle();
        }

        public static MainFrame Instance { get; private set; }

        public UserControl CurrentControl { get; private set; }

        public void SetController(GUIController controller)
        {
            this.controller = controller;
            for (int i = 0; i < navigationKeys.Length; i++)
            {
                SUHyperLink link = new SUHyperLink(ResourceManager.GetString(navigationKeys[i]), null);
                link.Margin = new Thickness(8, 8, 8, 0);
                link.Click += controller.NavigationEvents[i];
                navigationPanel.Children.Add(link);
            }
        }

        /// <summary>
        /// Shows the screen of that name, built with the data it needs, and hands it its handlers.
        /// </summary>
        public void SetScreen(string name, RoutedEventHandler[] eh)
        {
            foreach (Button button in new[] { btn_1, btn_2, btn_3 })
            {
                foreach (RoutedEventHandler handler in currentActions ?? new RoutedEventHandler[0])
                {
                    button.Click -= handler;
                }
                button.Visibility = Visibility.Visible;
                button.Focusable = true;
                button.IsEnabled = true;
            }
            currentActions = eh;

            GUIModel model = controller.Model;
            UserControl screen;
            // Back from a review of the deferred list shows the deferred list again.
            ReviewUpdates review = CurrentControl as ReviewUpdates;
            if (name == ScreenNames.PICK_LIST && review != null && review.Mode == PickList.PickListMode.DEFERRED)
            {
                name = ScreenNames.DEFERRED;
            }
            if (name == ScreenNames.SEARCH_PROGRESS)
            {
                screen = new SearchProgress(controller.ProgressThread);
            }
            else if (name == ScreenNames.PICK_LIST)
            {
                screen = new PickList(controller.PickListUpdates, controller.UpdateEvents, PickList.PickListMode.NORMAL);
            }
            else if (name == ScreenNames.DEFERRED)
            {
                screen = new PickList(model.DeferredUpdates, controller.UpdateEvents, PickList.PickListMode.DEFERRED);
            }
            else if (name == ScreenNames.REVIEW_UPDATES)
            {
                PickList pickList = (PickList)CurrentControl;
                screen = new ReviewUpdates(pickList.CheckedUpdates, pickList.Mode, controller.UpdateEvents);
            }
            else if (name == ScreenNames.INSTALL_PROGRESS)
            {
                screen = new InstallProgress(controller.ProgressThread);
            }
            else if (name == ScreenNames.RESULTS)
            {
                screen = new Results(model.InstallationSummary);
            }
            else if (name == ScreenNames.UP_TO_DATE)
            {
                screen = new UpToDate();
            }
            else if (name == ScreenNames.HISTORY)
            {
                screen = new History(model.HistoryUpdates);
            }
            else if (name == ScreenNames.SCHEDULE_UPDATES)
            {
                screen = new ScheduleUpdates(model.SchedulerInfo);
            }
            else if (name == ScreenNames.HIDDEN)
            {
                screen = new HiddenUpdates(model.HiddenUpdates, controller.UpdateEvents);
            }
            else
            {
                screen = new Welcome();
            }
            // The navigation links are off while a search or an install runs.
            navigationPanel.IsEnabled = name != ScreenNames.SEARCH_PROGRESS && name != ScreenNames.INSTALL_PROGRESS;

            tb_screen.Text = ResourceManager.GetString(name);
            CurrentControl = screen;
            screenHost.Content = screen;
            ((FocusScreen)screen).SetActions(eh);
            ((FocusScreen)screen).SetFocusScreen();
        }

        /// <summary>
        /// Sets the button texts for a screen and wires eh[i] to the button of texts[i]; the
        /// buttons beyond them are hidden.
        /// </summary>
        public void SetButtons(string[] texts, RoutedEventHandler[] eh)
        {
            Button[] buttons = { btn_1, btn_2, btn_3 };
            for (int i = 0; i < buttons.Length; i++)
            {
                if (i < texts.Length)
                {
                    buttons[i].Content = ResourceManager.GetString(texts[i]);
                    buttons[i].Click += eh[i];
                }
                else
                {
                    buttons[i].Visibility = Visibility.Hidden;
                    buttons[i].Focusable = false;
                }
            }
        }

        /// <summary>
        /// Disables the navigation panel until the next screen that is not a progress screen.
        /// </summary>
        public void SetPauseAndResumeMode()
        {
            navigationPanel.IsEnabled = false;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !controller.AskBeforeClosing();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            controller.ShutdownApplication();
        }
    }
}
