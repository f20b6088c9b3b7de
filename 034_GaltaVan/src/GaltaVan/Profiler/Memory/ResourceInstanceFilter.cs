/*
 * Defines filters that decide which instances, types and allocations of a profiler comparison are
 * included. Each TypeInstancesFilterDefinition subclass is a named, comparable description, and
 * its CreateFilter builds an ITypeInstancesFilter for one comparison that answers the inclusion
 * questions. Most definitions hold no state of their own, so EqualsNoBase returns true and any two
 * of the same class match beyond the base comparison. The derived-from definition stores a type
 * name and resolves it against the primary process's runtime types only when the filter is
 * created. SingleResourceInstancesFilter works apart from these and keeps unmanaged resource
 * instances that belong to one resource.
 */
using System;
using System.Collections.Generic;

using GaltaVan.IO;
using GaltaVan.Serialization;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;

using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
	/// <summary>
	/// Keeps unmanaged resource instances and allocations whose resource equals the one given at
	/// construction.
	/// </summary>
	public class SingleResourceInstancesFilter : IResourceInstancesFilter
	{
        private readonly ProfilerComparison comparison;
        private readonly ProfilerSession session;

		private readonly UnmanagedResource resource;

		/// <summary>
		/// Both arguments are checked before the comparison is dereferenced, and a comparison
		/// without a primary session is rejected here rather than at filtering time.
		/// </summary>
		public SingleResourceInstancesFilter(ProfilerComparison comparison, UnmanagedResource resource)
		{
			GaltaVan.Diagnostics.ArgumentChecker.NotNull(resource, "resource");
			GaltaVan.Diagnostics.ArgumentChecker.NotNull(comparison, "comparison");

			this.comparison = comparison;
			this.session = comparison.PrimarySession;

			if (session == null)
				throw new InvalidOperationException("Can only create a SingleTypeInstancesFilter for a comparison with a primary session.");

			this.resource = resource;
		}
		#region IResourceInstancesFilter Members

		/// <summary>
		/// The id is resolved through the comparison; an id that resolves to null is excluded
		/// rather than causing an error, and a found instance is kept only if its resource matches.
		/// </summary>
		public bool IsInstanceIncluded(ResourceInstanceId instanceId)
		{
			var instance = comparison.GetResourceInstance(instanceId);

			return instance != null && instance.Resource == resource;
		}

		public bool IsAnyInstanceIncluded
		{
			get { return true; }
		}

		/// <summary>
		/// The parameter shadows the field, so this.resource is the stored resource; the call stack
		/// and partial call stack info play no part in the decision.
		/// </summary>
		public bool IsAllocationIncluded(UnmanagedResource resource, CallStack callStack, CompactComparedInfo partialCallStackInfo)
		{
			return resource == this.resource;
		}

		public bool AllocationsIncluded
		{
			get { return true; }
		}

		#endregion
	}

	/// <summary>
	/// Matches nothing: every instance, type and allocation query of its filter answers negatively.
	/// </summary>
	public class EmptyTypeInstancesFilterDefinition : TypeInstancesFilterDefinition
	{
		internal EmptyTypeInstancesFilterDefinition( string name )
			: base( name )
		{
		}

        internal EmptyTypeInstancesFilterDefinition(HierarchicalReader reader)
            :base(reader)
        {
        }

		public override ITypeInstancesFilter CreateFilter( ProfilerComparison comparison, OpInfoToken opInfo )
		{
			return new Filter( this );
		}

		/// <summary>
		/// Adds no condition of its own, so two empty definitions differ only in what the base
		/// comparison checks.
		/// </summary>
		protected override bool EqualsNoBase( TypeInstancesFilterDefinition other )
		{
			return true;
		}

		/// <summary>
		/// Contributes a constant, which is consistent with EqualsNoBase adding no condition.
		/// </summary>
		protected override int GetHashCodeNoBase()
		{
			return 0;
		}

		/// <summary>
		/// Every inclusion answer is false or None and IsTypeExcluded is true, so each type is
		/// ruled out before any instance is looked at.
		/// </summary>
		private class Filter : ITypeInstancesFilter
		{
			private readonly EmptyTypeInstancesFilterDefinition definition;

			internal Filter( EmptyTypeInstancesFilterDefinition definition )
			{
				this.definition = definition;
			}

			public TypeInstancesFilterDefinition Definition
			{
				get { return definition; }
			}

			public bool IsInstanceIncluded( TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation )
			{
				return false;
			}

			public bool IsAnyInstanceIncluded
			{
				get { return false; }
			}

			public bool IsTypeIncluded( ManagedType type )
			{
				return false;
			}

			public bool IsAnyTypeIncluded
			{
				get { return false; }
			}

			public bool IsTypeExcluded( ManagedType type )
			{
				return true;
			}

			public PartialTypeCallStackFlags IsAllocationIncluded( ManagedType type, CallStack callStack,
                CompactComparedInfo partialCallStackInfo )
			{
				return PartialTypeCallStackFlags.None;
			}

			public PartialTypeCallStackFlags AllocationsIncluded
			{
				get { return PartialTypeCallStackFlags.None; }
			}

			/// <summary>
			/// Appends nothing, since the result of this filter depends on no comparison data.
			/// </summary>
			public bool AppendInstancesHash( HashBuilder hashBuilder )
			{
				return true;
			}

			public void BeginFiltering()
			{
			}

			public void EndFiltering()
			{
			}
		}
	}

	/// <summary>
	/// Includes every type, instance and allocation, with no per-comparison state.
	/// </summary>
	public sealed class AllInstancesFilter : TypeInstancesFilterDefinition
	{
		public AllInstancesFilter()
            : base("All instances and allocations")
		{
		}

        internal AllInstancesFilter(HierarchicalReader reader)
            :base(reader)
        {
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            return new Filter(this);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
		{
			return true;
		}

        public override bool IsPersistable
        {
            get { return true; }
        }

		protected override int GetHashCodeNoBase()
		{
			// Derived from the runtime type, so all instances of this class share one hash,
			// matching EqualsNoBase returning true.
			return this.GetType().GetHashCode();
		}

		private class Filter : ITypeInstancesFilter
		{
			private readonly AllInstancesFilter definition;

			internal Filter( AllInstancesFilter definition )
			{
				this.definition = definition;
			}

			public bool IsTypeIncluded( ManagedType type )
			{
				return true;
			}

			public bool IsAnyTypeIncluded
			{
				get { return true; }
			}

			public bool IsInstanceIncluded( TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation )
			{
				return true;
			}

			public bool IsAnyInstanceIncluded
			{
				get { return true; }
			}

			public bool IsTypeExcluded( ManagedType type )
			{
				return false;
			}

			public PartialTypeCallStackFlags IsAllocationIncluded(ManagedType type, CallStack callStack,
                CompactComparedInfo partialCallStackInfo)
			{
				// Every allocation is included in full, whatever its type or call stack.
				return PartialTypeCallStackFlags.All;
			}

			public PartialTypeCallStackFlags AllocationsIncluded
			{
				get { return PartialTypeCallStackFlags.All; }
			}

		    public TypeInstancesFilterDefinition Definition
		    {
                get { return definition; }
		    }

		    public bool AppendInstancesHash(HashBuilder hashBuilder)
			{
				return true;
			}

			public void BeginFiltering()
			{
			}

			public void EndFiltering()
			{
			}


		}
	}

	/// <summary>
	/// Keeps value-type instances; a heap instance whose type is a value type is a boxed value, so
	/// these are the boxed instances.
	/// </summary>
	public sealed class BoxInstancesFilter : TypeInstancesFilterDefinition
	{
		public BoxInstancesFilter()
            : base("Boxed instances and allocations")
		{
		}

        internal BoxInstancesFilter(HierarchicalReader reader)
            : base(reader)
        {
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            return new Filter(this, comparison);
        }

		protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
		{
			return true;
		}

		protected override int GetHashCodeNoBase()
		{
			return this.GetType().GetHashCode();
		}

        public override bool IsPersistable
        {
            get { return true; }
        }

		private class Filter : ITypeInstancesFilter
		{
			private readonly BoxInstancesFilter definition;

			private readonly ProfilerComparison comparison;
			private readonly ProfilerSession session;

			internal Filter(BoxInstancesFilter definition, ProfilerComparison comparison)
			{
				this.definition = definition;
				this.comparison = comparison;
				this.session = comparison.PrimarySession;
			}

			/// <summary>
			/// For example, an Int32 type is included and a String type is not.
			/// </summary>
			public bool IsTypeIncluded( ManagedType type )
			{
				return type.IsValueType;
			}

			public bool IsAnyTypeIncluded
			{
				get { return true; }
			}

			/// <summary>
			/// The exact complement of IsTypeIncluded, so every type is either included or excluded
			/// and none is left undecided.
			/// </summary>
			public bool IsTypeExcluded( ManagedType type )
			{
				return !type.IsValueType;
			}

			public bool IsInstanceIncluded( TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation )
			{
				return type.IsValueType;
			}

			public bool IsAnyInstanceIncluded
			{
				get { return true; }
			}

			/// <summary>
			/// Allocations follow the same value-type test: an Int32 allocation gives All, a String
			/// allocation gives None.
			/// </summary>
			public PartialTypeCallStackFlags IsAllocationIncluded(ManagedType type, CallStack callStack,
                CompactComparedInfo partialCallStackInfo)
			{
				if (!type.IsValueType)
					return PartialTypeCallStackFlags.None;
				else
					return PartialTypeCallStackFlags.All;
			}

			/// <summary>
			/// Reports All at the aggregate level; the per-allocation check above narrows it to
			/// value types.
			/// </summary>
			public PartialTypeCallStackFlags AllocationsIncluded
			{
				get { return PartialTypeCallStackFlags.All; }
			}
	
            public TypeInstancesFilterDefinition Definition
		    {
                get { return definition; }
		    }

		    public bool AppendInstancesHash(HashBuilder hashBuilder)
			{
				return true;
			}

			public void BeginFiltering()
			{
			}

			public void EndFiltering()
			{
			}


		}
	}

    /// <summary>
    /// Keeps instances that have at least one strong (non-weak) root referrer in the primary
    /// instance snapshot.
    /// </summary>
    public class RootedInstancesFilter : TypeInstancesFilterDefinition
    {
        public RootedInstancesFilter()
            : base("Directly rooted instances")
        {
        }

        internal RootedInstancesFilter(HierarchicalReader reader)
            : base(reader)
        {
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            return new Filter(this, comparison);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            return true;
        }

        protected override int GetHashCodeNoBase()
        {
            return this.GetType().GetHashCode();
        }

        public override bool IsPersistable
        {
            get { return true; }
        }

        /// <summary>
        /// Type-level answers are false for both included and excluded, so no type is decided up
        /// front and each instance goes through IsInstanceIncluded.
        /// </summary>
        private class Filter : ITypeInstancesFilter
        {
            private readonly RootedInstancesFilter definition;

            private readonly InstanceSnapshot roots;

            internal Filter(RootedInstancesFilter definition, ProfilerComparison comparison)
            {
                this.definition = definition;

                // The snapshot is read once when the filter is created; later changes to the
                // comparison are not seen by this filter.
                roots = comparison.PrimaryInstances;
            }

            public bool IsTypeIncluded(ManagedType type)
            {
                return false;
            }

            public bool IsAnyTypeIncluded
            {
                get { return false; }
            }

            public bool IsTypeExcluded(ManagedType type)
            {
                return false;
            }

            public bool IsInstanceIncluded(TypeInstanceId instanceId, ManagedType type, CallStack callStack,
                                           int generation)
            {
                // Roots are looked up by the raw value of the instance id. For example, referrers
                // [weak, strong] return true at the second entry, [weak] alone returns false, and
                // an empty list returns false.
                var typeRoots = this.roots.GetRootReferrers(instanceId.ToValue());
                if (typeRoots.Count > 0)
                {
                    // At least one strong root
                    for (int i = 0; i < typeRoots.Count; i++)
                    {
                        if (!typeRoots[i].IsWeak)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            public bool IsAnyInstanceIncluded
            {
                get { return true; }
            }

            public PartialTypeCallStackFlags IsAllocationIncluded(ManagedType type, CallStack callStack,
                                                                  CompactComparedInfo partialCallStackInfo)
            {
                // Allocations are never included; only live instances in the snapshot are tested.
                return PartialTypeCallStackFlags.None;
            }

            public PartialTypeCallStackFlags AllocationsIncluded
            {
                get { return PartialTypeCallStackFlags.None; }
            }

            public TypeInstancesFilterDefinition Definition
            {
                get { return definition; }
            }

            public bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                return true;
            }

            public void BeginFiltering()
            {
            }

            public void EndFiltering()
            {
            }

        }
    }

	/// <summary>
	/// Keeps instances of every runtime type assignable to a stored base type, identified by its
	/// IL-syntax name string and the options used to build it.
	/// </summary>
	public sealed class DerivedFromInstancesFilter : TypeInstancesFilterDefinition
	{
		private string typeName;
		private TypeNameOptions options;

        public DerivedFromInstancesFilter(string name, Type type, bool includeVersion)
            : base( name )
		{
			// This local shadows the field, so the field is set only through this.typeName at the
			// end.
			var typeName = new TypeName( type );

			options = TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeAssembly 
				| TypeNameOptions.ForComparison |  TypeNameOptions.IncludeGenericArguments
				|  TypeNameOptions.IncludeInternalAssemblies;
			// The version is part of the stored name only when requested; without it, the same
			// type from different assembly versions gives the same name.
			if ( includeVersion )
			{
				options |= TypeNameOptions.IncludeVersion;
			}
			else
			{
				options &= ~TypeNameOptions.IncludeVersion;
			}
			this.typeName = typeName.ToString( GaltaVan.Metadata.SyntaxLanguage.IL, options );
		}

		/// <summary>
		/// The filter name uses the C# form of the type, while the stored name for matching uses
		/// the IL form.
		/// </summary>
		public DerivedFromInstancesFilter( ManagedType type, bool includeVersion )
            : base( GetFilterName( type ) )
		{
			TypeName typeName = type.TypeName;

			options = TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeAssembly 
				| TypeNameOptions.ForComparison | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.IncludeInternalAssemblies;
			if ( includeVersion )
			{
				options |= TypeNameOptions.IncludeVersion;
			}
			else
			{
				options &= ~TypeNameOptions.IncludeVersion;
			}
			this.typeName = typeName.ToString( GaltaVan.Metadata.SyntaxLanguage.IL, options );
		}

        /// <summary>
        /// The type name and options are filled by ReadCore, which reads the same keys WriteCore
        /// writes.
        /// </summary>
        internal DerivedFromInstancesFilter( HierarchicalReader reader )
            : base( reader )
        {
        }

		private static string GetFilterName( ManagedType type )
		{
			return String.Format( "Derived from '{0}'", type.ToString(GaltaVan.Metadata.SyntaxLanguage.CSharp, TypeNameOptions.IncludeNamespaceAndName) );
		}

        /// <summary>
        /// Resolves the stored name through the comparison's type name cache, which may give
        /// several runtime types, then tests every runtime type of the primary process against each
        /// of them. Work grows as process types times resolved types; with no resolved types the
        /// set stays empty and the filter includes no types.
        /// </summary>
        public override ITypeInstancesFilter CreateFilter( ProfilerComparison comparison, OpInfoToken opInfo )
        {
			ProfiledProcess process = comparison.PrimaryProcess;

			RuntimeType[] runtimeTypes = comparison.TypeNameCache.GetTypes( typeName, false );
			// A set, so a managed type reached from several runtime types or matching more than
			// one resolved type is held once.
			HashSet<ManagedType> managedTypes = new HashSet<ManagedType>();

			foreach ( RuntimeType curType in process.GetRuntimeTypes() )
			{
				for ( int i = 0; i < runtimeTypes.Length; i++ )
				{
					if ( runtimeTypes[i].IsAssignableFrom( curType ) )
						managedTypes.Add( curType.ManagedType );
				}
			}
            return new Filter( this, comparison, managedTypes );
		}

		/// <summary>
		/// Only type membership is decided here; the base class derives the other answers from the
		/// comparison and this definition.
		/// </summary>
		private class Filter : TypeInstancesFilter
		{
			private readonly ICollection<ManagedType> m_types;

			internal Filter( DerivedFromInstancesFilter definition, ProfilerComparison comparison, ICollection<ManagedType> managedTypes )
				: base( comparison, definition )
			{
				m_types = managedTypes;
			}

			public override bool IsTypeIncluded( ManagedType type )
			{
			    return m_types.Contains(type);
			}

			public override bool IsAnyTypeIncluded
			{
				get { return true; }
			}

			/// <summary>
			/// Appends the count and then each type id, so two filters give the same hash only for
			/// the same number of types with the same ids in enumeration order.
			/// </summary>
			public override bool AppendInstancesHash( HashBuilder hashBuilder )
			{
				hashBuilder.Append( m_types.Count );
				foreach ( ManagedType curType in m_types )
				{
					hashBuilder.Append( curType.Id.ToUInt32() );
				}

				return true;
			}
		}

		/// <summary>
		/// Both the name and the options must match, so the same type filtered with and without the
		/// version compares unequal.
		/// </summary>
		protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
		{
			var convertedOther = (DerivedFromInstancesFilter)other;

			return typeName == convertedOther.typeName && options == convertedOther.options;
		}

		/// <summary>
		/// Only the name is hashed; filters differing just in options share a hash and are told
		/// apart by EqualsNoBase.
		/// </summary>
		protected override int GetHashCodeNoBase()
		{
			return typeName.GetHashCode();
		}

        public override bool IsPersistable
        {
            get { return true; }
        }

        /// <summary>
        /// Options are stored as an int and cast back in ReadCore, so the key names here and there
        /// must stay identical.
        /// </summary>
        internal override void WriteCore(HierarchicalWriter writer)
        {
            writer.Write("TypeName", typeName);
            writer.Write("Options", (int)options);
        }

        internal override void ReadCore(HierarchicalReader reader)
        {
            typeName = reader.ReadString("TypeName");
            options = (TypeNameOptions) reader.ReadInt("Options");
        }
	}

    /// <summary>
    /// Keeps array types; instance and allocation answers come from the TypeInstancesFilter base
    /// through IsTypeIncluded.
    /// </summary>
    public class ArrayInstancesFilter : TypeInstancesFilterDefinition
    {
        public ArrayInstancesFilter()
            : base("Array instances and allocations")
        {
        }

        internal ArrayInstancesFilter(HierarchicalReader reader)
            : base(reader)
        {
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            return new Filter(comparison, this);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            return true;
        }

        protected override int GetHashCodeNoBase()
        {
            return this.GetType().GetHashCode();
        }

        public override bool IsPersistable
        {
            get { return true; }
        }

        private class Filter : TypeInstancesFilter
        {


            internal Filter(ProfilerComparison comparison, ArrayInstancesFilter definition)
                : base(comparison, definition)
            {
            }

            public override bool IsTypeIncluded(ManagedType type)
            {
                return type.IsArray;
            }

            public override bool IsAnyTypeIncluded
            {
                get { return true; }
            }


            /// <summary>
            /// Appends nothing, since the array test depends only on the type and not on comparison
            /// data.
            /// </summary>
            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                return true;
            }


        }
    }
}
