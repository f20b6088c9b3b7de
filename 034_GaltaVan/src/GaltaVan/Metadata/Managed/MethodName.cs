/*
 * Models a method's identity: optional declaring type, name, named and typed parameters, generic
 * arguments, and a flag for whether parameter and generic argument data are known. The identity is
 * built from a reflection MethodInfo, from a ManagedMethod, or by parsing a reflection-style
 * string of the shape "[assembly]Type::Name[generics](Type name,Type)". Parsing runs top-down:
 * FromStringHelper splits off the declaring type and method name, delegates generic arguments to
 * TypeName, and uses ParseParametersFromString for the list. ToString renders the stored parts
 * back under syntax-language and option flags, and Equals compares two such Reflection-syntax
 * renderings.
 */
using A;
using GaltaVan;
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// Each constructor assigns both collections, using the shared empty collections from
    /// ArrayUtilities rather than null when there is nothing to hold, so readers can enumerate them
    /// without a null check.
    /// </summary>
    public class MethodName
    {
        private const char OpenBracket = '[';
        private const char CloseBracket = ']';

        /// <summary>
        /// Null when there is no declaring type: a reflection method with a null DeclaringType, or
        /// a parsed name without "::". ToString then writes neither the type nor its separator.
        /// </summary>
        private TypeName mDeclaringType;
        private readonly string mName;
        private readonly ReadOnlyCollection<ParameterName> mParameters;
        private readonly ReadOnlyCollection<TypeName> mGenericArguments;
        /// <summary>
        /// When false, ToString writes only the type and name, never generic arguments or a
        /// parameter list, even if options ask for them.
        /// </summary>
        private readonly bool mHasArgumentInfo;


        /// <summary>
        /// Creates a simple method name with the store declaring type
        /// </summary>
        public MethodName(MethodInfo methodInfo)
        {
            GaltaVan.Diagnostics.Check.ArgumentNotNull(methodInfo, nameof(methodInfo));

            // MethodInfo.DeclaringType is null for methods defined at module level, so the null
            // check keeps such methods usable.
            mDeclaringType = methodInfo.DeclaringType != null ? new TypeName( methodInfo.DeclaringType) : null;
            mName = methodInfo.Name;

            ParameterInfo[] parameters = methodInfo.GetParameters();
            if (parameters.Length > 0)
            {

                ParameterName[] parameterNames = new ParameterName[parameters.Length];
                for (int i = 0; i < parameterNames.Length; i++)
                {
                    ParameterInfo parameter = parameters[i];
                    // Only name and type are kept; modifiers such as out or params are not
                    // recorded.
                    parameterNames[i] = new ParameterName(parameter.Name, new TypeName(parameter.ParameterType));

                }

                mParameters = new ReadOnlyCollection<ParameterName>(parameterNames);
            }
            else
                mParameters = GaltaVan.Collections.ArrayUtilities<ParameterName>.EmptyCollection;

            // Methods that are not generic yield an empty array and fall through to the shared
            // empty collection.
            Type[] genericArguments = methodInfo.GetGenericArguments();
            if (genericArguments.Length > 0)
            {

                TypeName[] typeArguments = new TypeName[genericArguments.Length];
                for (int i = 0; i < typeArguments.Length; i++)
                {
                    Type genType = genericArguments[i];
                    typeArguments[i] = new TypeName( genType);
                }

                mGenericArguments = new ReadOnlyCollection<TypeName>(typeArguments);
            }
            else
                mGenericArguments = GaltaVan.Collections.ArrayUtilities<TypeName>.EmptyCollection;

            // Reflection always supplies full signature data, so this constructor always marks the
            // argument info as known.
            mHasArgumentInfo = true;
        }

        public MethodName(ManagedMethod method)
        {
            GaltaVan.Diagnostics.Check.ArgumentNotNull(method, nameof(method));

            // Unlike the MethodInfo constructor, the declaring type is taken from the existing
            // wrapper's TypeName rather than built anew.
            mDeclaringType = method.DeclaringType != null? method.DeclaringType.TypeName: null;
            mName = method.Name;
            mHasArgumentInfo = method.HasArgumentInfo;
            if (mHasArgumentInfo)
            {
                var parameters = method.Parameters;
                if (parameters.Count > 0)
                {

                    ParameterName[] parameterNames = new ParameterName[parameters.Count];
                    for (int i = 0; i < parameterNames.Length; i++)
                    {
                        var parameter = parameters[i];
                        // A null entry leaves a null slot in the array; AppendArgumentString later
                        // skips such slots but still writes their separators.
                        if (parameter != null)
                        {
                            parameterNames[i] = new ParameterName(parameter.Name, parameter.ParameterType.TypeName);
                        }

                    }

                    mParameters = new ReadOnlyCollection<ParameterName>(parameterNames);
                }
                else
                    mParameters = GaltaVan.Collections.ArrayUtilities<ParameterName>.EmptyCollection;

                var genericArguments = method.GenericTypeArguments;
                if (genericArguments.Count > 0)
                {

                    var typeArguments = new TypeName[genericArguments.Count];
                    for (int i = 0; i < typeArguments.Length; i++)
                    {
                        var genType = genericArguments[i];
                        // As with parameters, a null generic argument leaves a null slot rather
                        // than shortening the collection.
                        if (genType != null)
                            typeArguments[i] = genType.TypeName;
                    }

                    mGenericArguments = new ReadOnlyCollection<TypeName>(typeArguments);
                }
                else
                    mGenericArguments = GaltaVan.Collections.ArrayUtilities<TypeName>.EmptyCollection;
            }
            else
            {
                // Without argument info both collections are empty, matching what ToString will
                // print in that case.
                mParameters = GaltaVan.Collections.ArrayUtilities<ParameterName>.EmptyCollection;
                mGenericArguments = GaltaVan.Collections.ArrayUtilities<TypeName>.EmptyCollection;
            }
            // This keeps the value taken from method.HasArgumentInfo, so ToString writes the
            // argument parts only when the method reports them.
            mHasArgumentInfo = method.HasArgumentInfo;
        }

        private MethodName(TypeName declaringType, string name, ICollection<ParameterName> parameters, ICollection<TypeName> genericArguments, bool parametersSpecified)
        {
            this.mDeclaringType = declaringType;
            this.mName = name;
            // Null collections, as passed by the parser when a string has no generics or
            // parameters, become the shared empty collections before wrapping.
            this.mParameters = GaltaVan.Collections.ArrayUtilities.AsReadOnlyCopy(parameters ?? GaltaVan.Collections.ArrayUtilities<ParameterName>.EmptyCollection, false);
            this.mGenericArguments = GaltaVan.Collections.ArrayUtilities.AsReadOnlyCopy(genericArguments ?? GaltaVan.Collections.ArrayUtilities<TypeName>.EmptyCollection, false);
            this.mHasArgumentInfo = parametersSpecified;
        }

        /// <summary>
        /// Characters that may end a method name: '(' starts parameters and '[' starts generic
        /// arguments.
        /// </summary>
        private static readonly char[] argListDelimChars = new char[] { '(', '[' };
        /// <summary>
        /// While reading the declaring type, '(' or ':' is a delimiter; only ':' (MethodSep)
        /// confirms that what came before was a type.
        /// </summary>
        private static readonly char[] postMethodSepChars = new char[] { '(', ':' };
        private static readonly char[] MethodSep = new char[] { ':' };
        /// <summary>
        /// A parameter's type ends at a comma, a space (a name follows) or the closing parenthesis.
        /// </summary>
        private static readonly char[] ParameterDelimList = new char[] { ',', ' ', ')' };
        /// <summary>
        /// A parameter name has no space delimiter, so it runs until a comma or ')'.
        /// </summary>
        private static readonly char[] ParameterDelimListNoName = new char[] { ',', ')' };
        /// <summary>
        /// Each of these six-entry arrays is indexed by (int)language, so SyntaxLanguage values
        /// must stay within 0 to 5.
        /// </summary>
        private static readonly string[] TypeInMethodSeps = new string[] { "::", ".", ".", "::", ".", "::" };
        // Used by MethodName.
        private static readonly string[] argStartSeps = new string[] { "(", "(", "(", "(", "(", "(" };
        private static readonly string[] argEndSeps = new string[] { ")", ")", ")", ")", ")", ")"};
        private static readonly string[] ArgumentSeps = new string[] { ",", ",", ",", ",", ",", "," };

        public static MethodName FromReflectionMethodName(string reflectionMethodName, bool throwOnError)
        {
            GaltaVan.Diagnostics.Check.ArgumentNotNull(reflectionMethodName, nameof(reflectionMethodName));
            // Declares that a null result is possible only when throwOnError is false.
            Contract.Ensures(!throwOnError || Contract.Result<MethodName>() != null);

            return FromStringHelper(reflectionMethodName, 0, reflectionMethodName.Length, true, throwOnError);
        }

        /// <summary>
        /// For reflectionName false no parsing happens: the whole string becomes the name, with no
        /// declaring type and argument info marked unknown.
        /// </summary>
        private static MethodName FromStringHelper(string str, int startSlice, int strSliceLength, bool reflectionName, bool throwOnError)
        {
            if (reflectionName)
            {
                TypeName declaringType = null;

                ParameterName[] parameters = null;
                TypeName[] genericArguments = null;

                int endSlice = startSlice + strSliceLength;
                try
                {
                    // For "Ns.C::M(System.Int32 x)" this finds the first ':' and returns its index
                    // with declaringType "Ns.C"; for "M(System.Int32 x)" the '(' comes first, so
                    // declaringType is null and the slice start is returned.
                    int classNameIndex = ParseTypeFromString(str, postMethodSepChars, MethodSep, startSlice, strSliceLength, out declaringType);
                    int methodNameIndex;
                    if (declaringType != null)
                    {
                        // The type must be followed by a second ':', so "Ns.C:M" is rejected while
                        // "Ns.C::M" gives a name starting two characters later.
                        if (classNameIndex + 1 >= endSlice || str[classNameIndex + 1] != ':')
                            ThrowInvalidName(str);

                        methodNameIndex = classNameIndex + 2;
                    }
                    else
                        methodNameIndex = classNameIndex;

                    // The name runs up to the first '(' or '['; if neither is present the whole
                    // rest of the slice is the name.
                    int nameEndIndex = TypeName.IndexOfChars(str, argListDelimChars, methodNameIndex, endSlice - methodNameIndex, false);
                    int parameterIndex;
                    if (nameEndIndex >= 0)
                    {
                        if (str[nameEndIndex] == '[')
                        {
                            // The helper returns the index just past the generic argument list,
                            // which is where a parameter list may begin.
                            parameterIndex = TypeName.ParseGenericTypeArgumentsFromString(str, nameEndIndex, endSlice - nameEndIndex, out genericArguments);
                        }
                        else
                            parameterIndex = nameEndIndex;
                    }
                    else
                    {
                        // No delimiter means no generics or parameters; both indices move to the
                        // slice end so the substring below takes everything.
                        nameEndIndex = endSlice;
                        parameterIndex = endSlice;
                    }

                    string name = str.Substring(methodNameIndex, nameEndIndex - methodNameIndex);

                    // Parameters are optional; without '(' the parameters array stays null and the
                    // private constructor turns it into an empty collection.
                    if (parameterIndex < endSlice && str[parameterIndex] == '(')
                        ParseParametersFromString(str, parameterIndex, endSlice - parameterIndex, out parameters);

                    // Parsed names are always marked as having argument info, even when no
                    // parameter list was written.
                    return new MethodName(declaringType, name, parameters, genericArguments, true);
                }
                catch (ArgumentException)
                {
                    // ArgumentException from any parsing step, including ThrowInvalidName and the
                    // TypeName helpers, ends up here and becomes null unless the caller asked to
                    // throw.
                    if (throwOnError)
                        throw;

                    return null;
                }
            }
            else
                return new MethodName(null, str, null, null, false);
        }

        /// <summary>
        /// Returns the index of the delimiter that ended the type, or startSlice with a null
        /// typeName when no end character follows the candidate type.
        /// </summary>
        private static int ParseTypeFromString(string str, char[] delimChars, char[] endChars, int startSlice, int sliceLen, out TypeName typeName)
        {
            AssemblyName assemblyName = null;
            int currentIndex = startSlice;
            int endSlice = startSlice + sliceLen;

            // A leading '[' marks an assembly prefix, the same "[assembly]" form
            // AppendAssemblyQualifiedTypeName writes for Reflection syntax.
            if (str[currentIndex] == '[')
            {
                // A starting bracket indicates an assembly.
                int assemblyStartIndex = currentIndex + 1;

                // Seek forwards past any leading whitespace.
                for (; assemblyStartIndex < endSlice; assemblyStartIndex++)
                {
                    if (!Char.IsWhiteSpace(str[assemblyStartIndex]))
                        break;
                }

                // A missing ']' makes the name invalid.
                int assemblyEndIndex = TypeName.IndexOfChar(str, ']', assemblyStartIndex, endSlice - assemblyStartIndex, true);
                if (assemblyEndIndex < 0)
                    ThrowInvalidName(str);

                // The assembly is parsed from the text between the brackets and attached to the
                // type parsed next.
                assemblyName = new AssemblyName(str.Substring(assemblyStartIndex, assemblyEndIndex - assemblyStartIndex));

                currentIndex = assemblyEndIndex + 1;
            }

            int typeStartIndex = currentIndex;
            int typeEndIndex = TypeName.IndexOfChars(str, delimChars, typeStartIndex, endSlice - typeStartIndex, true);

            // Only a delimiter that is also an end character confirms a type; for a method name,
            // reaching '(' first means the text before it was the method name, not a type.
            if (typeEndIndex >= 0 && Array.IndexOf(endChars, str[typeEndIndex]) >= 0)
            {
                typeName = TypeName.FromStringHelper(str, typeStartIndex, typeEndIndex - typeStartIndex, assemblyName, true);
                return typeEndIndex;
            }
            else
            {
                // An assembly prefix with no type after it cannot be interpreted, so it is an
                // error rather than a silent fallback.
                if (assemblyName != null)
                    ThrowInvalidName(str);

                typeName = null;
                return startSlice;
            }
        }

        /// <summary>
        /// Expects str[startIndex] to be '('; returns the index just past ')', after building one
        /// ParameterName per entry.
        /// </summary>
        private static int ParseParametersFromString(string str, int startIndex, int length, out ParameterName[] parameters)
        {
            const int STATE_INIT = 0;
            const int STATE_END = 3;

            List<ParameterName> paramlist = new List<ParameterName>();
            // Skips the opening '('.
            int currentIndex = startIndex + 1;
            int endSlice = startIndex + length;
            int state = STATE_INIT;
            while (currentIndex < endSlice && state != STATE_END)
            {
                TypeName typeName;

                string paramName = "";
                // Passing ParameterDelimList as both delimiters and end characters accepts any of
                // ',', ' ' or ')' as the end of a parameter's type.
                int parameterEndIndex = ParseTypeFromString(str, ParameterDelimList, ParameterDelimList, currentIndex, endSlice - currentIndex, out typeName);

                if (parameterEndIndex < 0 || parameterEndIndex >= endSlice)
                    ThrowInvalidName(str);

                // A space after the type means a parameter name follows; for "(System.Int32
                // x,System.String)" the first entry gets name "x" and the second an empty name.
                if (str[parameterEndIndex] == ' ')
                {
                    int nameIndex = parameterEndIndex + 1;

                    int nameEndIndex = TypeName.IndexOfChars(str, ParameterDelimListNoName, nameIndex, endSlice - nameIndex, false);

                    if (nameEndIndex < 0 || nameEndIndex >= endSlice)
                        ThrowInvalidName(str);

                    paramName = str.Substring(nameIndex, nameEndIndex - nameIndex);

                    currentIndex = nameEndIndex;
                }
                else
                    currentIndex = parameterEndIndex;

                paramlist.Add(new ParameterName(paramName, typeName));

                // After each entry only ')' (finish) or ',' (next entry) may follow; anything else
                // is an invalid name.
                switch (str[currentIndex])
                {
                    case ')':
                        currentIndex++;
                        state = STATE_END;
                        break;
                    case ',':
                        currentIndex++;
                        break;
                    default:
                        ThrowInvalidName(str);
                        break;
                }

            }

            // A list that ends without ')' still returns the entries read so far, since the loop
            // also stops at the slice end.
            parameters = paramlist.ToArray();
            return currentIndex;
        }

        private static void ThrowInvalidName(string str)
        {
            // Throwing ArgumentException specifically is what lets FromStringHelper turn parse
            // failures into a null result.
            throw new ArgumentException(String.Format(System.Globalization.CultureInfo.CurrentCulture, "Invalid method name '{0}'", str));
        }


        /// <summary>
        /// Output is built left to right: optional declaring type plus the language's separator,
        /// optional name, then generic arguments and parameters only when argument info is known.
        /// </summary>
        public String ToString(SyntaxLanguage language, TypeNameOptions typeOptions, MethodNameOptions methodOptions)
        {
            StringBuilder sb = new StringBuilder();

            if ((typeOptions & TypeNameOptions.IncludeNamespaceAndName) != 0 && mDeclaringType != null)
            {
                AppendAssemblyQualifiedTypeName(mDeclaringType, language, typeOptions, sb);
                // For example, language index 0 uses "::" and index 1 uses ".", giving "Ns.C::M"
                // or "Ns.C.M".
                sb.Append(TypeInMethodSeps[(int)language]);
            }

            if ((methodOptions & MethodNameOptions.IncludeName) == MethodNameOptions.IncludeName)
                sb.Append(this.mName);

            // Generic arguments are written through TypeName.AppendGenericArguments with the
            // caller's type options.
            if (this.mHasArgumentInfo)
            {
                if ((methodOptions & MethodNameOptions.IncludeGenericArguments) != 0)
                {
                    TypeName.AppendGenericArguments(mGenericArguments, 0, mGenericArguments.Count, language, typeOptions, sb);
                }
                if ((methodOptions & MethodNameOptions.IncludeParameters) != 0)
                {
                    AppendArgumentString(language, typeOptions, methodOptions, sb);
                }
            }

            return sb.ToString();
        }

        private void AppendArgumentString(SyntaxLanguage language, TypeNameOptions typeOptions, MethodNameOptions methodOptions, StringBuilder sb)
        {
            // Parentheses are written only together with the method name; without IncludeName the
            // result is a bare list such as "System.Int32,System.String".
            if ((methodOptions & MethodNameOptions.IncludeName) != 0)
                sb.Append(argStartSeps[(int)language]);

            bool first = true;
            foreach (ParameterName parameter in mParameters)
            {
                // The separator is written before every entry but the first, even for null
                // entries, so entry positions stay visible.
                if (!first)
                    sb.Append(ArgumentSeps[(int)language]);

                if (parameter != null)
                {
                    if ((methodOptions & MethodNameOptions.IncludeParameterTypes) != 0 && parameter.ParameterType != null)
                    {
                        // Parameter types get their own copy of the options, so adjusting the
                        // assembly and built-in-name flags never affects the declaring type.
                        TypeNameOptions parameterOptions = typeOptions;
                        // In Internal Formats, it is important to include the assembly, as the real class is in the assembly.
                        if ((typeOptions & TypeNameOptions.IncludeInternalAssemblies) != 0)
                            parameterOptions |= TypeNameOptions.IncludeAssembly;
                        else
                        {
                            parameterOptions &= ~TypeNameOptions.IncludeAssembly;
                        }
                        // In Internal Formats, it is not important to use BuiltInTypeNames as the real class will appear.
                        // In .NET Syntax it is important to use BuiltInTypeNames so that they are used instead of fully qualified name.
                        if ((typeOptions & TypeNameOptions.UseBuiltInInternalTypeNames) != 0)
                            parameterOptions |= TypeNameOptions.UseBuiltInTypeNames;
                        else
                            parameterOptions &= ~TypeNameOptions.UseBuiltInTypeNames;

                        AppendAssemblyQualifiedTypeName(parameter.ParameterType, language, parameterOptions, sb);
                    }

                    // Parsed parameters without a name have an empty Name and produce no trailing
                    // space.
                    if ((methodOptions & MethodNameOptions.IncludeParameterNames) != 0 && parameter.Name.Length > 0)
                    {
                        sb.Append(" ");
                        sb.Append(parameter.Name);
                    }
                }
                first = false;

            }

            if ((methodOptions & MethodNameOptions.IncludeName) != 0)
                sb.Append(argEndSeps[(int)language]);
        }

        /// <summary>
        /// Brackets each argument in Reflection syntax, between the language's start and end
        /// separators, and adds assemblies only when IncludeInternalAssemblies is set.
        /// </summary>
        private void AppendGenericArguments(SyntaxLanguage language, TypeNameOptions typeOptions, StringBuilder stringBuilder)
        {
            if (mGenericArguments.Count > 0)
            {
                stringBuilder.Append(TypeName.mTypeArgStartSeps[(int)language]);
                TypeNameOptions genericTypeOptions = typeOptions;
                if ((genericTypeOptions & TypeNameOptions.IncludeInternalAssemblies) != 0)
                {
                    genericTypeOptions |= TypeNameOptions.IncludeAssembly;
                }
                for (int i = 0; i < mGenericArguments.Count; i++)
                {
                    if (i > 0)
                        stringBuilder.Append(TypeName.mTypeArgSeps[(int)language]);
                    if (language == SyntaxLanguage.Reflection)
                        stringBuilder.Append('[');
                    var arg = mGenericArguments[i];
                    if (arg != null)
                        stringBuilder.Append(arg.ToString(language, genericTypeOptions));
                    if (language == SyntaxLanguage.Reflection)
                        stringBuilder.Append(']');
                }
                stringBuilder.Append(TypeName.mTypeArgEndSeps[(int)language]);
            }
        }


        /// <summary>
        /// Writes the assembly at most once in front of the type, then the type itself.
        /// </summary>
        private static void AppendAssemblyQualifiedTypeName(TypeName type, SyntaxLanguage language, TypeNameOptions typeOptions, StringBuilder sb)
        {
            if ((typeOptions & TypeNameOptions.IncludeAssembly) != 0 && type.AssemblyName != null)
            {
                // Get the assembly name with all the required options removed
                string name = TypeName.StripAssemblyToNeeded(type.AssemblyName, language, typeOptions);

                // Reflection and the default language use the bracketed "[asm]Type" form that
                // ParseTypeFromString reads back; other languages write "asm!Type".
                if (language == default(SyntaxLanguage) || language == SyntaxLanguage.Reflection)
                    sb.Append("[" + name + "]");
                else
                    sb.Append(name + "!");

            }

            // IncludeAssembly is cleared here because the assembly, if wanted, has already been
            // written above.
            string  typeName = type.ToString(language, typeOptions & ~TypeNameOptions.IncludeAssembly);
            sb.Append(typeName);
        }

        public string Name
        {
            get { return mName; }
        }

        public string FullName
        {
            // Leaves out IncludeAssembly, so the declaring type appears without an assembly while
            // IncludeInternalAssemblies still adds assemblies to parameter types.
            get { return this.ToString(SyntaxLanguage.Reflection, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludePublicKey | TypeNameOptions.IncludeVersion | TypeNameOptions.IncludeCulture | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.IncludeInternalAssemblies, MethodNameOptions.All); }
        }

        public string AssemblyQualifiedFullName
        {
            // Same as FullName except that all type options are used.
            get { return this.ToString(SyntaxLanguage.Reflection, TypeNameOptions.All, MethodNameOptions.All); }
        }

        public TypeName DeclaringType
        {
            get { return mDeclaringType; }
        }

        public ReadOnlyCollection<ParameterName>  Parameters
        {
            get { return mParameters; }
        }

        public ReadOnlyCollection<TypeName>  GenericArguments
        {
            get { return mGenericArguments; }
        }

        /// <summary>
        /// Compares renderings, not fields: with options that omit parameters, two overloads of one
        /// method compare equal.
        /// </summary>
        public bool Equals(MethodName other, TypeNameOptions typeNameOptions, MethodNameOptions methodNameOptions)
        {
            if (other == null)
                return false;

            // string.Equals compares ordinally, so case differences in any rendered part make
            // names unequal.
            return ToString(SyntaxLanguage.Reflection, typeNameOptions, methodNameOptions).Equals(other.ToString(SyntaxLanguage.Reflection, typeNameOptions, methodNameOptions));
        }
    }    
}
