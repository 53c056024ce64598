/*
 * Shows the status text of a ProgressThread. The constructor subscribes to the thread's Progress
 * event, and the Loaded handler starts the thread, so the work begins once the screen is shown.
 */
using System.Windows;
using System.Windows.Controls;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Shows the search while its thread runs.
    /// </summary>
    public partial class SearchProgress : UserControl, FocusScreen
    {
        private readonly ProgressThread thread;

        public SearchProgress(ProgressThread thread)
        {
            InitializeComponent();
            this.thread = thread;
            tb_title.Text = ResourceManager.GetString("SEARCH_PROGRESS_HEADING_TEXT");
            // Progress is raised on the worker thread, so the text is set through the dispatcher;
            // percent is not shown.
            thread.Progress += (text, percent) => Dispatcher.BeginInvoke((System.Action)(() => tb_status.Text = text));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            thread.Start();
        }

        public void SetFocusScreen()
        {
            MainFrame.Instance.btn_1.Focus();
        }

        /// <summary>
        /// Cancel: eh[0].
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.Instance.SetButtons(new[] { "CANCEL_TEXT" }, eh);
        }
    }
}
