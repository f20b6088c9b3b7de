namespace GaltaVan.Metadata.Native
{
    /// <summary>
    /// A parameter of a native (resource creating) function. The value of a parameter marked
    /// StoreWithResource is stored with each resource instance the function creates (see
    /// ResourceInstanceBase.GetArgumentData).
    /// </summary>
    public class NativeParameterInfo
    {
        private readonly string name;
        private readonly NativeType parameterType;
        private readonly bool storeWithResource;

        internal NativeParameterInfo(string name, NativeType parameterType, bool storeWithResource)
        {
            this.name = name;
            this.parameterType = parameterType;
            this.storeWithResource = storeWithResource;
        }

        public string Name
        {
            get { return this.name; }
        }

        public NativeType ParameterType
        {
            get { return this.parameterType; }
        }

        public bool StoreWithResource
        {
            get { return this.storeWithResource; }
        }
    }
}
