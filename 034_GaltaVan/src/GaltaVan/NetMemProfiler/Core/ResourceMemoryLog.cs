/*
 * Builds a table of resource instances read from a tracked stream for one snapshot, then can fold
 * in a comparison snapshot. The build order is BeginBuildHeap, AddInstance per record,
 * InstancesReported, then EndBuildHeap. A comparison then follows as BeginComparisonAppend,
 * AddInstance per record and EndComparisonAppend. A comparison record whose id matches a current
 * instance resets it, and unmatched ones are summed into old-resource summaries keyed by module
 * and method. Flag fields enforce this order by throwing InvalidOperationException.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using System;
using System.Collections.Generic;
using System.IO;

namespace GaltaVan.NetMemProfiler.Core
{
  internal class ResourceMemoryLog : IDisposable
  {
    private static readonly ILogger s_log = LoggerManager.GetLogger(typeof(ResourceMemoryLog));

    private struct ModuleMethodLang : IEquatable<ModuleMethodLang>
    {
      internal uint Module;
      internal uint Method;
      internal ModuleMethodLang(uint module, uint method)
      {
        this.Module = module;
        this.Method = method;
      }

      /// <summary>
      /// Sums both fields, so module 5 with method 7 and module 7 with method 5 both hash to 12;
      /// Equals compares each field, which keeps such keys distinct.
      /// </summary>
      public override int GetHashCode()
      {
        return (int)(Module + Method);
      }

      public bool Equals(ModuleMethodLang other)
      {
        return ((other.Method == this.Method) && (other.Module == this.Module));
      }
    }

    private int m_SnapshotNo;
    private int m_comparisonSnapShotNo;
    private IMemoryStaticData m_staticData;
    private bool m_buildHeap;
    private bool m_appendingComparison;
    private bool m_reportingInstances;
    private bool m_File_OK;
    private ComparisonSnapshotData m_comparisonData;
    private bool m_computedSizes;

    /// <summary>
    /// Comparison records that match a key here reset that instance instead of being stored.
    /// </summary>
    private Dictionary<ResourceInstanceId, ResourceInstanceBase> m_instances = new Dictionary<ResourceInstanceId, ResourceInstanceBase>();
    private Dictionary<ModuleMethodLang, OldResourceInfo> m_oldResources = new Dictionary<ModuleMethodLang, OldResourceInfo>();

    internal ResourceMemoryLog()
    {
    }

    /// <summary>
    /// Takes over the reader's instance table and static data and gives the reader an empty table,
    /// so the two no longer share it; the heap is left complete, ready for a comparison append.
    /// </summary>
    internal void BeginBuildResourceHeapFromReader(ResourceMemoryLog reader)
    {
      this.ReleaseHeap(false);
      m_staticData = reader.m_staticData;
      m_SnapshotNo = reader.m_SnapshotNo;
      m_File_OK = true;
      m_instances = reader.m_instances;
      reader.m_instances = new Dictionary<ResourceInstanceId, ResourceInstanceBase>();
    }

    /// <summary>
    /// Rejects a build already in progress and a null provider, then clears both tables and enters
    /// the reporting phase.
    /// </summary>
    internal void BeginBuildHeap(int snapshotNo, int comparisonSnapshotNo, IMemoryStaticData staticDataProvider)
    {
      if (m_buildHeap)
        throw new InvalidOperationException("Heap is already being built");

      if (staticDataProvider == null)
        throw new ArgumentNullException("staticDataProvider");

      m_SnapshotNo = snapshotNo;
      m_comparisonSnapShotNo = comparisonSnapshotNo;
      m_staticData = staticDataProvider;
      m_oldResources.Clear();
      m_instances.Clear();

      m_buildHeap = true;
      m_reportingInstances = true;

      m_comparisonData = null; // Clear potentially old reference.

      m_appendingComparison = false;
    }

    /// <summary>
    /// Links each instance to its outer instance, skipping outer ids not in the table. It runs
    /// after all records are added so outer instances added later are found, and it ends the
    /// reporting phase that EndBuildHeap checks.
    /// </summary>
    internal void InstancesReported()
    {
      foreach (ResourceInstanceBase instance in m_instances.Values)
      {

        if (instance.OuterInstanceId.HasValue)
        {
          ResourceInstanceBase outerInstance;
          m_instances.TryGetValue(instance.OuterInstanceId, out outerInstance);
          if (outerInstance != null)
            outerInstance.AddOuterInstance(instance);

        }
      }

      m_reportingInstances = false;
    }

    /// <summary>
    /// The reporting check runs first, so on a fresh log the call fails with the
    /// missing-BeginBuildHeap message.
    /// </summary>
    internal void EndBuildHeap()
    {
      s_log.Info("EndBuildHeap begin");
      if (m_reportingInstances)
      {
        throw new InvalidOperationException("Cannot call EndBuildHeap before InstancesReported has been called.");
      }
      else if (m_buildHeap == false)
      {
        throw new InvalidOperationException("Cannot call EndBuildHeap before BeginBuildHeap has been called.");
      }

      m_buildHeap = false;
      m_File_OK = true;
      s_log.Info("EndBuildHeap end");
    }

    /// <summary>
    /// Clears both tables and resets the phase flags and snapshot numbers; releaseMemory is only
    /// logged.
    /// </summary>
    internal void ReleaseHeap(bool releaseMemory)
    {
      s_log.Info(String.Format("ReleaseHeap begin, releaseMemory={0}", releaseMemory));

      m_instances.Clear();
      m_oldResources.Clear();

      m_File_OK = false;
      m_buildHeap = false;
      m_SnapshotNo = 0;
      m_comparisonSnapShotNo = 0;
      m_reportingInstances = false;
      m_appendingComparison = false;

      s_log.Info("ReleaseHeap end");
    }

    internal void ResetComparison()
    {
      s_log.Info("Clearing comparison objects");
      m_oldResources.Clear();
      foreach (ResourceInstanceBase instance in m_instances.Values)
      {
        instance.Reset(true);
      }
    }

    /// <summary>
    /// Needs a completed heap and no append in progress. Null comparison data is allowed: module
    /// values then stay untranslated in AddInstance and m_computedSizes is false.
    /// </summary>
    internal void BeginComparisonAppend(int comparisonSnapshotNo, ComparisonSnapshotData comparisonData)
    {
      if (!m_File_OK)
        throw new InvalidOperationException("Cannot append comparison data before the current data has been added.");

      if (m_appendingComparison)
        throw new InvalidOperationException("Already appending comparison.");
      
      s_log.Info(string.Format("BeginComparisonAppend called, comparisonSnapShotNo={0}", comparisonSnapshotNo));

      // A non-zero number, whether set by BeginBuildHeap or an earlier append, triggers
      // ResetComparison first.
      if (m_comparisonSnapShotNo != 0)
        this.ResetComparison();
      
      m_appendingComparison = true;
      m_comparisonData = comparisonData;
      if (comparisonData != null)
      {
        m_computedSizes = comparisonData.ComputedSizes;
      }
      else
      {
        m_computedSizes = false;
      }

      m_File_OK = false;
      m_comparisonSnapShotNo = comparisonSnapshotNo;
    }

    internal void EndComparisonAppend()
    {
      if (!m_appendingComparison)
        throw new InvalidOperationException("Cannot end comparison append, without starting it first.");

      m_appendingComparison = false;
      m_File_OK = true;
      m_comparisonData = null;

      s_log.Info("Comparison append finished");
    }

    /// <summary>
    /// Reads a type byte, then the instance body parsed by the matching class. Standard records go
    /// into m_instances, and comparison records either reset a current instance or count into a
    /// summary.
    /// </summary>
    internal void AddInstance(TrackedMemoryStream instancesStream, InstanceType heapInstanceType, int comparisonOffset)
    {
      // Allowed while reporting during a build or while appending; after InstancesReported but
      // before EndBuildHeap it throws.
      if ((!m_buildHeap || !m_reportingInstances) && !m_appendingComparison)
        throw new InvalidOperationException(String.Format("Invalid state for AddInstance, buildingHeap={0}, reportingInstances={1}, appendingComparison={2}",
          m_buildHeap, m_reportingInstances, m_appendingComparison));
      // While appending, only the two comparison kinds pass this check.
      if (m_appendingComparison && heapInstanceType != InstanceType.MarkedForLaterAppendCompare && heapInstanceType != InstanceType.Comparison)
        throw new InvalidOperationException("Only comparison objects can be added when appending comparison");
      
      switch (heapInstanceType)
      {
        case InstanceType.Standard:
        case InstanceType.MarkedForLaterAppendCompare:
        case InstanceType.Comparison:
          {
            
            ResourceType resType = (ResourceType) instancesStream.ReadByteWithSizeTrack();
            ResourceInstanceBase resInstance;
            switch (resType)
            {
              case ResourceType.Standard:
                resInstance = new StdResourceInstance(instancesStream, false, comparisonOffset, m_staticData);
                break;
              case ResourceType.StandardWithMemory:
                resInstance = new StdResourceInstance(instancesStream, true, comparisonOffset, m_staticData);
                break;
              case ResourceType.HeapMemory:
                resInstance = new HeapMemory(instancesStream, comparisonOffset, m_staticData);
                break;
              case ResourceType.VirtualAllocMemory:
                resInstance = new VirtualAllocMemory(instancesStream, comparisonOffset, m_staticData);
                break;
              default:
                throw new InvalidOperationException("Unexpected ResourceType read.");
            }

            uint instanceId = resInstance.InstanceId.GetRawData();
            uint module = resInstance.Resource.Module;
            uint methodToken = resInstance.MethodToken;
            ResourceInstanceId bigId = new ResourceInstanceId(instanceId);

            // Dictionary.Add throws on a duplicate key, so each standard id may appear once per
            // build.
            if (heapInstanceType == InstanceType.Standard)
              m_instances.Add(bigId, resInstance);
            else
            {
              ResourceInstanceBase instanceBase;
              if (m_instances.TryGetValue(bigId, out instanceBase))
                instanceBase.Reset(false);
              else
              {
                UnmanagedResource unmanaged = null;
                // With comparison data the module is translated before keying, and the call may
                // also supply an unmanaged resource for a new summary.
                if (m_comparisonData != null)
                  module = m_comparisonData.FindModuleStringOffset(module, out unmanaged);

                OldResourceInfo comparisonInfo;
                if (!m_oldResources.TryGetValue(new ModuleMethodLang(module, methodToken), out comparisonInfo))
                {
                  comparisonInfo = new OldResourceInfo(module, unmanaged, methodToken);
                  m_oldResources.Add(new ModuleMethodLang(module, methodToken), comparisonInfo);
                }

                // Memory resources pass their size to AddInstance, and also to
                // AddAssociatedInstance when they have an outer id. Other resources call
                // AddInstance without a size and always pass their size as associated.
                if (resInstance is MemoryResourceInstance)
                {
                  comparisonInfo.AddInstance(resInstance.Size);
                  if (resInstance.OuterInstanceId.HasValue)
                    comparisonInfo.AddAssociatedInstance(resInstance.Size);
                }
                else
                {
                  comparisonInfo.AddInstance();
                  comparisonInfo.AddAssociatedInstance(resInstance.Size);
                }
              }
            }
          }
          break;
        default:
          throw new ArgumentException("Invalid argument", "heapInstanceType");
      }
    }
    
    internal ICollection<ResourceInstanceBase> ResourceInstances
    {
      get { return m_instances.Values; }
    }

    internal ICollection<OldResourceInfo> OldResources
    {
      get { return m_oldResources.Values; }
    }

    /// <summary>
    /// Writes the count, then a type byte and body per instance, then a trailing zero int. A
    /// StdResourceInstance is written as StandardWithMemory only when its size is positive.
    /// </summary>
    internal void WriteResourceInstances(BinaryWriter writer, bool deltaWrite)
    {
      s_log.Info("Write resource instances enter");

      if (deltaWrite)
      {
        throw new NotImplementedException("Cannot write delta instances.");
      }
      else
      {
        writer.Write(m_instances.Count);
        foreach (ResourceInstanceBase instance in m_instances.Values)
        {
          ResourceType resType;
          if (instance is StdResourceInstance)
          {
            if (((StdResourceInstance) instance).Size > 0)
              resType = ResourceType.StandardWithMemory;
            else
              resType = ResourceType.Standard;
          }
          else if (instance is VirtualAllocMemory)
          {
            resType = ResourceType.VirtualAllocMemory;
          }
          else if (instance is HeapMemory)
          {
            resType = ResourceType.HeapMemory;
          }
          else
          {
            throw new InvalidOperationException("Unknown ResourceInstance type");
          }
          writer.Write((byte) resType);
          instance.Write(writer);
        }
        writer.Write((int) 0);
      }

      s_log.Info("Write resource instances leave");
    }

    /// <summary>
    /// Returns null when the id is not in the table.
    /// </summary>
    internal ResourceInstanceBase GetResourceInstanceByInstanceId(uint instanceId)
    {
      ResourceInstanceBase value;
      m_instances.TryGetValue(new ResourceInstanceId(instanceId), out value);

      return value;
    }

    #region IDisposable Members

    /// <summary>
    /// Does nothing; the tables are cleared through ReleaseHeap.
    /// </summary>
    public void Dispose()
    {
    }

    #endregion
  }
}
