using System;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// Which parts of a method name are written. IncludeParameters is set when either parameter
    /// types or parameter names are included.
    /// </summary>
    [Flags]
    public enum MethodNameOptions
    {
        None = 0,
        IncludeName = 1,
        IncludeGenericArguments = 2,
        IncludeParameterTypes = 4,
        IncludeParameterNames = 8,
        IncludeParameters = IncludeParameterTypes | IncludeParameterNames,
        ShortenTemplates = 16,
        BeforeLastWithSignature = 32,
        Default = IncludeName | IncludeGenericArguments,
        WithParameters = IncludeName | IncludeGenericArguments | IncludeParameterTypes,
        FullIdentifier = IncludeName | IncludeGenericArguments | IncludeParameterTypes,
        All = IncludeName | IncludeGenericArguments | IncludeParameters
    }
}
