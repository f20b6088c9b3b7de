namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// A parameter of a managed method: its name and its type.
    /// </summary>
    public class ManagedParameter
    {
        private readonly string name;
        private readonly ManagedType parameterType;

        internal ManagedParameter(string name, ManagedType parameterType)
        {
            this.name = name ?? string.Empty;
            this.parameterType = parameterType;
        }

        public string Name
        {
            get { return name; }
        }

        public ManagedType ParameterType
        {
            get { return parameterType; }
        }
    }
}
