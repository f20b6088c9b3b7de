/*
 * Declares two type-instance filtering pieces and a small event-id enum. The interface adds a
 * ComparedFilterInfo update to ITypeInstancesFilter. The delegate maps one TypeInstanceId and its
 * inclusion flag to a result type chosen by the caller.
 */
using GaltaVan.Profiler.Memory;
using System;
using System.Runtime.Versioning;
using System.Security;

namespace GaltaVan.Profiler.Memory.Buffers
{
    using GaltaVan.Diagnostics;
    using GaltaVan.Profiler.Metadata;
    using System.Collections.Concurrent;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;

    internal interface AttributesInternal : ITypeInstancesFilter
    {
        void UpdateComparedFilterInfo(ComparedFilterInfo filterInfo);
    }

    internal delegate TResult TypeInstanceSelector<TResult>(TypeInstanceId instanceId, bool isIncluded);
}

namespace GaltaVan.Profiler.Core
{
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Metadata.Native;
    using System.Diagnostics.Contracts;
    using System.Dynamic;
    using System.IO.Compression;
    using System.IO.Pipes;

    internal enum ProfilerEventId
    {
        /// <summary>
        /// Each member's value equals the number in its name, so (ProfilerEventId)1951 is Event1951
        /// and casting back gives 1951.
        /// </summary>
        Event1950 = 1950,
        Event1951 = 1951,
        Event1952 = 1952,
    }
}
