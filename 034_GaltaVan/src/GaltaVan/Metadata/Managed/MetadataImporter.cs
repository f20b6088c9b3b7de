using System.IO;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// Reads metadata records in the order they were written (see GenericParameterType.Write):
    /// each read moves on to the next value.
    /// </summary>
    internal class MetadataImporter
    {
        private readonly BinaryReader reader;

        internal MetadataImporter(BinaryReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// The definition id of the type parameter at the current position; zero or less is no
        /// valid id.
        /// </summary>
        internal uint GetTypeParDefIdOrThrow()
        {
            int id = reader.ReadInt32();
            if (id <= 0)
                throw new InvalidDataException("Invalid type parameter id " + id + ".");
            return (uint)id;
        }

        internal string GetTypeParamName()
        {
            return reader.ReadString();
        }
    }
}
