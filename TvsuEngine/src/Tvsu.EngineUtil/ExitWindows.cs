/*
 * Restarts Windows at once by starting shutdown.exe hidden, without a console window and without
 * waiting for it.
 */
namespace Tvsu.EngineUtil
{
    public static class ExitWindows
    {
        /// <summary>
        /// Asks Windows to restart now.
        /// </summary>
        public static void RestartSystem()
        {
            // "/r" asks for a restart rather than a power-off, and "/t 0" makes the countdown zero
            // seconds.
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo("shutdown.exe", "/r /t 0");
            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            System.Diagnostics.Process.Start(info);
        }
    }
}
