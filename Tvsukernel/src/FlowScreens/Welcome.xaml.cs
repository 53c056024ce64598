/*
 * Sets its heading and description from ResourceManager texts and gives focus to the main frame's
 * first button, which SetActions labels with the search text.
 */
using System.Windows;
using System.Windows.Controls;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// The first screen, from which a search starts.
    /// </summary>
    public partial class Welcome : UserControl, FocusScreen
    {
        public Welcome()
        {
            InitializeComponent();
            tb_title.Text = ResourceManager.GetString("WELCOME_HEADING_TEXT");
            tb_desc.Text = ResourceManager.GetString("WELCOME_EXP_TEXT");
        }

        public void SetFocusScreen()
        {
            MainFrame.Instance.btn_1.Focus();
        }

        /// <summary>
        /// Search: eh[0].
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.Instance.SetButtons(new[] { "SEARCH_UPDATES_TEXT" }, eh);
        }
    }
}
