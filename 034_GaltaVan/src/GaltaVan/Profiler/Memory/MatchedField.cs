using System;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A field that an analyser looked up by name or type in a runtime type of the snapshot.
    /// </summary>
    public class MatchedField
    {
        public MatchedField(RuntimeType type, TypeField field)
        {
            this.Type = type;
            this.Field = field;
        }

        public RuntimeType Type { get; }

        public TypeField Field { get; }
    }
}
