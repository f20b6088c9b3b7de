using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace T
{
  /// <summary>
  /// Issue analyser that inspects the live instances of the compared types.
  /// </summary>
  internal partial class LiveInstanceIssueAnalyser : IssueAnalyser
  {
    /// <summary>
    /// Enumerates the live instances of the specified types, retrieving them in batches.
    /// </summary>
    /// <param name="types">The types to enumerate.</param>
    /// <returns>The compared type and instance ids of each type with live instances.</returns>
    private IEnumerable<ComparedTypeEntry> GetComparedTypeEntries(ComparedSingleTypeInfo[] types)
    {
      int liveInstancesCount = this.Comparison.LiveInstancesCount;
      // A batch holds at least 100000 instances, or a tenth of all live instances if that is
      // larger. For example, 3000000 live instances give batches of 300000.
      int batchSize = Math.Max(100000, liveInstancesCount / 10);
      int typeIndex = 0;

      while (typeIndex < types.Length)
      {
        List<ManagedType> batchTypes = new List<ManagedType>();
        int batchInstancesCount = 0;
        // A batch is closed only after the threshold is passed, so it can go over batchSize by up
        // to one type's count.
        while (batchInstancesCount < batchSize && typeIndex < types.Length)
        {
          // A null count is treated as 0, so the type is skipped.
          int typeInstancesCount = types[typeIndex].LiveInstancesCount ?? 0;
          if (typeInstancesCount > 0)
          {
            batchInstancesCount += typeInstancesCount;
            batchTypes.Add(types[typeIndex].TypeInfo);
          }
          typeIndex++;
        }

        // A batch may contain only types with zero instances; the query is then skipped.
        if (batchInstancesCount > 0)
        {
          foreach (KeyValuePair<ManagedType, CompactList<TypeInstanceId>> pair in this.Comparison.lV(batchTypes, true))
          {
            yield return new ComparedTypeEntry
            {
              ComparedType = this.Comparison.GetComparedType(pair.Key),
              InstanceIds = pair.Value
            };
          }
        }
      }
    }

    #region Nested Types

    /// <summary>
    /// A compared type together with the ids of its live instances.
    /// </summary>
    private struct ComparedTypeEntry
    {
      internal ComparedSingleTypeInfo ComparedType { get; set; }

      internal CompactList<TypeInstanceId> InstanceIds { get; set; }
    }

    #endregion
  }
}
