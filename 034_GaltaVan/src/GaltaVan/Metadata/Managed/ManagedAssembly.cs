using System;
using System.Reflection;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// An assembly loaded in the profiled runtime, known by its name and by an id unique within the session.
    /// </summary>
    public class ManagedAssembly
    {
        internal readonly int uniqueId;
        private readonly AssemblyName assemblyName;

        internal ManagedAssembly(AssemblyName assemblyName, int uniqueId)
        {
            this.assemblyName = assemblyName ?? throw new ArgumentNullException(nameof(assemblyName));
            this.uniqueId = uniqueId;
        }

        /// <summary>
        /// The id of the assembly, unique within the session.
        /// </summary>
        public int Uid
        {
            get { return uniqueId; }
        }

        public AssemblyName AssemblyName
        {
            get { return assemblyName; }
        }

        public string FullName
        {
            get { return assemblyName.FullName; }
        }

        /// <summary>
        /// The runtime's core library (mscorlib, or System.Private.CoreLib on .NET Core).
        /// </summary>
        public bool IsMsCorLib
        {
            get
            {
                return string.Equals(assemblyName.Name, "mscorlib", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(assemblyName.Name, "System.Private.CoreLib", StringComparison.OrdinalIgnoreCase);
            }
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
