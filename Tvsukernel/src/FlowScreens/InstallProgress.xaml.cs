using System.Windows;
using System.Windows.Controls;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Shows the download and install of the updates while its thread runs.
    /// </summary>
    public partial class InstallProgress : UserControl, FocusScreen
    {
        private readonly ProgressThread thread;

        public InstallProgress(ProgressThread thread)
        {
            InitializeComponent();
            this.thread = thread;
            tb_title.Text = ResourceManager.GetString("INSTALL_PROGRESS_HEADING_TEXT");
            thread.Progress += (text, percent) => Dispatcher.BeginInvoke((System.Action)(() =>
            {
                tb_status.Text = text;
                pb_progress.Value = percent;
            }));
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
        /// Cancel: eh[0]; Pause: eh[1], which gets the Button as sender.
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.Instance.SetButtons(new[] { "CANCEL_TEXT", "PAUSE_TEXT" }, eh);
        }
    }
}
