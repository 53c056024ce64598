/*
 * Seven exception types that add no members, so each is raised with the default Exception message
 * and no inner exception.
 */
using System;

namespace Tvt.ConnectionSettings
{
    public class ConnectException : Exception { }

    public class CertificateValidationException : Exception { }

    public class ProxyAuthenticationCanceledException : Exception { }

    public class ProxyAuthenticationException : Exception { }

    public class ProxyConnectionException : Exception { }

    public class SocksConnectionException : Exception { }

    public class AutoScriptEvaluationException : Exception { }
}
