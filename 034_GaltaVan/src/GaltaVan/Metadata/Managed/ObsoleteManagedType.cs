using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// A ManagedType that is no longer used,e.g., as a result due to it being replaced when a type is reloaded.
    /// </summary>
    /// <remarks>
    /// An ObsoleteManagedType should not be serialized, as it should only be transitory when a type is reloaded. In these cases, the ManagedType will 
    /// be replaced by a new instances, whose reference should be processed instead.
    /// </remarks>
    public class ObsoleteManagedType : ManagedType
    {
        internal ObsoleteManagedType(ManagedTypeId id, string name, CorElementType elementType)
            :base(id, string.Empty, name, false, elementType, true)
        {
        }

        /// <summary>
        /// Writing always throws, so any save routine must hand over the replacing type instead of
        /// this transitory one.
        /// </summary>
        internal override void Write(BinaryWriter writer)
        {
            throw new NotSupportedException("An ObsoleteManagedType should not be serialized.");
        }
    }
}
