using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tvsukernel.Logic;
using Tvsukernel.FlowScreens;
using Tvsu.Util.Log;
using System.Windows.Interop;
using System.Drawing;
using System.Text.RegularExpressions;

namespace Tvsukernel.Dialogs
{
    /// <summary>
    /// Interaction logic for Messages.xaml
    /// </summary>
    public partial class Messages : Window
    {
        /// <summary>
        /// Message Dialog states
        /// </summary>
        public enum MessageType
        {
            ERROR, QUESTION, WARNING, INFORMATION, LICENSE, RETRY, INSTALLNOW
        }


        /// <summary>
        /// User choices
        /// </summary>
        public enum MessageChoice
        {
            ACCEPT, CANCEL, DONOTSHOW
        }

        private MessageType type;
        private MessageChoice choice;
        private bool showcheckbox;
        /// <summary>
        /// This holds only the most recently shown dialog. HideMessage and later ShowStaticMessage
        /// calls act on this instance only.
        /// </summary>
        private static Messages instance;

        private MessageChoice Choice { get { return choice; } }

        private TvsuLogger logger = TvsuLogger.Instance;


        /// <summary>
        /// default constructor
        /// </summary>
        public Messages()
        {
            this.logger.Fine("Creating Message Dialog");
            this.InitializeComponent();
            this.AdjustComponent();
        }

        /// <summary>
        /// creates a message windows with specified parameter, set visible after construction
        /// </summary>
        /// <param name="m">Message text</param>
        /// <param name="t">MessageType of the Message</param>
        /// <param name="check">True, to show checkbox</param>
        private Messages(string m,string title, MessageType t,bool check)
        {
            this.logger.Fine("Creating Message Dialog");
            this.InitializeComponent();
            // showcheckbox must be set before AdjustComponent, because SetButtons reads it.
            this.showcheckbox = check;
            this.AdjustComponent(m,title,t);             
        }

