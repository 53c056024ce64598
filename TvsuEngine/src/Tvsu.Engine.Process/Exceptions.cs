/*
 * Three exception types that add no constructor or member to Exception itself.
 */
using System;

namespace Tvsu.Engine.Process
{
    public class EgatherException : Exception { }

    public class MappingInterfaceException : Exception { }

    public class HelloProcessException : Exception { }
}
