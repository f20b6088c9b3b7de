using System.Collections.Generic;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// Formats the names of managed types in one syntax language, as the views show them.
    /// </summary>
    public class NameProvider : SyntaxProvider
    {
        public static readonly NameProvider Default = new NameProvider(SyntaxLanguage.CSharp, true);

        private readonly SyntaxLanguage language;
        private readonly bool useBuiltInTypeNames;

        /// <param name="useBuiltInTypeNames">Whether the language's keywords (int, string, ...) replace
        /// the names of the built-in types.</param>
        public NameProvider(SyntaxLanguage language, bool useBuiltInTypeNames)
        {
            this.language = language;
            this.useBuiltInTypeNames = useBuiltInTypeNames;
        }

        public SyntaxLanguage Language
        {
            get { return language; }
        }

        private TypeNameOptions BuiltInOption
        {
            get { return useBuiltInTypeNames ? TypeNameOptions.UseBuiltInTypeNames : TypeNameOptions.None; }
        }

        /// <summary>
        /// The name with its declaring types and generic arguments, without the namespace.
        /// </summary>
        public override string GetNestedName(ManagedType type)
        {
            return GetName(type, TypeNameOptions.IncludeNestedName | TypeNameOptions.IncludeGenericArguments | BuiltInOption);
        }

        public string GetNamespace(ManagedType type)
        {
            // A nested type is in the namespace of its outermost declaring type.
            while (type.DeclaringType != null)
                type = type.DeclaringType;
            return type.Namespace;
        }

        public string GetFullName(ManagedType type)
        {
            return GetName(type, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments | BuiltInOption);
        }

        /// <summary>
        /// The full name, always with the built-in type keywords.
        /// </summary>
        public string GetBuiltInTypeName(ManagedType type)
        {
            return GetName(type, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.UseBuiltInTypeNames);
        }

        /// <summary>
        /// The full name followed by the assembly's name, as in "System.Uri, System".
        /// </summary>
        public string GetFullNameWithAssembly(ManagedType type)
        {
            return GetName(type, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.IncludeAssembly | BuiltInOption);
        }

        // A runtime type is named as the managed type it is loaded from.
        public string GetNestedName(RuntimeType type)
        {
            return GetNestedName(type.ManagedType);
        }

        public string GetNamespace(RuntimeType type)
        {
            return GetNamespace(type.ManagedType);
        }

        public string GetFullName(RuntimeType type)
        {
            return GetFullName(type.ManagedType);
        }

        public string GetBuiltInTypeName(RuntimeType type)
        {
            return GetBuiltInTypeName(type.ManagedType);
        }

        public string GetFullNameWithAssembly(RuntimeType type)
        {
            return GetFullNameWithAssembly(type.ManagedType);
        }

        public string GetName(ManagedType type, TypeNameOptions options)
        {
            return type.TypeName.ToString(language, options);
        }

        /// <summary>
        /// A field value of the given element type as written in C#: booleans as keywords,
        /// chars and strings quoted, integers in decimal or, with <paramref name="showHex"/>, as 0x and
        /// the hex digits of the type's width.
        /// </summary>
        public string ValueToString(CorElementType elementType, object value, bool showHex, System.IFormatProvider formatProvider)
        {
            if (value == null)
                return "null";
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is char)
                return "'" + value + "'";
            if (value is string)
                return "\"" + value + "\"";
            if (showHex && ManagedType.IsElementTypeNumeric(elementType) && elementType != CorElementType.R4 && elementType != CorElementType.R8)
            {
                int digits = System.Runtime.InteropServices.Marshal.SizeOf(value.GetType()) * 2;
                ulong bits = value is ulong ? (ulong)value : unchecked((ulong)System.Convert.ToInt64(value, formatProvider));
                if (digits < 16)
                    bits &= (1UL << (digits * 4)) - 1;
                return "0x" + bits.ToString("X" + digits, formatProvider);
            }
            return System.Convert.ToString(value, formatProvider);
        }

        public string GetName(TypeField field)
        {
            return field.Name;
        }

        /// <summary>
        /// Whether the field is shown as a property: a pseudo field, or the backing field of an
        /// auto-implemented property ("&lt;Name&gt;k__BackingField").
        /// </summary>
        public bool IsPropertyField(TypeField field)
        {
            string name = field.Name;
            return field.IsPseudoField ||
                (name != null && name.StartsWith("<") && name.EndsWith(">k__BackingField"));
        }

        /// <summary>
        /// The field path in this provider's language, e.g. "entries[3].key".
        /// </summary>
        public string GetFullName(StructuredField field)
        {
            return field.GetFullName(language);
        }

        /// <summary>
        /// Separates the field names of a path, as GetFullName(StructuredField) joins them.
        /// </summary>
        public char FieldPathSeparator => '.';

        /// <summary>
        /// Splits a path written as GetFullName(StructuredField) writes it ("entries[3].key") into
        /// its parts, each with its start in the path. An empty path, or one that ends in the
        /// separator, ends in an empty name part.
        /// </summary>
        public IReadOnlyList<ParsedFieldPathPart> ParseFieldPath(string fieldPath)
        {
            var parts = new List<ParsedFieldPathPart>();
            int start = 0;
            for (int i = 0; i <= fieldPath.Length; i++)
            {
                if (i < fieldPath.Length && fieldPath[i] != this.FieldPathSeparator && fieldPath[i] != '[')
                    continue;
                if (i > start || i == fieldPath.Length || fieldPath[i] == this.FieldPathSeparator)
                    parts.Add(new ParsedFieldPathPart(fieldPath.Substring(start, i - start), null, start));
                if (i < fieldPath.Length && fieldPath[i] == '[')
                {
                    int end = fieldPath.IndexOf(']', i);
                    if (end < 0)
                        end = fieldPath.Length;
                    var indices = new List<int>();
                    foreach (string index in fieldPath.Substring(i + 1, end - i - 1).Split(','))
                    {
                        if (int.TryParse(index.Trim(), out int value))
                            indices.Add(value);
                    }
                    parts.Add(new ParsedFieldPathPart(indices, null, i));
                    i = end;
                    if (i + 1 < fieldPath.Length && fieldPath[i + 1] == this.FieldPathSeparator)
                        i++;
                    else if (i + 1 >= fieldPath.Length)
                        return parts;
                }
                start = i + 1;
            }
            return parts;
        }
    }
}
