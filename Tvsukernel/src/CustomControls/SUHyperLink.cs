using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// A button drawn as a link, that knows the control it belongs to.
    /// </summary>
    public class SUHyperLink : Button
    {
        private static readonly ControlTemplate linkTemplate = new ControlTemplate(typeof(Button))
        {
            VisualTree = new FrameworkElementFactory(typeof(ContentPresenter))
        };

        public SUHyperLink(string text, UserControl parent)
        {
            Content = new TextBlock(new System.Windows.Documents.Underline(new System.Windows.Documents.Run(text)));
            Template = linkTemplate;
            Foreground = Brushes.Blue;
            Cursor = Cursors.Hand;
            HorizontalAlignment = HorizontalAlignment.Left;
            MyParent = parent;
        }

        public UserControl MyParent { get; private set; }
    }

    /// <summary>
    /// A button that knows the control it belongs to.
    /// </summary>
    public class SUButton : Button
    {
        public SUButton(string text, UserControl parent)
        {
            Content = text;
            MyParent = parent;
        }

        public UserControl MyParent { get; private set; }
    }
}
