using System.Collections;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

#pragma warning disable CA1061 // Do not hide base class methods
#pragma warning disable CA1063 // Implement IDisposable Correctly

namespace GaltaVan.Profiler.Memory.Graph
{
  /// <summary>
  /// A graph node standing for a set of instances, exposing their ids, count, size and type
  /// grouping.
  /// </summary>
  public interface IInstancesNode
  {
    /// <summary>
    /// Null when the byte count is not available.
    /// </summary>
    long? BytesCount { get; }

    IEnumerable<TypeInstanceId> Instances { get; }
    
    /// <summary>
    /// Used for membership checks without enumerating Instances.
    /// </summary>
    bool ContainsInstance(TypeInstanceId instanceId);
    
    int InstancesCount { get; }

    /// <summary>
    /// Gets the instance id of the root that was included in the graph.
    /// If the subgraph has more than one root, a invalid instance id should be returned.
    /// </summary>
    TypeInstanceId SingleInstance { get; }

    /// <summary>
    /// Gets the single added type of the subgraph. This is either equal to the type of the single root, 
    /// or the correct base class for the roots.
    /// This method should return null if the subgraph contains more than one type.
    /// Otherwise a <see cref="ManagedType"/> with kind of kind <see cref="ManagedTypeKind.Snapshot"/> is returned.
    /// </summary>
    /// <returns>The base type of the single instance, if a single base type can be established; otherwise <c>null</c>.</returns>
    ManagedType GetSingleType(ProfilerComparison comparison);

    /// <summary>
    /// Groups the node's instances by managed type for the given comparison.
    /// </summary>
    IDictionary<ManagedType, CollapsedInstancesData> GetCollapsedTypes(ProfilerComparison comparison);
  }
}
