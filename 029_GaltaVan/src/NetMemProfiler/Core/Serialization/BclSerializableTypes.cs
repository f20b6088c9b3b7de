namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	/// <summary>
	/// BCL-specific type presentation information.
	/// </summary>
	public class TypesPresentationData
    {
        /// <summary>
        /// Presentation entries, one per type, matched by TypeName.
        /// </summary>
        public TypePresentationData[] Types;
    }

    /// <summary>
    /// BCL-specific type presentation information.
    /// </summary>
    public class TypePresentationData
    {
        /// <summary>
        /// The name of the type.
        /// </summary>
        public string TypeName;

        /// <summary>
        /// The additional field paths for the type.
        /// </summary>
        public AdditionalFieldPath[] FieldPaths;

        /// <summary>
        /// The type layout data for the type.
        /// </summary>
        public byte[] LayoutData;
    }

    /// <summary>
    /// A representation of an additional field path.
    /// </summary>
    public class AdditionalFieldPath
    {
        /// <summary>
        /// The index of the field to include.
        /// </summary>
        public int FieldIndex;

        /// <summary>
        /// The full path of fields for this field.
        /// </summary>
        public string FieldPath;
    }
}
