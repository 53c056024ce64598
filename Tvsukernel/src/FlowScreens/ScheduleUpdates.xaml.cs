/*
 * Edits a SchedulerInfo through a form. The constructor fills the day, update type and notify
 * lists with localized texts, then selects the entries that match the given info by finding its
 * keys in arrays that run parallel to those lists. The SchedulerInfo getter maps the selected
 * indexes back through the same arrays. The constructor hooks OnChange to the time picker so that
 * ChangesMade becomes true, and SetActions puts Save and Cancel on the main frame.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tvsu.Beans;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// The schedule of the searches: on or off, day, time, type of updates and what to do.
    /// </summary>
    public partial class ScheduleUpdates : UserControl, FocusScreen
    {
        /// <summary>
        /// Keys in the order of cmb_type's items, so index i in the combo box is types[i]; each key
        /// plus "_UPDATES_TEXT" names the text that is shown.
        /// </summary>
        private static readonly string[] types = { "CRITICAL", "RECOMMENDED" };
        private static readonly string[] notifyTexts = { "NOTIFY_DOWNLOADANDINSTALL_TEXT", "NOTIFY_NOTIFY_TEXT", "NOTIFY_INCLUDEREBOOT_TEXT" };
        /// <summary>
        /// Upper-case day names in DayOfWeek order, with SUNDAY at index 0, so an index in cmb_day
        /// maps to the stored RunOnKey while the shown names come from the UI culture.
        /// </summary>
        private readonly string[] days = Enum.GetNames(typeof(DayOfWeek)).Select(d => d.ToUpperInvariant()).ToArray();

        public ScheduleUpdates(SchedulerInfo info)
        {
            InitializeComponent();
            tp_time.TimeChanged += OnChange;
            tb_title.Text = ResourceManager.GetString("SCHEDULE_HEADING_TEXT");
            cb_enabled.Content = ResourceManager.GetString("SCHEDULE_ENABLED_TEXT");
            tb_day.Text = ResourceManager.GetString("SCHEDULE_DAY_TEXT");
            tb_time.Text = ResourceManager.GetString("SCHEDULE_TIME_TEXT");
            tb_type.Text = ResourceManager.GetString("SCHEDULE_TYPE_TEXT");
            tb_notify.Text = ResourceManager.GetString("SCHEDULE_NOTIFY_TEXT");
            cmb_day.ItemsSource = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().Select(d => CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName(d)).ToArray();
            cmb_type.ItemsSource = types.Select(t => ResourceManager.GetString(t + "_UPDATES_TEXT")).ToArray();
            cmb_notify.ItemsSource = notifyTexts.Select(ResourceManager.GetString).ToArray();

            cb_enabled.IsChecked = info.Enabled;
            // A RunOnKey that is not in days gives -1, which leaves no day selected.
            cmb_day.SelectedIndex = Array.IndexOf(days, info.RunOnKey);
            tp_time.Time = info.RunAtKey;
            cmb_type.SelectedIndex = Array.IndexOf(types, info.TypeOfUpdatesKey);
            // NotifyOptions is used directly as the index into notifyTexts' order.
            cmb_notify.SelectedIndex = info.NotifyOptions;
            // Reset after filling, so that any change event raised while the saved values are set
            // does not count as a user change.
            ChangesMade = false;
        }

        /// <summary>
        /// True once the user changed anything.
        /// </summary>
        public bool ChangesMade { get; private set; }

        /// <summary>
        /// The schedule as the screen shows it.
        /// </summary>
        public SchedulerInfo SchedulerInfo
        {
            get
            {
                // Math.Max(0, …) turns an unselected combo box (-1) into the first entry: no day
                // gives SUNDAY, no type gives CRITICAL, and no notify choice gives 0.
                return new SchedulerInfo
                {
                    Enabled = cb_enabled.IsChecked == true,
                    RunOnKey = days[Math.Max(0, cmb_day.SelectedIndex)],
                    RunAtKey = tp_time.Time,
                    TypeOfUpdatesKey = types[Math.Max(0, cmb_type.SelectedIndex)],
                    NotifyOptions = Math.Max(0, cmb_notify.SelectedIndex)
                };
            }
        }

        private void OnChange(object sender, RoutedEventArgs e)
        {
            ChangesMade = true;
        }

        public void SetFocusScreen()
        {
            cb_enabled.Focus();
        }

        /// <summary>
        /// Save: eh[0]; Cancel: eh[1].
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.Instance.SetButtons(new[] { "SAVE_TEXT", "CANCEL_TEXT" }, eh);
        }
    }
}
