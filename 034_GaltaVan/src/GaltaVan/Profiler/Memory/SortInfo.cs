/*
 * Plain data types that describe a query over profiled instances: which instances to include, how
 * many to return, and which fields to sort by in which direction. The two sort-info structs are
 * the element types of the two filter classes' SortedFields arrays.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Pairs one instance field with the direction it is sorted in.
    /// </summary>
    public struct InstanceFieldSortInfo
    {
        public InstanceFieldSortInfo( InstanceField field, SortDirection direction)
        {
            this.Field = field;
            this.Direction = direction;
        }

        public SortDirection Direction;
        public InstanceField Field;
    }

    public struct ResourceInstanceFieldSortInfo
    {
        public ResourceInstanceFieldSortInfo( ResourceInstanceField field, SortDirection direction)
        {
            this.Field = field;
            this.Direction = direction;
        }

        public SortDirection Direction;
        public ResourceInstanceField Field;
    }

    public class InstancesFilter
    {
        /// <summary>
        /// These are nullable, so each can be left unset as well as set to true or false.
        /// </summary>
        public bool? IncludeDisposed;
        public bool? IncludeMemLeak;
        public bool? IncludeNew;
        public RootFlags? IncludeRoot;
        public bool IncludeUnreachable;
        public int MaxInstances;
        public InstanceFieldSortInfo[] SortedFields;

        public string ValuePattern;
    }

    /// <summary>
    /// Counterpart of InstancesFilter for resource instances.
    /// </summary>
    public class ResourceInstancesFilter
    {
        public int MaxInstances;
        public bool NewFilter;
        public ResourceInstanceFieldSortInfo[] SortedFields;

        public bool UseNewFilter;
    }
}
