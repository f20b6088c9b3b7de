/*
 * Defines two persistable filters that select memory-profiler instances whose type belongs to a
 * given assembly, or to a given namespace of that assembly. Each definition keeps only names as
 * strings, so it can be written, read back, compared and hashed without a loaded process.
 * CreateFilter later resolves the assembly name against the comparison's primary process and wraps
 * the resulting ManagedAssembly in a private Filter. That Filter tests types by assembly object
 * identity, plus exact namespace text in the second case, and feeds the same identity into the
 * instances hash.
 */
using System;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using GaltaVan.ComponentModel;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory
{
    public class AssemblyInstancesFilterDefinition : TypeInstancesFilterDefinition
    {
        /// <summary>
        /// Only FullName is kept; it is the value WriteCore persists and CreateFilter matches.
        /// </summary>
        private string m_assemblyName;

        public AssemblyInstancesFilterDefinition( ManagedAssembly assembly)
            :base( string.Format("Instances and allocations of types in assembly '{0}'", assembly.FullName))
        {
            GaltaVan.Diagnostics.Check.ArgumentNotNull( assembly, nameof( assembly));
            m_assemblyName = assembly.FullName;
        }

        /// <summary>
        /// Assigns nothing itself; m_assemblyName is set only when ReadCore runs.
        /// </summary>
        internal AssemblyInstancesFilterDefinition( HierarchicalReader reader)
            :base( reader)
        {
        }

        /// <summary>
        /// Returns null when the primary process has no matching assembly, or when the match is not
        /// a ManagedAssembly because of the as cast. opInfo is not used.
        /// </summary>
        public override ITypeInstancesFilter CreateFilter( ProfilerComparison comparison, OpInfoToken opInfo)
        {
            var assembly = comparison.PrimaryProcess.GetMatchingAssembly( m_assemblyName) as ManagedAssembly;
            if (assembly != null)
                return new Filter(this, comparison, assembly);

            return null;
        }

        /// <summary>
        /// The cast assumes other is an AssemblyInstancesFilterDefinition and throws
        /// InvalidCastException otherwise. Names compare with ordinal, case-sensitive equality.
        /// </summary>
        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            return ((AssemblyInstancesFilterDefinition)other).m_assemblyName == m_assemblyName;
        }

        protected override int GetHashCodeNoBase()
        {
            return m_assemblyName.GetHashCode();
        }

        public override bool IsPersistable => true;

        internal override void WriteCore(HierarchicalWriter writer)
        {
            // The key "AssemblyName" must match the one ReadCore reads.
            writer.Write( "AssemblyName", m_assemblyName);
        }

        internal override void ReadCore(HierarchicalReader reader)
        {
            m_assemblyName = reader.ReadString( "AssemblyName");
        }

        private class Filter : TypeInstancesFilter
        {
            ManagedAssembly m_assembly;

            internal Filter( AssemblyInstancesFilterDefinition definition, ProfilerComparison comparison,  ManagedAssembly assembly)
                :base( comparison, definition)
            {
                m_assembly = assembly;
            }

            public override bool IsTypeIncluded(ManagedType type)
            {
                // This compares identity, not names: a type whose Assembly is a different
                // ManagedAssembly object with the same FullName is excluded.
                return ReferenceEquals( type.Assembly, m_assembly);
            }

            public override bool IsAnyTypeIncluded => true;

            
            public override bool AppendInstancesHash(GaltaVan.IO.HashBuilder hashBuilder)
            {
                // Hashes the assembly's uniqueId, so two filters resolved to the same assembly add
                // the same input.
                hashBuilder.Append( m_assembly.uniqueId);
                return true;
            }           
        }
    }

    public class AssemblyAndNamespaceInstancesFilterDefinition : TypeInstancesFilterDefinition
    {
        private string m_assemblyName;
        private string m_namespace;

        public AssemblyAndNamespaceInstancesFilterDefinition( ManagedAssembly assembly, string @namespace)
            :base( string.Format("Instances and allocations of types in namespace '{0}, {1}'", @namespace, assembly.FullName))
        {
            GaltaVan.Diagnostics.Check.ArgumentNotNull( assembly, nameof( assembly));
            GaltaVan.Diagnostics.Check.ArgumentNotNull( @namespace, nameof( @namespace));

            m_assemblyName = assembly.FullName;
            m_namespace = @namespace;
        }

        public override ITypeInstancesFilter CreateFilter( ProfilerComparison comparison, OpInfoToken opInfo)
        {
            // Null means the primary process has no assembly matching the stored name.
            var assembly = comparison.PrimaryProcess.GetMatchingAssembly( m_assemblyName);
            if (assembly != null)
                return new Filter(this, comparison, assembly);

            return null;
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            var otherTyped = (AssemblyAndNamespaceInstancesFilterDefinition)other;
            // Both names must match exactly; the cast throws InvalidCastException if other is
            // another definition type.
            return otherTyped.m_assemblyName == m_assemblyName && otherTyped.m_namespace == m_namespace;            
        }

        protected override int GetHashCodeNoBase()
        {
            // The sum wraps on overflow in C#'s default unchecked context instead of throwing; for
            // example, int.MaxValue + 1 becomes int.MinValue.
            return m_assemblyName.GetHashCode() + m_namespace.GetHashCode();
        }
        
        public override bool IsPersistable => true;

        internal override void WriteCore(HierarchicalWriter writer)
        {
            // Both keys must be read back by ReadCore under the same names.
            writer.Write( "AssemblyName", m_assemblyName);
            writer.Write( "Namespace", m_namespace);
        }

        internal override void ReadCore(HierarchicalReader reader)
        {
            m_assemblyName = reader.ReadString( "AssemblyName");
            m_namespace = reader.ReadString( "Namespace");
        }

        private class Filter : TypeInstancesFilter
        {
            ManagedAssembly m_assembly;
            string m_namespace;

            internal Filter(AssemblyAndNamespaceInstancesFilterDefinition definition, ProfilerComparison comparison, ManagedAssembly assembly)
                : base(comparison, definition)
            {
                m_assembly = assembly;
                // The namespace is copied from the definition, while the assembly comes from the
                // resolved argument.
                m_namespace = definition.m_namespace;
            }

            public override bool IsTypeIncluded(ManagedType type)
            {
                // == is ordinal, so "Foo.Bar" does not match "foo.bar". An empty namespace matches
                // only types whose Namespace is exactly the empty string, not null.
                return ReferenceEquals(type.Assembly, m_assembly) && type.Namespace == m_namespace;
            }

            public override bool IsAnyTypeIncluded => true;

            public override bool AppendInstancesHash(GaltaVan.IO.HashBuilder hashBuilder)
            {
                hashBuilder.Append(m_assembly.uniqueId);
                // The namespace's UTF-8 bytes follow the uniqueId, so filters on the same assembly
                // but different namespaces feed different input to the hash.
                hashBuilder.Append(System.Text.Encoding.UTF8.GetBytes(m_namespace));
                return true;
            }
        }
    }
}
