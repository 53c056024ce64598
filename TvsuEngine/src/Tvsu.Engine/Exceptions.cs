/*
 * Three parameterless exception types; none adds a message or data of its own.
 */
using System;

namespace Tvsu.Engine
{
    public class RestartNeededException : Exception { }

    public class UserCancelException : Exception { }

    public class NotEnoughDiskSpace : Exception { }
}
