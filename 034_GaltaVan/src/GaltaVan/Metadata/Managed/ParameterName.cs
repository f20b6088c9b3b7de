namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// The name and type name of a method parameter, as part of a <see cref="MethodName"/>. The
    /// name is empty when only the type is known.
    /// </summary>
    public sealed class ParameterName
    {
        public ParameterName(string name, TypeName parameterType)
        {
            Name = name ?? "";
            ParameterType = parameterType;
        }

        public string Name { get; }

        public TypeName ParameterType { get; }
    }
}
