namespace GaltaVan.Metadata.Native
{
    /// <summary>
    /// The type of a native parameter or return value.
    /// </summary>
    public class NativeType
    {
        private readonly NativeBaseType baseType;

        internal NativeType(NativeBaseType baseType)
        {
            this.baseType = baseType;
        }

        public NativeBaseType BaseType
        {
            get { return this.baseType; }
        }
    }
}
