/*
 * Two exception types with no members beyond those of Exception.
 */
using System;

namespace Tvt.Helpcenter.Quest
{
    public class NoResultsFoundException : Exception { }

    public class UnknownException : Exception { }
}
