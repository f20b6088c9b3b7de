/*
 * Callback hidden from editor listings that takes an instance, the instance it came from, and
 * recorded depths, and returns a ReferenceWalkerAction.
 */
using System;
using System.ComponentModel;

namespace GaltaVan.Profiler.Memory
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public delegate ReferenceWalkerAction ReferenceWalkerWithDepthCallback(TypeInstanceId instanceId, TypeInstanceId fromInstanceId, InstanceDictionary<Int32> instanceDepths);
}
