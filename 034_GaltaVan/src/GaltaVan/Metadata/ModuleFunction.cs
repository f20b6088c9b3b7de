/*
 * A function entry that stands for a whole module rather than a method. Its full name and display
 * text are built from the module, with a fixed placeholder when the module is null, and it has no
 * parameter text.
 */
using System;
using System.Globalization;
using GaltaVan.Metadata.Internal;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// A function that's marked as being in an module.
    /// </summary>
    public class ModuleFunction : ReducedFunction
    { 
        internal ModuleFunction(  MetadataImporter importer, ModuleBase module, int token)
            : base(importer, FunctionType.Module, module, token)
        {
            string fullName;
            // The module is read here after the base constructor has run. A null module gives the
            // placeholder instead of the bracketed fully qualified name, e.g. "[<Unknown
            // module>]".
            if( Module != null)
            {
                fullName = string.Format( CultureInfo.InvariantCulture, "[{0}]", Module.FullyQualifiedName );
            } else
            {
                fullName = "[<Unknown module>]";
            }

            Initialize( fullName, null );
        }


        /// <summary>
        /// Gets the function parameters string.
        /// </summary>
        /// <param name="language">The language.</param>
        public override string GetParametersString(SyntaxLanguage language)
        {
            // Module entries have no signature, so the parameter text is empty for every language.
            return string.Empty;
        }

        /// <summary>
        /// Returns a string representing the module.
        /// </summary>
        public override string ToString(IFormatProvider formatProvider, FunctionStringOptions options, SyntaxLanguage language)
        {
            if( Module != null)
            {
                // The display text uses FunctionBase's display name for the module, not the
                // FullyQualifiedName that the constructor puts in the full name.
                string assemblyName = FunctionBase.GetDisplayName(Module);
                return string.Format(CultureInfo.InvariantCulture, "[Assembly frame(s): {0}]", assemblyName);
            }
            else
                return "[<Unknown module>]";
        }
    }

}
