/*
 * Collects shared integer constants: one negative error result and four values from 100 to 400.
 * Two of the four are typed uint and two are int, which matters when comparing them with variables
 * of the other type.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security;

namespace GaltaVan.Profiler.Memory
{
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata.Managed;

    internal static class ProfilerCodes
    {
        internal const int ErrorResult = -2147481646;
        internal const uint Value100 = 100u;
        internal const uint Value200 = 200u;
        internal const int Value300 = 300;
        internal const int Value400 = 400;
    }
}
