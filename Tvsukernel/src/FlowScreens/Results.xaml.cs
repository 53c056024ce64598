/*
 * Shows what the install did: a heading, a line with the counts of installed, failed, deferred and
 * hidden updates, and each update's title with a status word. The frame's only button closes the
 * screen.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tvsu.Beans;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// What the install did.
    /// </summary>
    public partial class Results : UserControl, FocusScreen
    {
        public Results(ResultsInfo summary)
        {
            InitializeComponent();
            tb_title.Text = ResourceManager.GetString("RESULTS_HEADING_TEXT");
            tb_summary.Text = ResourceManager.GetString("RESULTS_SUMMARY_TEXT", new string[] { summary.Installed.ToString(),
                summary.Failed.ToString(), summary.Deferred.ToString(), summary.Hidden.ToString() });
            // A null Updates array shows an empty list instead of throwing.
            ic_updates.ItemsSource = (summary.Updates ?? new Update[0]).Select(u => u.Title + ": " + StatusText(u.Status)).ToArray();
        }

        private static string StatusText(UpdateStatus status)
        {
            switch (status)
            {
                case UpdateStatus.INSTALL_FINISHED:
                // COREQUISITED reads as installed, the same as INSTALL_FINISHED.
                case UpdateStatus.COREQUISITED: return ResourceManager.GetString("INSTALLED_TEXT");
                case UpdateStatus.DEFER: return ResourceManager.GetString("DEFERRED_TEXT");
                case UpdateStatus.DOWNLOAD_FAILED: return ResourceManager.GetString("DOWNLOAD_FAILED_TEXT");
                // Any other status, including any not named here, reads as install failed.
                default: return ResourceManager.GetString("INSTALL_FAILED_TEXT");
            }
        }

        public void SetFocusScreen()
        {
            MainFrame.Instance.btn_1.Focus();
        }

        /// <summary>
        /// Close: eh[0].
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            // Close is the only text, so SetButtons hides the other two buttons.
            MainFrame.Instance.SetButtons(new[] { "CLOSE_TEXT" }, eh);
        }
    }
}
