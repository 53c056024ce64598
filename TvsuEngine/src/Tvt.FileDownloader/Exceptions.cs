/*
 * Two exception types; only DownloadException takes a message, which SuSdk fills in.
 */
using System;

namespace Tvt.FileDownloader
{
    public class DownloadException : Exception
    {
        public DownloadException(string message) : base(message) { }
    }

    public class PackageContentServerProtocolException : Exception { }
}
