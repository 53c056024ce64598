/*
 * Lists the updates selected on the pick list, one row each with Install now (checked at first)
 * and Defer. UpdatesToInstall and UpdatesToDefer split the rows by that choice at the moment they
 * are read. Mode records which list the updates came from; MainFrame uses it to send Back to the
 * deferred list.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tvsu.Beans;
using Tvsukernel.CustomControls;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// The selected updates, each to install now or to defer.
    /// </summary>
    public partial class ReviewUpdates : UserControl, FocusScreen
    {
        public ReviewUpdates(Update[] updates, PickList.PickListMode mode, RoutedEventHandler[] events)
        {
            InitializeComponent();
            Mode = mode;
            // Keeps the array as it was passed, whatever is chosen on the rows later.
            AllUpdates = updates;
            tb_title.Text = ResourceManager.GetString("REVIEW_HEADING_TEXT");
            // The updates array must not be null; an empty array gives an empty screen.
            foreach (Update update in updates)
            {
                // A null restore gives each row the two radio buttons instead of a Restore button.
                sp_updates.Children.Add(new ReviewUpdate(update, events, null));
            }
        }

        public PickList.PickListMode Mode { get; private set; }

        public Update[] AllUpdates { get; private set; }

        public Update[] UpdatesToInstall
        {
            get { return Reviews.Where(r => r.InstallNow).Select(r => r.UpdateDetails.Update).ToArray(); }
        }

        public Update[] UpdatesToDefer
        {
            // A row counts as deferred exactly when Install now is not checked, so each update
            // lands in exactly one of the two lists.
            get { return Reviews.Where(r => !r.InstallNow).Select(r => r.UpdateDetails.Update).ToArray(); }
        }

        private ReviewUpdate[] Reviews
        {
            get { return sp_updates.Children.OfType<ReviewUpdate>().ToArray(); }
        }

        public void SetFocusScreen()
        {
            // The focus starts on the second button, Install.
            MainFrame.Instance.btn_2.Focus();
        }

        /// <summary>
        /// Back: eh[0]; Install: eh[1]; Cancel: eh[2].
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.Instance.SetButtons(new[] { "BACK_TEXT", "INSTALL_TEXT", "CANCEL_TEXT" }, eh);
        }
    }
}
