using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GaltaVan.Metadata.Managed.DebugInfo;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// A managed method of a profiled process: its declaring type, name, metadata token and,
    /// when the runtime reported them, its parameters and generic arguments.
    /// </summary>
    public class ManagedMethod : FunctionBase
    {
        /// <summary>
        /// Shared empty collections for methods without argument info, so Parameters and
        /// GenericTypeArguments are never null.
        /// </summary>
        private static readonly ReadOnlyCollection<ManagedParameter> NoParameters = new ReadOnlyCollection<ManagedParameter>(new ManagedParameter[0]);
        private static readonly ReadOnlyCollection<ManagedType> NoTypes = new ReadOnlyCollection<ManagedType>(new ManagedType[0]);

        private readonly ManagedType declaringType;
        private readonly string name;
        private readonly int methodToken;
        private readonly ReadOnlyCollection<ManagedParameter> parameters;
        private readonly ReadOnlyCollection<ManagedType> genericTypeArguments;
        private readonly MethodSourceInfo sourceInfo;
        private readonly bool isExternallyVisible;

        /// <summary>
        /// Null parameters and generic arguments mean that the runtime gave no argument info.
        /// </summary>
        internal ManagedMethod(uint id, ModuleBase module, int methodToken, ManagedType declaringType, string name,
                               IList<ManagedParameter> parameters, IList<ManagedType> genericTypeArguments,
                               bool isExternallyVisible, MethodSourceInfo sourceInfo)
            : base(id, module)
        {
            this.methodToken = methodToken;
            this.declaringType = declaringType;
            // A null name becomes empty.
            this.name = name ?? string.Empty;
            // ReadOnlyCollection wraps the caller's list without copying it, so later changes to
            // that list show through.
            this.parameters = parameters != null ? new ReadOnlyCollection<ManagedParameter>(parameters) : NoParameters;
            this.genericTypeArguments = genericTypeArguments != null ? new ReadOnlyCollection<ManagedType>(genericTypeArguments) : NoTypes;
            // Only parameters decide this: an empty list still counts as argument info, while null
            // does not.
            this.HasArgumentInfo = parameters != null;
            this.isExternallyVisible = isExternallyVisible;
            this.sourceInfo = sourceInfo;
        }

        public ManagedType DeclaringType
        {
            get { return declaringType; }
        }

        public string Name
        {
            get { return name; }
        }

        public int MethodToken
        {
            get { return methodToken; }
        }

        public bool HasArgumentInfo { get; }

        public ReadOnlyCollection<ManagedParameter> Parameters
        {
            get { return parameters; }
        }

        public ReadOnlyCollection<ManagedType> GenericTypeArguments
        {
            get { return genericTypeArguments; }
        }

        public override MethodSourceInfo SourceInfo
        {
            get { return sourceInfo; }
        }

        public override bool IsExternallyVisible
        {
            get { return isExternallyVisible; }
        }

        public string ToString(SyntaxLanguage language, TypeNameOptions typeOptions, MethodNameOptions methodOptions)
        {
            return new MethodName(this).ToString(language, typeOptions, methodOptions);
        }

        public override string GetParametersString(SyntaxLanguage language)
        {
            // Always writes full namespaces, generic arguments, parameter types and parameter
            // names, whatever the display options.
            return new MethodName(this).ToString(language, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.UseBuiltInTypeNames,
                                                 MethodNameOptions.IncludeParameterTypes | MethodNameOptions.IncludeParameterNames);
        }

        /// <summary>
        /// The method as "Type.Method(parameters)" in the language: FullTypeOption adds the
        /// namespace (unless ShortenNamespaces), ShortenTypeInstantiations and ShortenTemplates
        /// drop the generic arguments of the type and of the method, ParamList writes the
        /// parameters, as types with ParamAsType, else by name.
        /// </summary>
        public override string ToString(IFormatProvider formatProvider, FunctionStringOptions options, SyntaxLanguage language)
        {
            // For example, FullTypeOption | ParamList gives the namespace, the generic arguments
            // of both type and method, and the parameter names.
            TypeNameOptions typeOptions = TypeNameOptions.IncludeNestedName | TypeNameOptions.UseBuiltInTypeNames;
            // ShortenNamespaces wins over FullTypeOption.
            if ((options & FunctionStringOptions.FullTypeOption) != 0 && (options & FunctionStringOptions.ShortenNamespaces) == 0)
                typeOptions |= TypeNameOptions.IncludeNamespaceAndName;
            if ((options & FunctionStringOptions.ShortenTypeInstantiations) == 0)
                typeOptions |= TypeNameOptions.IncludeGenericArguments;

            // The method name is always written; only its generic arguments are optional.
            MethodNameOptions methodOptions = MethodNameOptions.IncludeName;
            if ((options & FunctionStringOptions.ShortenTemplates) == 0)
                methodOptions |= MethodNameOptions.IncludeGenericArguments;
            // ParamAsType has an effect only together with ParamList.
            if ((options & FunctionStringOptions.ParamList) != 0)
                methodOptions |= (options & FunctionStringOptions.ParamAsType) != 0 ? MethodNameOptions.IncludeParameterTypes : MethodNameOptions.IncludeParameterNames;

            return ToString(language, typeOptions, methodOptions);
        }
    }
}
