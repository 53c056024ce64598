using System;
using System.Windows;
using System.Windows.Threading;

namespace Tvsukernel.Logic
{
    /// <summary>
    /// The WPF application; Startup.Main creates and runs it.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Lets the dispatcher do the work that is waiting.
        /// </summary>
        public static void DoEvents()
        {
            Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }
    }
}
