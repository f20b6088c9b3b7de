using System;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The allocator key of a namespace of an assembly in the allocator trees; two keys with the
    /// same assembly and namespace are equal.
    /// </summary>
    public sealed class NamespaceAllocator : IEquatable<NamespaceAllocator>
    {
        private ManagedAssembly assembly;
        private string ns;

        public NamespaceAllocator(ManagedAssembly assembly, string ns)
        {
            this.assembly = assembly;
            this.ns = ns ?? string.Empty;
        }

        public ManagedAssembly Assembly
        {
            get { return this.assembly; }
        }

        public string Namespace
        {
            get { return this.ns; }
        }

        /// <summary>
        /// Reuses this key for another namespace (for a lookup key only, never for a stored one).
        /// </summary>
        internal void SetNamespace(ManagedAssembly assembly, string ns)
        {
            this.assembly = assembly;
            this.ns = ns ?? string.Empty;
        }

        public bool Equals(NamespaceAllocator other)
        {
            return other != null && object.Equals(this.assembly, other.assembly) && this.ns == other.ns;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as NamespaceAllocator);
        }

        public override int GetHashCode()
        {
            return (this.assembly != null ? this.assembly.GetHashCode() : 0) ^ this.ns.GetHashCode();
        }

        public override string ToString()
        {
            return this.ns;
        }
    }
}
