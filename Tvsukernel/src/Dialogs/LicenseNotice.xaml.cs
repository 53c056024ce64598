using System.IO;
using System.Windows;
using Tvsukernel.FlowScreens;
using Tvsukernel.Logic;

namespace Tvsukernel.Dialogs
{
    /// <summary>
    /// Shows a package's license or readme, or the notice to agree to before the pick list or a
    /// schedule.
    /// </summary>
    public partial class LicenseNotice : Window
    {
        public enum LicenseType { PackageLicense, Readme, ScheduleLicense, PickListLicense }

        public enum Choice { ACCEPT, DECLINE, DONOTSHOW }

        /// <summary>
        /// Closing the window any other way declines.
        /// </summary>
        private Choice choice = Choice.DECLINE;

        private LicenseNotice(string title, string text, LicenseType type)
        {
            InitializeComponent();
            Owner = MainFrame.Instance;
            Title = title;
            tb_text.Text = text;
            if (type == LicenseType.Readme)
            {
                btn_accept.Content = ResourceManager.GetString("OK_TEXT");
                btn_decline.Visibility = Visibility.Collapsed;
            }
            else
            {
                btn_accept.Content = ResourceManager.GetString("ACCEPT_TEXT");
                btn_decline.Content = ResourceManager.GetString("DECLINE_TEXT");
            }
            if (type == LicenseType.ScheduleLicense || type == LicenseType.PickListLicense)
            {
                cb_doNotShow.Content = ResourceManager.GetString("DO_NOT_SHOW_MESSAGE_TEXT");
                cb_doNotShow.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows the text of the file: Accept and Decline for a package license, OK for a readme.
        /// </summary>
        public static Choice ShowTextDialog(string file, string title, LicenseType type)
        {
            LicenseNotice notice = new LicenseNotice(title, File.ReadAllText(file), type);
            notice.ShowDialog();
            return notice.choice;
        }

        /// <summary>
        /// Shows the notice of that type, to accept or decline, and not to show again.
        /// </summary>
        public static Choice ShowLicenseNotice(LicenseType type)
        {
            string key = type == LicenseType.ScheduleLicense ? "SCHEDULE_LICENSE_NOTICE_TEXT" : "PICK_LIST_LICENSE_NOTICE_TEXT";
            LicenseNotice notice = new LicenseNotice(ResourceManager.ProductName, ResourceManager.GetString(key), type);
            notice.ShowDialog();
            return notice.choice;
        }

        private void OnAccept(object sender, RoutedEventArgs e)
        {
            choice = cb_doNotShow.IsChecked == true ? Choice.DONOTSHOW : Choice.ACCEPT;
            Close();
        }

        private void OnDecline(object sender, RoutedEventArgs e)
        {
            choice = Choice.DECLINE;
            Close();
        }
    }
}