        /// <summary>
        /// configures the message dialog according to the parameters
        /// </summary>
        /// <param name="m">Message Content</param>
        /// <param name="t">MessageType</param>
        private void AdjustComponent(string m,string title , MessageType t)
        {
            this.logger.Fine("Adjusting Message");
            this.tb_content.Text = m;
            this.tb_title.Text = title;
            this.type = t;
            
            // Every MessageType sets a system icon. RETRY shares the information icon, and LICENSE
            // and INSTALLNOW share the question icon.
            switch (type)
            {
                case MessageType.ERROR :
                    this.infoIcon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Error.Handle, System.Windows.Int32Rect.Empty, null);
                    break;
                case MessageType.WARNING :
                    this.infoIcon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Warning.Handle, System.Windows.Int32Rect.Empty, null);
                    break;
                case MessageType.INFORMATION :
                case MessageType.RETRY :
                    this.infoIcon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Information.Handle, System.Windows.Int32Rect.Empty, null);
                    break;
                case MessageType.QUESTION :
                case MessageType.LICENSE :
                case MessageType.INSTALLNOW:
                    this.infoIcon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Question.Handle, System.Windows.Int32Rect.Empty, null);
                    break;
            }
            this.SetButtons();

            /// default choice, so no choice can be retrieved after canceling the dialog
            this.choice = MessageChoice.CANCEL;

            /// registering eventhandler to Accept-Button
            btn_OK.Click += new RoutedEventHandler(this.UserAccepted);
        }

        /// <summary>
        /// configures the message dialog with the default parameters
        /// </summary>
        private void AdjustComponent()
        {
            this.logger.Fine("Adjusting Message");
            /// default choice, so no choice can be retrieved after canceling the dialog
            this.choice = MessageChoice.CANCEL;

            /// registering eventhandler to Accept-Button
            btn_OK.Click += new RoutedEventHandler(this.UserAccepted);
        }

        /// <summary>
        /// sets the user choice to DoNotShow if the checkbox is checked, otherwise to Accept
        /// for question, license, retry and install-now dialogs.
        /// </summary>
        /// <param name="sender">Object which called this event</param>
        /// <param name="args">Arguments of this event</param>
        private void UserAccepted(object sender, EventArgs args)
        {
            // A checked box returns DONOTSHOW whatever the type. Without it, QUESTION, LICENSE,
            // RETRY and INSTALLNOW turn OK into ACCEPT. For ERROR, WARNING and INFORMATION, the
            // choice stays CANCEL.
            if (cb_acceptAlways.IsChecked == true)
            {
                this.choice = MessageChoice.DONOTSHOW;
            }
            else if(this.type.Equals(MessageType.QUESTION) || this.type.Equals(MessageType.LICENSE) || this.type.Equals(MessageType.RETRY) || this.type.Equals(MessageType.INSTALLNOW))
            {
                this.choice = MessageChoice.ACCEPT;
            }
            this.Close();
        }

        /// <summary>
        ///  A static method for quickly displaying a MessageDialog, that blocks screen content behind it and
        ///  waits for user feedback.
        /// </summary>
        /// <param name="message">Message to display</param>
        /// <param name="t">Dialog Type</param>
        /// <param name="check">true if checkbox should appear, false otherwise</param>
        public static MessageChoice ShowStaticMessage(string message, string title, MessageType t, bool check) {
            // Each call replaces the static instance. A dialog that is still open is no longer
            // reachable through HideMessage.
            instance = new Messages(message, title, t, check);
            TvsuLogger.Instance.Info("Showing " + t + " Message: < "+message + " >");
            /// because its a messagedialog, this dialog should always be on top
            instance.Topmost = true;
            /// setting owner for custom position and centered display
            instance.Owner = MainFrame.Instance;
            // Owner is set, but CenterScreen centres the dialog on the screen rather than over
            // MainFrame.
            instance.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            /// hide content behind this window by blocking inputdevices
            instance.ShowDialog();
            // Choice is read after ShowDialog returns, so it is whatever the button handlers set
            // before Close. If the dialog closes some other way, it is CANCEL.
            return instance.Choice;
        }

        /// <summary>
        /// sets buttons and their visibilioties
        /// </summary>
        private void SetButtons()
        {
            if (showcheckbox)
            {
                this.cb_acceptAlways.Visibility = Visibility.Visible;
                this.cb_acceptAlways.Focusable = true;
                tb_acceptAlways.Text = ResourceManager.GetString("DO_NOT_SHOW_MESSAGE_TEXT");
            }
            else
            {
                this.cb_acceptAlways.Visibility = Visibility.Hidden;
                this.cb_acceptAlways.Focusable = false;
                // Hidden still reserves layout space. Height 0 collapses the Auto checkbox row so
                // no gap remains.
                this.cb_acceptAlways.Height = 0;
            }
            if (type == MessageType.ERROR || type == MessageType.WARNING || type == MessageType.INFORMATION)
            {
                // Only the OK label has a fallback. A failing lookup in the other branches
                // propagates out of the constructor.
                try
                {
                    btn_OK.Content = ResourceManager.GetString("OK_TEXT");
                }
                catch (Exception e)
                {
                    this.logger.Severe("No Nls object was found, using hardcoded 'OK'", e);
                    btn_OK.Content = "OK";
                }
                // Single-button types hide Cancel. HideMessage then raises its Click on a hidden
                // button, and its handler still closes with CANCEL.
                btn_Cancel.Visibility = Visibility.Hidden;
                btn_Cancel.Focusable = false;
            }
            else if (type == MessageType.QUESTION)
            {
                btn_OK.Content = ResourceManager.GetString("YES_TEXT");
                btn_Cancel.Content = ResourceManager.GetString("NO_TEXT");
                btn_Cancel.Visibility = Visibility.Visible;
                btn_Cancel.Focusable = true;
            }
            else if (type == MessageType.LICENSE)
            {
                btn_OK.Content = ResourceManager.GetString("ACCEPT_TEXT");
                btn_Cancel.Content = ResourceManager.GetString("DECLINE_TEXT");
                btn_Cancel.Visibility = Visibility.Visible;
                btn_Cancel.Focusable = true;
            }
            else if (type == MessageType.RETRY)
            {
                btn_OK.Content = ResourceManager.GetString("AU_RETRY_TEXT");
                btn_Cancel.Content = ResourceManager.GetString("DECLINE_TEXT");
                btn_Cancel.Visibility = Visibility.Visible;
                btn_Cancel.Focusable = true;
            }
            else if (type == MessageType.INSTALLNOW) {
                btn_OK.Content = ResourceManager.GetString("AU_INSTALL_NOW_TEXT");
                btn_Cancel.Content = ResourceManager.GetString("AU_INSTALL_LATER_TEXT");
                btn_Cancel.Visibility = Visibility.Visible;
                btn_Cancel.Focusable = true;
            }
        }


        public void HideMessage()
        {
            //if the dialog methods are called across threads, the main thread must be invoked, else the window will block
            this.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        if (instance != null)
                        {
                            // Raising Cancel's Click runs OnWindowCloseClick, so the blocked
                            // ShowStaticMessage returns CANCEL.
                            instance.btn_Cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        }
                    }
                    catch (Exception)
                    {
                        //cancel button is not visible, leave.
                    }
                }), new object[0]);

        }

        /// <summary>
        /// This sets CANCEL so that a choice can still be read after closing the dialog.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            /// default choice, to be able to retrieve a choice after closing the dialog
            this.choice = MessageChoice.CANCEL;
            this.Close();
        }

        /// <summary>
        /// eventhandler after the window has been loaded - adjust size of window to text size
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizes the text column to the text, because the XAML gives RowContent a fixed height
            // of 35.
            double size = 0;
            //test if string has multiple lines to calculate the size first
            if (this.tb_content.Text.Contains("\n"))
            {
                string[] lines = this.tb_content.Text.Split('\n');
                foreach (string line in lines)
                {
                    if (line != null)
                    {
                        // Measured at the FontSize of tb_content, so the measured width is the
                        // width actually rendered.
                        if (ResourceManager.MeasureTextSize(line, this.tb_content.FontSize).Width > size)
                        {
                            size = ResourceManager.MeasureTextSize(line, this.tb_content.FontSize).Width;
                        }
                    }
                }
                Regex newline = new Regex("\n");
                //set the width of the middle column and the height of the content row
                int additionalLines = newline.Matches(tb_content.Text).Count - 1;
                
                this.columnMiddle.Width = new GridLength(size);
                this.RowContent.Height = new GridLength(35 + additionalLines * 20);
            }
            else
            {
                // A single line gets half its measured width, so it wraps onto about two lines
                // inside the 35-unit row. For example, text measuring 400 gets a 200-wide column.
                this.columnMiddle.Width = new GridLength(ResourceManager.MeasureTextSize(this.tb_content.Text, this.tb_content.FontSize).Width/2);
            }

            if(this.btn_Cancel.Visibility != Visibility.Visible){
                // With Cancel hidden, OK takes Cancel's right margin of 7, so it stays aligned
                // where Cancel would sit.
                btn_OK.Margin = new Thickness(0, 5, 7, 12);
            }

            // Focus on OK means Enter confirms by default.
            btn_OK.Focus();
        }

        /// <summary>
        /// Used by both the X button and Cancel. Either one leaves the choice as CANCEL.
        /// </summary>
        private void OnWindowCloseClick(object sender, RoutedEventArgs e)
        {
             /// default choice, to be able to retrieve a choice after closing the dialog
            this.choice = MessageChoice.CANCEL;
            this.Close();
        }

        private void OnWindowBKLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window has no system title bar (WindowStyle None), so a left press anywhere on
            // the background moves it.
            this.DragMove();
        }   
    }
}
