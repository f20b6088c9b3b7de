/*
 * Gathers call stacks, instance ids and managed types into lazily created sets and packs them into
 * a CombinedIssueSource. When built with a comparison, each added instance also contributes its
 * runtime type's managed type and the call stack that created it. Instance ids are capped at
 * maxInstanceCount (100 by default, int.MaxValue for the parameterless constructor), but types and
 * call stacks are still collected for instances past the cap. The properties return an empty
 * collection for a set never created, while CreateSource passes the fields, null ones included.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler;
using GaltaVan.Collections;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Metadata.Managed;

namespace A
{
    class IssueSourceCollector
    {
        internal const int DefaultMaxInstanceCount = 100;

        private ProfilerComparison comparison;
        private ProfiledProcess process;
        private int maxInstanceCount;

        private HashSet<CallStackId> callStacks;
        private HashSet<TypeInstanceId> instanceIds;
        private HashSet<ManagedType> types;

        /// <summary>
        /// No comparison means process stays null, so AddInstance records only ids, with
        /// effectively no cap.
        /// </summary>
        internal IssueSourceCollector() : this(null, int.MaxValue)
        {
        }

        internal IssueSourceCollector(ProfilerComparison comparison, int maxInstanceCount = DefaultMaxInstanceCount)
        {
            this.comparison = comparison;
            // A null process is what turns off the type and call-stack lookup in AddInstance.
            process = comparison != null ? comparison.PrimaryProcess : null;
            this.maxInstanceCount = maxInstanceCount;
        }

        internal void AddCallStack(CallStackId callStackId)
        {
            if (callStacks == null)
            {
                callStacks = new HashSet<CallStackId>();
            }
            callStacks.Add(callStackId);
        }

        internal void AddInstance(TypeInstanceId instanceId)
        {
            // Runs before the cap test, so with the default cap of 100 the 150th instance still
            // adds its type and call stack, though not its id.
            if (process != null)
            {
                TypeInstanceAccessor temp = comparison.GetTypeInstanceAccessor(instanceId);
                AddType(process.GetRuntimeType(temp.TypeId).ManagedType);
                AddCallStack(temp.CreatedByCallStackId);
            }

            // Reads the count through InstanceIds, so it works before the set exists; a cap of 0
            // keeps no ids at all.
            if (InstanceIds.Count < maxInstanceCount)
            {
                if (instanceIds == null)
                {
                    instanceIds = new HashSet<TypeInstanceId>();
                }
                instanceIds.Add(instanceId);
            }
        }

        internal void AddType(ManagedType type)
        {
            if (types == null)
            {
                types = new HashSet<ManagedType>();
            }
            types.Add(type);
        }

        internal void AddSource(CombinedIssueSource source)
        {
            // A null source adds nothing; its instances go through AddInstance, so they are capped
            // and, with a comparison, add their own types and stacks too.
            if (source != null)
            {
                foreach (CallStackId callStackId in source.CallStacks)
                {
                    AddCallStack(callStackId);
                }

                foreach (TypeInstanceId instanceId in source.TypeInstanceIds)
                {
                    AddInstance(instanceId);
                }

                foreach (ManagedType type in source.Types)
                {
                    AddType(type);
                }
            }
        }

        internal ICollection<CallStackId> CallStacks
        {
            get
            {
                // Callers get an empty collection rather than null before any call stack is added.
                return (ICollection<CallStackId>)callStacks ?? ArrayUtilities<CallStackId>.EmptyCollection;
            }
        }

        internal ICollection<TypeInstanceId> InstanceIds
        {
            get
            {
                return (ICollection<TypeInstanceId>)instanceIds ?? ArrayUtilities<TypeInstanceId>.EmptyCollection;
            }
        }

        internal ICollection<ManagedType> Types
        {
            get
            {
                return (ICollection<ManagedType>)types ?? ArrayUtilities<ManagedType>.EmptyCollection;
            }
        }

        internal CombinedIssueSource CreateSource()
        {
            // Sets never created are passed as null.
            return new CombinedIssueSource(types, callStacks, instanceIds);
        }
    }
}
