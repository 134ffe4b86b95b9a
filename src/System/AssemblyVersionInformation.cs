/*
 * Holds the assembly version as a compile-time constant.
 */
using System;

namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string Version = "2.2.1.67";
    }
}
