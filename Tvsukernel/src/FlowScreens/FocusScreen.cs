using System.Windows;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// A screen of MainFrame.
    /// </summary>
    public interface FocusScreen
    {
        /// <summary>
        /// Puts the focus where the user starts on this screen.
        /// </summary>
        void SetFocusScreen();

        /// <summary>
        /// Sets MainFrame's buttons for this screen and wires the screen's handlers.
        /// </summary>
        void SetActions(RoutedEventHandler[] eh);
    }
}
