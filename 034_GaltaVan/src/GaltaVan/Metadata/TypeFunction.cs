using System;
using System.Globalization;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// A function that stands for all the methods of a type.
    /// </summary>
    public class TypeFunction : FunctionBase
    {
        private readonly ManagedType type;

        internal TypeFunction(uint id, ModuleBase module, ManagedType type)
            : base(id, module)
        {
            this.type = type;
        }

        public ManagedType Type
        {
            get { return type; }
        }

        public override string GetParametersString(SyntaxLanguage language)
        {
            // A type frame stands for the code of all the type's methods: no parameter list.
            return string.Empty;
        }

        public override string ToString(IFormatProvider formatProvider, FunctionStringOptions options, SyntaxLanguage language)
        {
            if (type == null)
                return "[<Unknown type>]";

            string typeName = (options & FunctionStringOptions.FullTypeOption) != 0 && (options & FunctionStringOptions.ShortenNamespaces) == 0
                ? type.GetFullName(language) : type.NestedName;
            return string.Format(CultureInfo.InvariantCulture, "[Type frame(s): {0}]", typeName);
        }
    }
}
