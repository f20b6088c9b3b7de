/*
 * Compares time offsets either by category (category and category index) or by text (category,
 * text and text index), and converts a session's execution context filter between its
 * serialization form and a live filter. A session definition holds a read-only list of per-process
 * definitions, built either from serialized data or from a filter, and can be turned back into
 * serialized data. Resolve maps the definition onto a profiler session: it handles zero or one
 * process filter, and more than one throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    public class TimeOriginCategoryComparer : IEqualityComparer<TimeOffsetInfo>
    {
        public static readonly TimeOriginCategoryComparer Instance = new TimeOriginCategoryComparer();

        public bool Equals(TimeOffsetInfo x, TimeOffsetInfo y)
        {
            // Two nulls count as equal, while one null against a non-null item does not.
            if (x == null || y == null)
                return x == null && y == null;
            return x.Category == y.Category && x.CategoryIndex == y.CategoryIndex;
        }

        public int GetHashCode(TimeOffsetInfo obj)
        {
            if (obj == null)
                return 0;
            // The hash uses the category when it is not null and the category index otherwise.
            // Items that are equal share both values, so they always get the same hash.
            return obj.Category?.GetHashCode() ?? obj.CategoryIndex.GetHashCode();
        }
    }
    public class TimeOriginTextComparer : IEqualityComparer<TimeOffsetInfo>
    {
        public static readonly TimeOriginTextComparer Instance = new TimeOriginTextComparer();

        public bool Equals(TimeOffsetInfo x, TimeOffsetInfo y)
        {
            if (x == null || y == null)
                return x == null && y == null;
            return x.Category == y.Category && x.Text == y.Text && x.TextIndex == y.TextIndex;
        }

        public int GetHashCode(TimeOffsetInfo obj)
        {
            if (obj == null)
                return 0;
            // The hash falls back from category to text to text index, taking the first value that
            // is not null. All three must match for equality, so equal items hash alike.
            return obj.Category?.GetHashCode() ?? obj.Text?.GetHashCode() ?? obj.TextIndex.GetHashCode();
        }
    }

    public sealed class SessionExecutionContextFilterDefinition : IEquatable<SessionExecutionContextFilterDefinition>
    {
        private readonly ReadOnlyCollection<ProcessExecutionContextFilterDefinition> processFilters;
        internal SessionExecutionContextFilterDefinition(GaltaVan.NetMemProfiler.Core.Serialization.RealTime.SessionExecutionContextFilterDefinition serializationFilterDefinition)
        {
            // A missing process filter array gives a count of zero, which produces an empty
            // collection instead of a null dereference.
            int processFilterCount = serializationFilterDefinition.ProcessFilters?.Length ?? 0;
            ProcessExecutionContextFilterDefinition[] serializationProcessFilters = new ProcessExecutionContextFilterDefinition[processFilterCount];
            for (int i = 0; i < processFilterCount; i++)
            {
                serializationProcessFilters[i] = new ProcessExecutionContextFilterDefinition(serializationFilterDefinition.ProcessFilters[i]);
            }
            processFilters = new ReadOnlyCollection<ProcessExecutionContextFilterDefinition>(serializationProcessFilters);
        }

        public SessionExecutionContextFilterDefinition(ManagedExecutionContextFilter filter)
        {
            // A filter with a process gives exactly one process definition, while a filter without
            // a process gives an empty list, which Resolve turns back into
            // ManagedExecutionContextFilter.Empty.
            if (filter.Process != null)
            {
                processFilters = new ReadOnlyCollection<ProcessExecutionContextFilterDefinition>(new[] { new ProcessExecutionContextFilterDefinition(filter) });
            }
            else
            {
                processFilters = GaltaVan.Collections.ArrayUtilities<ProcessExecutionContextFilterDefinition>.EmptyCollection;
            }
        }

        public bool Equals(SessionExecutionContextFilterDefinition other)
        {
            return other != null && Validation.IsEqual(processFilters, other.processFilters);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SessionExecutionContextFilterDefinition);
        }
        public override int GetHashCode()
        {
            // The hash is the sum of the element hashes, so the order of the process filters does
            // not change it.
            int hashCode = 0;
            for (int i = 0; i < processFilters.Count; i++)
            {
                hashCode += processFilters[i].GetHashCode();
            }
            return hashCode;
        }

        public ManagedExecutionContextFilter Resolve(ProfilerSession session, bool throwOnError)
        {
            if(session == null)
                throw new ArgumentNullException(nameof(session));
            
            // With one filter, the filter's process ID is looked up in the session. If no process
            // matches, or the list is empty, execution falls through to the empty filter below
            // rather than failing.
            if (processFilters.Count == 1)
            {
                ProcessExecutionContextFilterDefinition processFilter = processFilters[0];
                var profiledProcess = session.GetProcess(processFilter.ProcessId);
                if (profiledProcess != null)
                {
                    return processFilter.Resolve(profiledProcess, throwOnError);
                }
            }
            else if(processFilters.Count > 1)
            {
                throw new NotImplementedException("Multiple processes filter not yet implemented.");
            }
            
            return ManagedExecutionContextFilter.Empty;
        }

        internal GaltaVan.NetMemProfiler.Core.Serialization.RealTime.SessionExecutionContextFilterDefinition ToSerializationDefinition()
        {
            // Converts each process definition back to its serialization form and keeps the list
            // order, mirroring the internal constructor.
            GaltaVan.NetMemProfiler.Core.Serialization.RealTime.ProcessExecutionContextFilterDefinition[] serializationProcessFilters = new GaltaVan.NetMemProfiler.Core.Serialization.RealTime.ProcessExecutionContextFilterDefinition[processFilters.Count];
            for (int i = 0; i < serializationProcessFilters.Length; i++)
            {
                serializationProcessFilters[i] = processFilters[i].ToSerializationDefinition();
            }

            var serializationDefinition = new GaltaVan.NetMemProfiler.Core.Serialization.RealTime.SessionExecutionContextFilterDefinition();
            serializationDefinition.ProcessFilters = serializationProcessFilters;
            return serializationDefinition;
        }
    }
}
