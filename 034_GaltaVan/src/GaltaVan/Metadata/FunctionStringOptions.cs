using System;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// Which parts of a function are written when it is shown as text (see FunctionBase.ToString).
    /// ReturnType, ReturnTypeNamespace, ModuleName, AllocationsQualifier and Details are read by
    /// the views that show the frames.
    /// </summary>
    [Flags]
    public enum FunctionStringOptions
    {
        None = 0,
        /// <summary>Write the parameter list.</summary>
        ParamList = 1,
        /// <summary>Write each parameter as its type (else by its name).</summary>
        ParamAsType = 2,
        ParameterTypes = ParamList | ParamAsType,
        Arguments = ParamList | ParamAsType,
        ReturnType = 4,
        ReturnTypeNamespace = 8,
        /// <summary>Write the declaring type with its namespace.</summary>
        FullTypeOption = 16,
        UseFullType = FullTypeOption,
        /// <summary>Leave the namespaces out, even with FullTypeOption.</summary>
        ShortenNamespaces = 32,
        /// <summary>Leave the generic arguments of the method out.</summary>
        ShortenTemplates = 64,
        /// <summary>Leave the generic arguments of the declaring type out.</summary>
        ShortenTypeInstantiations = 128,
        ModuleName = 256,
        AllocationsQualifier = 512,
        Details = 1024,
        NormalOptions = ParamList | ParamAsType,
        Default = NormalOptions,
        FullIdentifier = FullTypeOption | ParamList | ParamAsType,
        Full = FullIdentifier | ReturnType | ReturnTypeNamespace | ModuleName
    }
}
