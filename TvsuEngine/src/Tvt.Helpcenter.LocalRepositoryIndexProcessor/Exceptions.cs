/*
 * Two exception types, each built from a message; IndexProcessor raises them when a repository
 * folder or its index cannot be used.
 */
using System;

namespace Tvt.Helpcenter.LocalRepositoryIndexProcessor
{
    public class ConnectionFailureException : Exception
    {
        public ConnectionFailureException(string message) : base(message) { }
    }

    public class LocalRepositoryDatabaseException : Exception
    {
        public LocalRepositoryDatabaseException(string message) : base(message) { }
    }
}
