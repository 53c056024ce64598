/*
 * Shows a screen whose heading and two text blocks are filled from resource strings when it is
 * constructed. When it is given actions, it hides the three shared MainFrame buttons and takes
 * them out of keyboard focus; it has nothing of its own to focus.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Interaction logic for uptodate.xaml
    /// </summary>
    public partial class UpToDate : System.Windows.Controls.UserControl, FocusScreen
    {

        #region constructor

        public UpToDate()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, because the named text blocks it fills only exist
            // after that call.
            this.SetNLSTexts();
        }
        #endregion

        private void SetNLSTexts()
        {
            this.tb_title.Text = ResourceManager.GetString("UP_TO_DATE_HEADING_TEXT");
            
            this.tb_desc1.Text = ResourceManager.GetString("RESULTS_SESSION_TEXT");
            this.tb_result.Text = ResourceManager.GetString("UP_TO_DATE_EXP_TEXT");
        }

        #region FocusScreen Members
        /// <summary>
        /// Switches the screen focus; this screen has nothing to focus
        /// </summary>
        public void SetFocusScreen()
        {
            // dummy
        }

        /// <summary>
        /// The handlers in eh are ignored, so no button action can be started from this screen.
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.Instance.btn_1.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_3.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_1.Focusable = false;
            MainFrame.Instance.btn_2.Focusable = false;
            MainFrame.Instance.btn_3.Focusable = false;
        }
        #endregion
    }
}
