using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GaltaVan.IO;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// One set of duplicate instances of a type found by the duplicate instances analysis: the
    /// instances shown, how many of them are new, the hash its duplicated size is cached by, and
    /// the set that fully holds it (null when none does).
    /// </summary>
    public class DuplicateInstancesSet
    {
        private readonly ManagedType type;
        private ReadOnlyCollection<TypeInstanceId> instances;
        private readonly int newInstancesCount;
        private readonly Hash128 setHash;
        private readonly int index;
        private readonly object owner;

        internal DuplicateInstancesSet(ManagedType type, TypeInstanceId[] instances, int newInstancesCount, Hash128 setHash, int index, object owner)
        {
            this.type = type;
            this.instances = new ReadOnlyCollection<TypeInstanceId>(instances);
            this.newInstancesCount = newInstancesCount;
            this.setHash = setHash;
            this.index = index;
            this.owner = owner;
        }

        public ManagedType Type
        {
            get { return this.type; }
        }

        public IList<TypeInstanceId> Instances
        {
            get { return this.instances; }
        }

        /// <summary>
        /// Replaces the instances shown, as when some of them are no longer to be reported.
        /// </summary>
        internal void SetInstances(TypeInstanceId[] instances)
        {
            this.instances = new ReadOnlyCollection<TypeInstanceId>(instances);
        }

        public int NewInstancesCount
        {
            get { return this.newInstancesCount; }
        }

        public Hash128 SetHash
        {
            get { return this.setHash; }
        }

        /// <summary>
        /// The index of the set among the sets of the analyser that owns it.
        /// </summary>
        public int Index
        {
            get { return this.index; }
        }

        internal object Owner
        {
            get { return this.owner; }
        }

        public DuplicateInstancesSet FullyHeldBy { get; set; }

        /// <summary>
        /// The size of the duplicated instances; null until it has been calculated.
        /// </summary>
        public ExtendedSize? DuplicatedSize { get; set; }
    }
}
