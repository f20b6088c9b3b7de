using System;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// A module (managed assembly module or native image) loaded in the profiled process, known
    /// by its id and its full path.
    /// </summary>
    public class ModuleBase
    {
        private readonly uint id;
        private readonly string fullyQualifiedName;

        internal ModuleBase(uint id, string fullyQualifiedName)
        {
            this.id = id;
            this.fullyQualifiedName = fullyQualifiedName ?? string.Empty;
        }

        public uint Id
        {
            get { return id; }
        }

        public string FullyQualifiedName
        {
            get { return fullyQualifiedName; }
        }

        /// <summary>
        /// True when source files (debug symbols) were found for the module.
        /// </summary>
        public bool HasSource { get; internal set; }

        public override string ToString()
        {
            return fullyQualifiedName;
        }
    }
}
