/*
 * Collects instance entries from a profiler comparison into a read-only list and keeps summary
 * flags that describe the whole set, such as whether every entry has a value or array usage. The
 * constructor builds one data provider from the comparison, and the session and process used later
 * are read from that provider. Each Add builds an entry over the provider, stops at a maximum
 * count and updates the flags. Dispose releases the provider and sets it to null, so Add,
 * AssignInstanceIssues and InitAdditionalFields need to run before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using AM = GaltaVan.Profiler.Memory.Presenters;

using GaltaVan;
using GaltaVan.Threading;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using GaltaVan.Profiler.Memory.Analysis;
using Metadata = GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Presenters
{
    public class InstanceEntryList : ReadOnlyCollection<InstanceEntry>, INotifyCollectionChanged, IDisposable
    {
        InstancesSummaryFlags summaryFlags;

        readonly ProfilerSession? session;
        readonly ProfiledProcess? process;
        readonly ProfilerComparison comparison;

        readonly int MaxInstances;

        bool truncated;
        InstanceEntry.DataProvider? memoryContext;

        public InstanceEntryList(
            ProfilerComparison comparison,
            ReferencesOption refOption,
            GaltaVan.Profiler.Presenters.FieldTextProvider? fieldTextProvider,
            int maxInstances = int.MaxValue) : base(new List<InstanceEntry>())
        {
            // Every entry this list creates shares this provider, and issue results and additional
            // field columns are applied through it.
            this.memoryContext = new InstanceEntry.DataProvider(comparison, refOption, fieldTextProvider!, null!);

            this.session = this.memoryContext.PrimarySession;
            this.process = this.memoryContext.Runtime;
            this.comparison = comparison;

            this.summaryFlags = new InstancesSummaryFlags();
            this.summaryFlags.HasNewRemoved = comparison.HasNewAndRemovedData;
            this.summaryFlags.HasInstanceAddress = this.session != null && this.session.InstanceAddressesIncluded;
            // The unreachable flag follows one bit of the references option: an option with
            // IncludeUnreachable set gives true, any other gives false.
            this.summaryFlags.HasUnreachable = (refOption & ReferencesOption.IncludeUnreachable) != 0;

            MaxInstances = maxInstances;
        }

        /// <summary>
        /// Handlers can be added and removed but none are kept, so subscribers are never told about
        /// Add.
        /// </summary>
        event NotifyCollectionChangedEventHandler? INotifyCollectionChanged.CollectionChanged { add { } remove { } }

        public InstancesSummaryFlags SummaryFlags => this.summaryFlags;

        public bool InstancesTruncated => this.truncated;

        public void AssignInstanceIssues(IDictionary<TypeInstanceId, AnalysisInfoLevel> instanceIssues)
        {
            this.memoryContext!.ApplyAnalysisResult(instanceIssues);
        }

        public IReadOnlyList<AdditionalFieldColumnInfo> InitAdditionalFields(
            GaltaVan.Metadata.Managed.ManagedType type,
            IEnumerable<AdditionalFieldPath>? additionalFieldPaths)
        {
            return this.memoryContext!.GetAdditionalFieldColumns(type, additionalFieldPaths ?? System.Linq.Enumerable.Empty<AdditionalFieldPath>());
        }

        public void Add(TypeInstanceId instanceId)
        {
            InstanceEntry entry = new InstanceEntry(instanceId, this.memoryContext!);

            var instanceAccessor = this.comparison.GetTypeInstanceAccessor(instanceId);

            GaltaVan.Metadata.Managed.RuntimeType typeInfo = process!.GetRuntimeType(instanceAccessor.TypeId);

            lock (this)
            {
                // Once the count reaches MaxInstances, further instances are dropped and only the
                // truncated flag records that; with maxInstances 100, the 101st call returns
                // without adding anything or touching the other flags.
                if (this.Items.Count >= MaxInstances)
                {
                    this.truncated = true;
                    return;
                }
                else if (this.Items.Count == 0)
                {
                    // The first entry resets the "all" flags to true and the "any" flags to false,
                    // so each later entry can only narrow the former or raise the latter.
                    this.summaryFlags.HasAllInstanceValue = true;
                    this.summaryFlags.HasAllInstanceNumericValue = true;
                    this.summaryFlags.HasAllArrayUsage = true;
                    this.summaryFlags.HasAnyArrayUsage = false;
                    this.summaryFlags.HasMemLeak = false;
                }

                if (typeInfo.IsArray)
                {
                    // Array usage is read only while it can still change a flag; once one array
                    // had usage and another lacked it, both flags are settled.
                    if (this.summaryFlags.HasAnyArrayUsage == false || this.summaryFlags.HasAllArrayUsage == true)
                    {
                        if (instanceAccessor.GetArrayUsage().HasValue)
                        {
                            this.summaryFlags.HasAnyArrayUsage = true;
                        }
                        else
                        {
                            this.summaryFlags.HasAllArrayUsage = false;
                        }
                    }
                }
                else
                {
                    // A single non-array entry means not every instance has array usage.
                    this.summaryFlags.HasAllArrayUsage = false;
                }
                this.Items.Add(entry);
            }




            // Primitive and value types count as having a value; a non-numeric one clears the
            // all-numeric flag, and any reference type clears both "all value" flags.
            if (typeInfo.IsPrimitive || typeInfo.IsValueType)
            {
                this.summaryFlags.HasAnyInstanceValue = true;
                if (!typeInfo.IsNumeric)
                {
                    this.summaryFlags.HasAllInstanceNumericValue = false;
                }
            }
            else
            {
                this.summaryFlags.HasAllInstanceValue = this.summaryFlags.HasAllInstanceNumericValue = false;
            }

            // The session is read as non-null here; the disposed flag needs both a disposable type
            // and disposal tracking enabled.
            if (typeInfo.ManagedType.IsDisposable && this.session!.DisposeTrackerEnabled)
            {
                this.summaryFlags.HasDisposed = true;
            }

            if (instanceAccessor.IsMemoryLeak)
            {
                this.summaryFlags.HasMemLeak = true;
            }
        }

        public void Dispose()
        {
            // Setting the provider to null after disposing it makes a second Dispose call do
            // nothing.
            if (this.memoryContext != null)
            {
                this.memoryContext.Dispose();
                this.memoryContext = null;
            }
        }
    }
}
