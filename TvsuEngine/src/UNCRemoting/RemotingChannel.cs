/*
 * Builds the local IPC address of the Connector that UNCServer.exe serves, and registers this
 * process's IPC client channel at most once so calls to that address can go out.
 */
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace UNCRemoting
{
    /// <summary>
    /// The .NET Remoting channel between UNCServer.exe and its clients, on this machine only.
    /// </summary>
    public static class RemotingChannel
    {
        public const string PORT_NAME = "UNCServer";
        public const string OBJECT_URI = "Connector";

        public static string Url
        {
            get { return "ipc://" + PORT_NAME + "/" + OBJECT_URI; }
        }

        public static void RegisterClient()
        {
            lock (typeof(RemotingChannel))
            {
                // An unnamed IpcClientChannel registers as "ipc client", so this lookup finds an
                // earlier registration; registering a second channel of the same name would throw.
                if (ChannelServices.GetChannel("ipc client") == null)
                {
                    ChannelServices.RegisterChannel(new IpcClientChannel(), false);
                }
            }
        }
    }
}
