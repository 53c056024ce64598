using System.Windows;
using System.Windows.Controls;
using Tvsu.Beans;
using Tvsukernel.Logic;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// An update's title, version and size with its readme, license and web page links; on the
    /// pick list also a box to select it and a link to hide it.
    /// </summary>
    public class UpdatePanel : UserControl
    {
        private readonly CheckBox select = new CheckBox();

        /// <param name="events">Readme, license, hide, restore, web page.</param>
        public UpdatePanel(Update update, RoutedEventHandler[] events, bool onPickList)
        {
            Update = update;
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 4) };
            if (onPickList)
            {
                // Expired and not supported updates are shown, but cannot be selected.
                select.IsChecked = select.IsEnabled = update.Status != UpdateStatus.EXPIRED && update.Status != UpdateStatus.NOTSUPPORTED;
                select.VerticalAlignment = VerticalAlignment.Center;
                row.Children.Add(select);
            }
            string status = update.Status == UpdateStatus.EXPIRED ? " " + ResourceManager.GetString("EXPIRED_TEXT")
                : update.Status == UpdateStatus.NOTSUPPORTED ? " " + ResourceManager.GetString("NOT_SUPPORTED_TEXT") : "";
            row.Children.Add(new TextBlock
            {
                Text = ResourceManager.GetString("UPDATE_LINE_TEXT",
                    new string[] { update.Title, update.Package.Version, (update.Package.Size / 1024).ToString() }) + status,
                Width = 330,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(4, 0, 8, 0)
            });
            if (!string.IsNullOrEmpty(update.Package.Readme))
            {
                AddLink(row, "README_TEXT", events[0]);
            }
            if (!string.IsNullOrEmpty(update.Package.License))
            {
                AddLink(row, "LICENSE_TEXT", events[1]);
            }
            if (!string.IsNullOrEmpty(update.Package.Url))
            {
                // The web page handler takes the address as its sender.
                AddLink(row, "WEB_PAGE_TEXT", (sender, e) => events[4](update.Package.Url, e));
            }
            if (onPickList)
            {
                HideLink = AddLink(row, "HIDE_TEXT", events[2]);
            }
            Content = row;
        }

        public Update Update { get; private set; }

        public bool IsSelected
        {
            get { return select.IsChecked == true; }
        }

        /// <summary>
        /// The hide link on the pick list.
        /// </summary>
        public SUHyperLink HideLink { get; private set; }

        private SUHyperLink AddLink(Panel row, string key, RoutedEventHandler handler)
        {
            SUHyperLink link = new SUHyperLink(ResourceManager.GetString(key), this);
            link.Margin = new Thickness(0, 0, 8, 0);
            link.Click += handler;
            row.Children.Add(link);
            return link;
        }
    }

    /// <summary>
    /// An update on the review screen, to install now or defer, or on the hidden updates
    /// screen, to restore.
    /// </summary>
    public class ReviewUpdate : UserControl
    {
        private readonly RadioButton installNow = new RadioButton { IsChecked = true, Margin = new Thickness(20, 0, 0, 0) };

        /// <param name="restore">The Restore button's handlers; null on the review screen.</param>
        public ReviewUpdate(Update update, RoutedEventHandler[] events, RoutedEventHandler[] restore)
        {
            UpdateDetails = new UpdatePanel(update, events, false);
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(UpdateDetails);
            if (restore == null)
            {
                installNow.Content = ResourceManager.GetString("INSTALL_NOW_TEXT");
                panel.Children.Add(installNow);
                panel.Children.Add(new RadioButton { Content = ResourceManager.GetString("DEFER_TEXT"), Margin = new Thickness(10, 0, 0, 0) });
            }
            else
            {
                SUButton button = new SUButton(ResourceManager.GetString("RESTORE_TEXT"), this);
                foreach (RoutedEventHandler handler in restore)
                {
                    button.Click += handler;
                }
                panel.Children.Add(button);
            }
            Content = panel;
        }

        public UpdatePanel UpdateDetails { get; private set; }

        public bool InstallNow
        {
            get { return installNow.IsChecked == true; }
        }
    }
}
