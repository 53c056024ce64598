/*
 * Builds a time of day from two drop-downs side by side with a colon between: hours 00 to 23 and
 * minutes 00 to 59, as two-digit text. Time reads and writes both boxes, and TimeChanged fires
 * when either one changes.
 */
using System.Linq;
using System.Windows.Controls;

namespace Tvsukernel.CustomControls.Time
{
    /// <summary>
    /// Picks a time of day, as "HH:MM:SS", with a box for the hour and one for the minute.
    /// </summary>
    public class TimePicker : StackPanel
    {
        private readonly ComboBox hours = new ComboBox { ItemsSource = Enumerable.Range(0, 24).Select(h => h.ToString("00")).ToArray() };
        private readonly ComboBox minutes = new ComboBox { ItemsSource = Enumerable.Range(0, 60).Select(m => m.ToString("00")).ToArray() };

        public TimePicker()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(hours);
            Children.Add(new TextBlock { Text = ":" });
            Children.Add(minutes);
        }

        public string Time
        {
            // Seconds are always 00, and a box with nothing picked adds nothing: hour 07 with no
            // minute gives "07::00".
            get { return hours.SelectedItem + ":" + minutes.SelectedItem + ":00"; }
            set
            {
                // The parts must match the two-digit items, so "14:30:00" picks 14 and 30. A value
                // without a colon has no parts[1] and throws.
                string[] parts = value.Split(':');
                hours.SelectedItem = parts[0];
                minutes.SelectedItem = parts[1];
            }
        }

        public event SelectionChangedEventHandler TimeChanged
        {
            // One handler is hooked on both boxes, so it runs on a change to either.
            add { hours.SelectionChanged += value; minutes.SelectionChanged += value; }
            remove { hours.SelectionChanged -= value; minutes.SelectionChanged -= value; }
        }
    }
}
