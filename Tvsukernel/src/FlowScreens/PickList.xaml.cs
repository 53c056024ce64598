using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tvsu.Beans;
using Tvsukernel.CustomControls;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// The updates found, or the deferred ones, to select for review.
    /// </summary>
    public partial class PickList : UserControl, FocusScreen
    {
        public enum PickListMode { NORMAL, DEFERRED }

        private RoutedEventHandler emptied;

        public PickList(Update[] updates, RoutedEventHandler[] events, PickListMode mode)
        {
            InitializeComponent();
            Mode = mode;
            tb_title.Text = ResourceManager.GetString(mode == PickListMode.NORMAL ? "PICK_LIST_HEADING_TEXT" : "DEFERRED_HEADING_TEXT");
            foreach (Update update in (updates ?? new Update[0]).Where(u => u.Status != UpdateStatus.HIDDEN))
            {
                UpdatePanel panel = new UpdatePanel(update, events, true);
                panel.HideLink.Click += (sender, e) => RemoveHidden(panel, e);
                sp_updates.Children.Add(panel);
            }
        }

        public PickListMode Mode { get; private set; }

        /// <summary>
        /// The size of the selected updates, in bytes.
        /// </summary>
        public long DiskSpaceNeeded
        {
            get { return CheckedUpdates.Sum(u => u.Package.Size); }
        }

        public Update[] CheckedUpdates
        {
            get { return Panels.Where(p => p.IsSelected).Select(p => p.Update).ToArray(); }
        }

        private UpdatePanel[] Panels
        {
            get { return sp_updates.Children.OfType<UpdatePanel>().ToArray(); }
        }

        /// <summary>
        /// Takes a hidden update off the list; an emptied list raises eh[2].
        /// </summary>
        private void RemoveHidden(UpdatePanel panel, RoutedEventArgs e)
        {
            sp_updates.Children.Remove(panel);
            if (sp_updates.Children.Count == 0)
            {
                emptied(this, e);
            }
        }

        public void SetFocusScreen()
        {
            MainFrame.Instance.btn_1.Focus();
        }

        /// <summary>
        /// Next: eh[0]; Cancel: eh[1]; eh[2] when hiding empties the list.
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.Instance.SetButtons(new[] { "NEXT_TEXT", "CANCEL_TEXT" }, eh);
            emptied = eh[2];
        }
    }
}
