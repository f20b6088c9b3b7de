/*
 * Abstract base for issue data tied to one ManagedType, extending the profiler's IssueData with
 * read-only access to that type, its type-instance IDs and issue instances, plus membership and
 * filtering operations. All behaviour is left to derived classes.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;

namespace CoreLib.Internal.Analysis
{
    internal abstract class TypeIssueData : GaltaVan.Profiler.Memory.Analysis.IssueData
    {
        internal abstract ManagedType Type
        {
            get;
        }

        internal abstract IEnumerable<TypeInstanceId> TypeInstanceIds
        {
            get;
        }

        internal abstract IEnumerable<IssueInstanceData> Instances
        {
            get;
        }

        internal abstract int InstanceCount
        {
            get;
        }

        internal abstract bool IsEmpty
        {
            get;
        }

        internal abstract bool ContainsTypeInstance(TypeInstanceId typeInstanceId);
        /// <summary>
        /// The caller passes a Predicate&lt;IssueInstanceData&gt;, so the caller chooses which
        /// instances are affected; each derived class decides how matches are removed.
        /// </summary>
        internal abstract void RemoveInstances(Predicate<IssueInstanceData> match);

    }

}
