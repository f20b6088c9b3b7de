using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// The name of a managed type: assembly, declaring (outer) type, namespace, name and generic
    /// arguments, parsed from and written to the name syntax of each <see cref="SyntaxLanguage"/>.
    /// </summary>
    public class TypeName
    {
        // One entry per SyntaxLanguage, in enum order (IL, CSharp, Reflection, CPlusPlus, FSharp, Neutral).
        internal static readonly string[] mTypeArgStartSeps = new string[] { "<", "<", "[", "<", "<", "<" };
        /// <summary>
        /// C# and F# put a space after the comma between generic arguments; the other languages do
        /// not.
        /// </summary>
        internal static readonly string[] mTypeArgSeps = new string[] { ",", ", ", ",", ",", ", ", "," };
        internal static readonly string[] mTypeArgEndSeps = new string[] { ">", ">", "]", ">", ">", ">" };
        /// <summary>
        /// Nested-type separators are '/' for IL, '+' for Reflection, '::' for C++, and '.' for the
        /// rest.
        /// </summary>
        private static readonly string[] NestedSeps = new string[] { "/", ".", "+", "::", ".", "." };
        private static readonly string[] NamespaceSeps = new string[] { ".", ".", ".", "::", ".", "." };
        /// <summary>
        /// Parsing accepts both the reflection '+' and the IL '/' as the nesting separator.
        /// </summary>
        private static readonly char[] NestedDelimChars = new char[] { '+', '/' };
        private static readonly char[] GenericDelimChars = new char[] { '[', '<' };

        /// <summary>
        /// Entries are keyed by namespace-qualified name; ToString uses them only for non-nested
        /// types outside Reflection syntax.
        /// </summary>
        private static readonly Dictionary<string, string> BuiltInNames = new Dictionary<string, string>
        {
            { "System.Boolean", "bool" }, { "System.Char", "char" }, { "System.SByte", "sbyte" }, { "System.Byte", "byte" },
            { "System.Int16", "short" }, { "System.UInt16", "ushort" }, { "System.Int32", "int" }, { "System.UInt32", "uint" },
            { "System.Int64", "long" }, { "System.UInt64", "ulong" }, { "System.Single", "float" }, { "System.Double", "double" },
            { "System.Decimal", "decimal" }, { "System.String", "string" }, { "System.Object", "object" }, { "System.Void", "void" },
        };

        private readonly AssemblyName mAssemblyName;
        private readonly TypeName mDeclaringType;
        private readonly string mNamespace;
        private readonly string mName;
        private readonly CorElementType mElementType;
        private readonly ReadOnlyCollection<TypeName> mGenericArguments;
        // Plain text kept whole (not split into parts); ToString writes it as it stands.
        private readonly bool mIsRawName;
        // Set for names parsed from reflection text; metadata and Type names stand as given.
        private bool mParsedFromText;
        // The array rank ("[]", "[,]", ...) written after the generic arguments of an array of a generic type.
        private string mArraySuffix = string.Empty;

        public TypeName(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            mAssemblyName = type.Assembly.GetName();
            // A generic parameter gets no declaring type, even when its Type reports IsNested.
            mDeclaringType = type.IsNested && !type.IsGenericParameter ? new TypeName(type.DeclaringType) : null;
            // A nested type's namespace is reached through its declaring type, so its own
            // namespace stays empty.
            mNamespace = type.IsNested ? string.Empty : type.Namespace ?? string.Empty;
            mName = type.Name;
            mElementType = CorElementType.End;
            // Only constructed generic types keep arguments; a definition such as List`1 gets
            // none, so its name keeps the `1.
            Type[] args = type.IsGenericType && !type.IsGenericTypeDefinition ? type.GetGenericArguments() : Type.EmptyTypes;
            mGenericArguments = new ReadOnlyCollection<TypeName>(Array.ConvertAll(args, t => new TypeName(t)));
        }

        /// <summary>
        /// A name from its parts; <paramref name="parsed"/> is false for a name kept as raw text,
        /// that could not be split into its parts.
        /// </summary>
        public TypeName(AssemblyName assemblyName, TypeName declaringType, string typeNamespace, string name, CorElementType elementType, ICollection<TypeName> genericArguments, bool parsed)
        {
            mAssemblyName = assemblyName;
            mDeclaringType = declaringType;
            mNamespace = typeNamespace ?? string.Empty;
            mName = name ?? string.Empty;
            mElementType = elementType;
            // Arguments are copied, so later changes to the caller's collection do not show; empty
            // lists share one instance.
            mGenericArguments = genericArguments == null || genericArguments.Count == 0
                ? GaltaVan.Collections.ArrayUtilities<TypeName>.EmptyCollection
                : new ReadOnlyCollection<TypeName>(new List<TypeName>(genericArguments));
            mIsRawName = !parsed;
        }

        public AssemblyName AssemblyName { get { return mAssemblyName; } }
        public TypeName DeclaringType { get { return mDeclaringType; } }
        public string Namespace { get { return mNamespace; } }
        public string Name { get { return mName; } }
        public CorElementType ElementType { get { return mElementType; } }
        public ReadOnlyCollection<TypeName> GenericArguments { get { return mGenericArguments; } }

        /// <summary>
        /// True when the name stands as given (built from metadata, a Type, or kept as plain text),
        /// not parsed from a reflection name.
        /// </summary>
        public bool IsRawName { get { return !mParsedFromText; } }

        public string FullName
        {
            // Gives Reflection syntax without the assembly, for example
            // System.Collections.Generic.List`1[[System.Int32]].
            get { return ToString(SyntaxLanguage.Reflection, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments); }
        }

        /// <summary>
        /// Whether the namespace-qualified name (reflection syntax) starts with <paramref name="value"/>, ordinal.
        /// </summary>
        public bool StartsWith(string value)
        {
            // Generic arguments and the assembly are left out, so System.Collections.Generic.List
            // matches a List`1 of any type.
            return ToString(SyntaxLanguage.Reflection, TypeNameOptions.IncludeNamespaceAndName).StartsWith(value, StringComparison.Ordinal);
        }

        public static TypeName FromReflectionTypeName(string reflectionTypeName)
        {
            if (reflectionTypeName == null) throw new ArgumentNullException(nameof(reflectionTypeName));
            // For A`1[[B, X]], Y the comma inside the brackets is skipped, so only Y is taken as
            // the assembly.
            int endSlice = reflectionTypeName.Length;
            // The assembly follows the first ',' outside the generic argument brackets.
            int assemblyIndex = IndexOfChar(reflectionTypeName, ',', 0, endSlice, true);
            AssemblyName assemblyName = null;
            if (assemblyIndex >= 0)
            {
                // AssemblyName parses the rest as a display name and throws if it is malformed.
                assemblyName = new AssemblyName(reflectionTypeName.Substring(assemblyIndex + 1).Trim());
                endSlice = assemblyIndex;
            }
            return FromStringHelper(reflectionTypeName, 0, endSlice, assemblyName, true);
        }

        /// <summary>
        /// Parses "Namespace.Outer+Name`1[[Arg, Asm]]" from the slice; a name that is not in reflection
        /// syntax is kept whole as a raw name.
        /// </summary>
        internal static TypeName FromStringHelper(string str, int startSlice, int strSliceLength, AssemblyName assemblyName, bool reflectionName)
        {
            string text = str.Substring(startSlice, strSliceLength).Trim();
            // Non-reflection text is kept whole as a raw name, with no namespace, nesting or
            // arguments.
            if (!reflectionName)
                return new TypeName(assemblyName, null, null, text, CorElementType.End, null, false);

            TypeName[] genericArguments = null;
            string arraySuffix = string.Empty;
            // The first '[' either opens the argument list or starts an array rank.
            int argIndex = IndexOfChar(text, '[', 0, text.Length, false);
            // "[]" after a name is an array rank, not an argument list.
            if (argIndex >= 0 && argIndex + 1 < text.Length && text[argIndex + 1] != ']' && text[argIndex + 1] != ',')
            {
                // For example, Foo`1[System.Int32][] gives one argument and the array suffix [];
                // Int32[] keeps the [] in its name instead.
                int argEnd = ParseGenericTypeArgumentsFromString(text, argIndex, text.Length - argIndex, out genericArguments);
                arraySuffix = text.Substring(argEnd);
                text = text.Substring(0, argIndex);
            }

            TypeName declaringType = null;
            // The name is split at the last '+' or '/': NS.Outer+Inner gives the declaring type
            // NS.Outer, parsed recursively, and the name Inner.
            int nestedIndex = text.LastIndexOfAny(NestedDelimChars);
            if (nestedIndex >= 0)
            {
                declaringType = FromStringHelper(text, 0, nestedIndex, assemblyName, true);
                text = text.Substring(nestedIndex + 1);
            }

            string typeNamespace = string.Empty;
            // A nested name takes no namespace; the namespace stays with the outermost declaring
            // type.
            int nsIndex = nestedIndex >= 0 ? -1 : text.LastIndexOf('.');
            if (nsIndex >= 0)
            {
                typeNamespace = text.Substring(0, nsIndex);
                text = text.Substring(nsIndex + 1);
            }
            // Input such as System. or Outer+ leaves an empty name and is rejected.
            if (text.Length == 0)
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Invalid type name '{0}'", str));

            var typeName = new TypeName(assemblyName, declaringType, typeNamespace, text, CorElementType.End, genericArguments, true);
            // These are set after construction because the constructor has no parameters for them.
            typeName.mArraySuffix = arraySuffix;
            typeName.mParsedFromText = true;
            return typeName;
        }

        /// <summary>
        /// Parses the generic argument list that starts with the '[' at <paramref name="startIndex"/>,
        /// either "[A,B]" or "[[A, Asm],[B]]", and returns the index just after its closing ']'.
        /// </summary>
        internal static int ParseGenericTypeArgumentsFromString(string str, int startIndex, int length, out TypeName[] genericArguments)
        {
            int endSlice = startIndex + length;
            // The first ']' at bracket depth zero is the one that matches the opening '['.
            int closeIndex = IndexOfChar(str, ']', startIndex + 1, endSlice - startIndex - 1, true);
            if (str[startIndex] != '[' || closeIndex < 0)
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Invalid type name '{0}'", str));

            var arguments = new List<TypeName>();
            int current = startIndex + 1;
            while (current < closeIndex)
            {
                int argEnd = IndexOfChar(str, ',', current, closeIndex - current, true);
                // With no further comma, the last argument runs up to the closing bracket.
                if (argEnd < 0) argEnd = closeIndex;
                string arg = str.Substring(current, argEnd - current).Trim();
                // A bracketed argument may carry its assembly after a comma; a bare argument
                // cannot, since that comma would end it.
                if (arg.StartsWith("[", StringComparison.Ordinal) && arg.EndsWith("]", StringComparison.Ordinal))
                    arguments.Add(FromReflectionTypeName(arg.Substring(1, arg.Length - 2)));
                else
                    arguments.Add(FromStringHelper(arg, 0, arg.Length, null, true));
                // Skips the comma; after the last argument this passes closeIndex and ends the
                // loop.
                current = argEnd + 1;
            }
            genericArguments = arguments.ToArray();
            return closeIndex + 1;
        }

        internal static int IndexOfChar(string str, char c, int startIndex, int length, bool skipBrackets)
        {
            return IndexOfChars(str, new char[] { c }, startIndex, length, skipBrackets);
        }

        /// <summary>
        /// The index of the first of <paramref name="chars"/> in the slice, or -1; with
        /// <paramref name="skipBrackets"/>, characters inside [...] (generic arguments) are passed over.
        /// </summary>
        internal static int IndexOfChars(string str, char[] chars, int startIndex, int length, bool skipBrackets)
        {
            // Tracks bracket depth; a stray ']' never takes it below zero.
            int depth = 0;
            int end = startIndex + length;
            for (int i = startIndex; i < end; i++)
            {
                char c = str[i];
                // A match counts only at depth zero and is tested before the bracket changes the
                // depth, so '[' or ']' can themselves be found.
                if (depth == 0 && Array.IndexOf(chars, c) >= 0)
                    return i;
                if (skipBrackets)
                {
                    if (c == '[') depth++;
                    else if (c == ']' && depth > 0) depth--;
                }
            }
            return -1;
        }

        /// <summary>
        /// The assembly's display name with the parts that the options leave out removed.
        /// </summary>
        internal static string StripAssemblyToNeeded(AssemblyName assemblyName, SyntaxLanguage language, TypeNameOptions options)
        {
            if (assemblyName == null)
                return string.Empty;
            // For example, with culture and key token requested, an invariant-culture assembly
            // with an empty token gives Asm, Culture=neutral, PublicKeyToken=null.
            var sb = new StringBuilder(assemblyName.Name);
            if ((options & TypeNameOptions.IncludeVersion) != 0 && assemblyName.Version != null)
                sb.Append(", Version=").Append(assemblyName.Version);
            if ((options & TypeNameOptions.IncludeCulture) != 0 && assemblyName.CultureInfo != null)
                sb.Append(", Culture=").Append(assemblyName.CultureInfo.Name.Length == 0 ? "neutral" : assemblyName.CultureInfo.Name);
            if ((options & TypeNameOptions.IncludePublicKey) != 0)
            {
                byte[] token = assemblyName.GetPublicKeyToken();
                if (token != null)
                {
                    sb.Append(", PublicKeyToken=");
                    // An empty token is written as null, while a null token leaves the part out;
                    // each byte is written as two lowercase hex digits.
                    if (token.Length == 0)
                        sb.Append("null");
                    foreach (byte b in token)
                        sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                }
            }
            return sb.ToString();
        }

        public static string GetAssemblyName(ManagedAssembly assembly, SyntaxLanguage language, TypeNameOptions options)
        {
            return assembly != null ? StripAssemblyToNeeded(assembly.AssemblyName, language, options) : string.Empty;
        }

        internal static void AppendGenericArguments(IList<TypeName> genericArguments, int startIndex, int count, SyntaxLanguage language, TypeNameOptions typeOptions, StringBuilder sb)
        {
            if (count <= 0)
                return;
            int lang = LanguageIndex(language);
            sb.Append(mTypeArgStartSeps[lang]);
            TypeNameOptions argOptions = typeOptions;
            // Internal assemblies imply assembly names for generic arguments.
            if ((argOptions & TypeNameOptions.IncludeInternalAssemblies) != 0)
                argOptions |= TypeNameOptions.IncludeAssembly;
            for (int i = startIndex; i < startIndex + count; i++)
            {
                if (i > startIndex)
                    sb.Append(mTypeArgSeps[lang]);
                // Reflection wraps each argument in brackets, as in
                // [[System.Int32],[System.String]].
                if (language == SyntaxLanguage.Reflection)
                    sb.Append('[');
                TypeName arg = genericArguments[i];
                // A null argument is written as empty text, so two nulls give <, > in C#.
                if (arg != null)
                    sb.Append(arg.ToString(language, argOptions));
                if (language == SyntaxLanguage.Reflection)
                    sb.Append(']');
            }
            sb.Append(mTypeArgEndSeps[lang]);
        }

        private static int LanguageIndex(SyntaxLanguage language)
        {
            // Languages beyond the separator tables fall back to the C# column.
            return (int)language < mTypeArgSeps.Length ? (int)language : (int)SyntaxLanguage.CSharp;
        }

        public string ToString(SyntaxLanguage language, TypeNameOptions options)
        {
            var sb = new StringBuilder();
            int lang = LanguageIndex(language);
            // A raw name is written as it stands; only the assembly may be appended.
            if (mIsRawName)
            {
                sb.Append(mName);
            }
            else
            {
                string qualified = mNamespace.Length > 0 ? mNamespace + "." + mName : mName;
                string builtIn;
                // For example, System.Int32 becomes int in every syntax but Reflection.
                if ((options & TypeNameOptions.UseBuiltInTypeNames) != 0 && mDeclaringType == null && language != SyntaxLanguage.Reflection
                    && BuiltInNames.TryGetValue(qualified, out builtIn))
                {
                    sb.Append(builtIn);
                }
                else
                {
                    // The declaring type is written without its assembly and generic arguments;
                    // its own chain supplies the namespace.
                    if (mDeclaringType != null && (options & TypeNameOptions.IncludeNestedName) == TypeNameOptions.IncludeNestedName)
                    {
                        sb.Append(mDeclaringType.ToString(language, options & ~(TypeNameOptions.IncludeAssembly | TypeNameOptions.IncludeGenericArguments)));
                        sb.Append(NestedSeps[lang]);
                    }
                    else if (mNamespace.Length > 0 && (options & TypeNameOptions.IncludeNamespaceAndName) == TypeNameOptions.IncludeNamespaceAndName)
                    {
                        // C++ turns System.Collections into System::Collections::.
                        sb.Append(mNamespace.Replace(".", NamespaceSeps[lang]));
                        sb.Append(NamespaceSeps[lang]);
                    }
                    // The reflection name keeps its `n arity; the other languages write the arguments instead.
                    string name = mName;
                    // The arity is cut only when arguments follow: List`1 with one argument
                    // becomes List<...> in C#, while a definition keeps List`1.
                    int tick = name.IndexOf('`');
                    if (language != SyntaxLanguage.Reflection && tick > 0 && mGenericArguments.Count > 0)
                        name = name.Substring(0, tick);
                    sb.Append(name);
                    if ((options & TypeNameOptions.IncludeGenericArguments) != 0)
                        AppendGenericArguments(mGenericArguments, 0, mGenericArguments.Count, language, options, sb);
                    // The array rank comes after the arguments, as in List`1[[System.Int32]][].
                    sb.Append(mArraySuffix);
                }
            }
            // The assembly is appended after ', ' for raw names too.
            if ((options & TypeNameOptions.IncludeAssembly) != 0 && mAssemblyName != null)
            {
                sb.Append(", ");
                sb.Append(StripAssemblyToNeeded(mAssemblyName, language, options));
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return ToString(SyntaxLanguage.Reflection, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments);
        }

        public override bool Equals(object obj)
        {
            var other = obj as TypeName;
            // Two names are equal when their full reflection text with every option matches,
            // whatever parts produced that text.
            return other != null && ToString(SyntaxLanguage.Reflection, TypeNameOptions.All) == other.ToString(SyntaxLanguage.Reflection, TypeNameOptions.All);
        }

        public override int GetHashCode()
        {
            // Hashes the name without the assembly, so names that differ only in assembly share a
            // hash.
            return ToString().GetHashCode();
        }
    }
}
