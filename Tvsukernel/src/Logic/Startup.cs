/*
 * Entry point. It builds the SDK, the model and the controller that joins them, and lets a first
 * argument replace the model's starting screen, which is WELCOME by default. It then starts the
 * GUI.
 */
using System;
using Tvsu.Sdk;
using Tvsu.Util.Log;

namespace Tvsukernel.Logic
{
    /// <summary>
    /// The program's start: Tvsukernel.exe [screen], where screen is a ScreenNames value.
    /// </summary>
    public static class Startup
    {
        public static App MyApp;

        [STAThread]
        public static void Main(string[] args)
        {
            TvsuLogger.Instance.Info("Starting Tvsukernel...");
            SuSdk sdk = new SuSdk();
            GUIModel model = new GUIModel(sdk);
            GUIController controller = new GUIController(sdk, model);
            if (args.Length > 0)
            {
                model.CurrentScreen = args[0];
            }
            controller.StartGUI(true);
        }
    }
}
