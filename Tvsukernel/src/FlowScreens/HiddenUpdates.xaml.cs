using System.Windows;
using System.Windows.Controls;
using Tvsu.Beans;
using Tvsukernel.CustomControls;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// The hidden updates, each with a Restore button.
    /// </summary>
    public partial class HiddenUpdates : UserControl, FocusScreen
    {
        private RoutedEventHandler showAgain;

        /// <param name="events">The update events; events[3] restores an update.</param>
        public HiddenUpdates(Update[] updates, RoutedEventHandler[] events)
        {
            InitializeComponent();
            tb_title.Text = ResourceManager.GetString("HIDDEN_HEADING_TEXT");
            RoutedEventHandler[] restore = { events[3], (sender, e) => showAgain(sender, e) };
            foreach (Update update in updates)
            {
                sp_updates.Children.Add(new ReviewUpdate(update, events, restore));
            }
        }

        public void SetFocusScreen()
        {
            sp_updates.Focus();
        }

        /// <summary>
        /// eh[0] shows the screen again after a restore; the frame's buttons are hidden.
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.Instance.SetButtons(new string[0], eh);
            showAgain = eh[0];
        }
    }
}
