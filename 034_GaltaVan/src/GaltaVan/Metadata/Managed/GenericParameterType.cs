using System.Text;
using System.IO;

using System.Collections.Immutable;

using GaltaVan.Metadata.Internal;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// Represents a type parameter in a generic type or method definition. 
    /// </summary>
    public class GenericParameterType : ManagedType
    {
        /// <summary>
        /// Reads the type parameter's definition id and name from the importer's current position,
        /// so the importer must be positioned on a type parameter.
        /// </summary>
        internal GenericParameterType(MetadataImporter importer)
        {
            var typeId = new ManagedTypeId(importer.GetTypeParDefIdOrThrow());
            var name = MetadataStringHelper.GetString(importer.GetTypeParamName());

            Initialize( typeId, string.Empty, name, true, Managed.CorElementType.VAR, true);
        }

        /// <summary>
        /// Returns if this ManagedType represents a generic parameter, i.e, a placeholder for generic types or methods.
        /// </summary>
        public override bool IsGenericParameter
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Only the id and name are written, so whatever reads this back must expect exactly these
        /// two values in this order.
        /// </summary>
        internal override void Write(BinaryWriter writer)
        {
            writer.Write(Id.ToInt32());
            writer.Write(Name);
        }
    }
}
