using System;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The runtime types that an analyser looks for by name (one for each runtime that has loaded the
    /// type); a type matches when it is one of them or derives from one of them.
    /// </summary>
    public class MatchedType
    {
        private readonly RuntimeType[] runtimeTypes;

        internal MatchedType(RuntimeType[] runtimeTypes)
        {
            this.runtimeTypes = runtimeTypes ?? new RuntimeType[0];
        }

        /// <summary>
        /// The matched runtime types themselves (subclasses are matched by <see cref="IsMatch"/>).
        /// </summary>
        internal RuntimeType[] RuntimeTypes
        {
            get { return runtimeTypes; }
        }

        public bool IsMatch(RuntimeType type)
        {
            if (type == null)
                return false;
            foreach (RuntimeType runtimeType in runtimeTypes)
            {
                if (runtimeType.IsAssignableFrom(type))
                    return true;
            }
            return false;
        }

        public bool CanAssignTo(RuntimeType type)
        {
            return IsMatch(type);
        }

        public bool IsAssignableFromProxyId(RuntimeType type)
        {
            return IsMatch(type);
        }

        /// <summary>
        /// True when one of the managed type's runtime types matches.
        /// </summary>
        public bool IsAssignableFrom(ManagedType type)
        {
            if (type == null)
                return false;
            return Array.Exists(type.RuntimeTypes, IsMatch);
        }

        public bool IsType(ManagedType type)
        {
            return IsAssignableFrom(type);
        }

        internal bool S(ManagedType type)
        {
            return IsAssignableFrom(type);
        }

        internal bool W(ManagedType type)
        {
            return IsAssignableFrom(type);
        }
    }
}
