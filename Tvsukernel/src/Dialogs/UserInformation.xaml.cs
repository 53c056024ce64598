/*
 * Modal dialog that shows the system's OS, MTM and OS language and returns whether the user agreed
 * to send them. ShowUserInformation builds the window, runs it modally and reads back the choice,
 * which stays DONOTSEND unless OK is pressed. When the static prompt flag is set beforehand, the
 * read-only MTM field is swapped for an editable box. Typing and pasting into that box are
 * filtered to letters and digits, and OK stays disabled until at least four trimmed characters are
 * entered. The entered value is kept in a static field that the caller reads after the dialog
 * returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tvsu.Beans;
using Tvsu.Util.Log;
using Tvsukernel.FlowScreens;
using Tvsukernel.Logic;

namespace Tvsukernel.Dialogs
{
	public partial class UserInformation : Window
	{
		/// <summary>
		/// Read during construction, so it must be set before ShowUserInformation for the dialog to
		/// open in prompt mode.
		/// </summary>
		public static bool PromptMTM
		{
			set	  
			{
				promptMTM = value;
			}

		} 

		const int MIN_MTM_CHARACTER = 4;
		const int MAX_MTM_CHARACTERS = 20;
		/// <summary>
		/// Holds the trimmed, upper-cased MTM from the last OK in prompt mode; otherwise it keeps
		/// its earlier value.
		/// </summary>
		private static string mtmPrompted = "";

		private static bool promptMTM = false;


		public static string MTMPrompted
		{
			get { return UserInformation.mtmPrompted; }
		}

		/// <summary>
		/// Routed command bound to the Escape key with no modifiers, registered with MainFrame as
		/// its owner type.
		/// </summary>
		public static RoutedUICommand EscCommand = new RoutedUICommand(		"EscCommand",	
																			"EscCommand",	
																			typeof(MainFrame),
																			new InputGestureCollection(new InputGesture[] {new KeyGesture(Key.Escape, ModifierKeys.None, "Close")}));

		public enum Choice {SEND, DONOTSEND, NEVERSHOW};

		private TvsuLogger logger 					= TvsuLogger.Instance;

		private Choice choice 						= Choice.DONOTSEND;
		public Choice  UserChoice { get {return choice;} }

		private UserInformation(SystemProperties properties, string mastheadtitle)		
		{
			InitializeComponent();
			AdjustComponent(properties,mastheadtitle);
		}
		
		private void AdjustComponent(SystemProperties properties, string mastheadtitle)
		{	
			logger.Fine("Adjusting User information screen...");
			// In prompt mode OK starts disabled; tbt_mtm_TextChanged enables it once the entry is
			// long enough.
			if (promptMTM)
			{
				tb_mtm.Visibility = Visibility.Hidden;
				tb_mtm.Focusable = false;
				tbt_mtm.Visibility = Visibility.Visible;
				tbt_mtm.Focus(); // Set the focus on text box so it looks like it is editable
				btn_ok.IsEnabled = false;
			}
			else
			{
				btn_ok.Focus();
			}
			SetNLSTexts(properties);
			
			btn_ok.Click		+= new RoutedEventHandler(OkPressed);
		}


		/// <summary>
		/// Cancels the paste when the clipboard has no string or the pasted string fails
		/// IsNumericOrChar. Only the pasted piece is checked, so the combined length is capped
		/// later by tbt_mtm_TextChanged.
		/// </summary>
		private void tbt_mtm_Pasting(object sender, DataObjectPastingEventArgs e)
		{
			if (e.DataObject.GetDataPresent(typeof(String))) 
			{
				String text = (String)e.DataObject.GetData(typeof(String));
				if (!IsNumericOrChar(text))
				{
					e.CancelCommand();
				}
			}
			else 
			{
				e.CancelCommand();
			}
		}
		
		
		/// <summary>
		/// Blocks Space at key-down, ahead of the text-input filter below.
		/// </summary>
		private void tbt_mtm_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space)			// this space is a actual character typed in keyboard.
			{
				e.Handled = true;
			}
		}
		
		private void tbt_mtm_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (!IsNumericOrChar(e.Text))
			{
				e.Handled = true;	// PreviewTextInput corresponds to "Key Press" not to "Key Down". It is "e.Handled" because it doesn't throw exception Text is not valid
				return;
			}
			e.Handled = false;
		}
		
		/// <summary>
		/// Accepts 1 to 20 characters, each a letter or digit: "ab12" passes, while "ab-1", "" and
		/// a 21-character string fail.
		/// </summary>
		public static bool IsNumericOrChar(string text) 
		{
			if(String.IsNullOrEmpty(text))  
			{	
				return false;
			}
			if(text.Length > MAX_MTM_CHARACTERS)  
			{	
				return false;
			}
			foreach (char c in text)
			{
				if (!Char.IsDigit(c) && !Char.IsLetter(c))
				{
					return false;
				}
			}
			return true;
		}	
				

		private void SetNLSTexts(SystemProperties properties)
		{
			try
			{
				logger.Fine("Loading User information NLS strings...");
				
				tb_os.Text						= properties.Os;
				tb_mtm.Text						= properties.Mtm;
				tb_lang.Text					= properties.OsLanguage;
				
				tb_title.Text					= ResourceManager.GetString("USER_INFORMATION_TEXT"); 
				tb_desc1.Text					= ResourceManager.GetString("USER_INFORMATION_HEADING_TEXT");
				
				// In prompt mode the MTM label text is left unset, and the read-only field is
				// swapped for the editable one.
				if (!promptMTM)
				{
					tb_mtm_label.Text				= ResourceManager.GetString("MTM_TEXT");   
				}
				else
				{
					tb_mtm.Visibility = Visibility.Hidden;
					tb_mtm.Focusable = false;
					tbt_mtm.Visibility = Visibility.Visible;
					tbt_mtm.Focusable = true;
				}

				tb_os_label.Text				= ResourceManager.GetString("OS_TEXT");  
				tb_lang_label.Text				= ResourceManager.GetString("OS_LANGUAGE_TEXT");																	
				
				
				// In prompt mode the "do not ask again" checkbox is hidden and the not-found
				// message is shown in its place.
				if (!promptMTM)
				{
					at_acceptAlways.Text			= ResourceManager.GetString("DO_NOT_ASK_AGAIN_TEXT");
				}
				else
				{
					tb_mtmNotFound.Text				= ResourceManager.GetString("MTM_NOT_FOUND_TEXT");

					cb_acceptAlways.Visibility = Visibility.Hidden;
					cb_acceptAlways.Focusable = false;

					tb_mtmNotFound.Visibility = Visibility.Visible;
					tb_mtmNotFound.Focusable = true;

				}

				tb_desc2.Text					= ResourceManager.GetString("USER_INFORMATION_DIR_TEXT");
				
				btn_ok.Content 					= ResourceManager.GetString("OK_TEXT");
				btn_cancel.Content				= ResourceManager.GetString("CANCEL_TEXT");
			}
			catch
			{
				
			}
		}
		

		private void OnWindowBKLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}


		private void OnWindowCloseClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}


		private void OkPressed(object sender, EventArgs args)
		{
			if (promptMTM)
			{
				// For example, " ab12 " is stored as "AB12".
				mtmPrompted = tbt_mtm.Text.Trim().ToUpper(System.Globalization.CultureInfo.InvariantCulture);

			}
				
			Hide();
			// This runs after Hide, so ShowDialog has not returned yet and the caller reads the
			// updated choice. OK sends the information; with the box checked the screen is also
			// never shown again. In prompt mode the box is hidden and stays unchecked.
			choice = cb_acceptAlways.IsChecked.Value ? Choice.NEVERSHOW : Choice.SEND;
		}


		/// <summary>
		/// Blocks until the dialog is hidden or closed. Closing without OK returns the default
		/// DONOTSEND.
		/// </summary>
		public static Choice ShowUserInformation(SystemProperties properties, string mastheadtitle)
		{
			UserInformation userInformation = new UserInformation(properties, mastheadtitle);
			userInformation.Owner 			= MainFrame.Instance;
			userInformation.ShowDialog();
			
			return userInformation.UserChoice;
		}

		private void tbt_mtm_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Length is measured after trimming, so "  ab " counts as 2 and keeps OK disabled.
			if (tbt_mtm.Text.Trim().Length < MIN_MTM_CHARACTER)
			{
				btn_ok.IsEnabled = false;
			}
			else
			{
				btn_ok.IsEnabled = true;
				// Handle overflow - navigator may have textbox with no "maxchar" property (bugfix 110135)
				if (tbt_mtm.Text.Trim().Length > MAX_MTM_CHARACTERS)
				{
					// Keeps the first 20 characters of the untrimmed text. Setting Text raises
					// this handler again, which then finds the length within range.
					tbt_mtm.Text = tbt_mtm.Text.Substring(0, MAX_MTM_CHARACTERS); 
				}
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			btn_ok.Focus();
		}
	}
}
