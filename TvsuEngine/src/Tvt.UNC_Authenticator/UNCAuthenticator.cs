/*
 * Each read of UNCConnector registers the client channel and then returns a remoting proxy for the
 * Connector at RemotingChannel.Url.
 */
using System;
using UNCObject;
using UNCRemoting;

namespace Tvt.UNC_Authenticator
{
    public static class UNCAuthenticator
    {
        /// <summary>
        /// UNCServer's Connector, through .NET Remoting.
        /// </summary>
        public static Connector UNCConnector
        {
            get
            {
                RemotingChannel.RegisterClient();
                return (Connector)Activator.GetObject(typeof(Connector), RemotingChannel.Url);
            }
        }
    }
}
