/*
 * Builds text names for reflected types. GetTypeString uses AppendTypeString to make the name form
 * the native profiler API expects. That form joins nested types with "+", wraps each closed
 * generic argument in its own brackets with its own assembly part, and ends with the assembly
 * name. AppendPrettyTypeString writes a readable form with angle brackets.
 */
using System;
using System.Text;
using System.Globalization;

namespace GaltaVan.NetMemProfiler {
    sealed class TypeNameBuilder {
        private TypeNameBuilder() { }


        /// <summary>
        /// The declaring type is written first, with no generic arguments and no assembly part.
        /// This way the assembly name appears only once, after the innermost type, as in
        /// Outer+Inner,asm.
        /// </summary>
        internal static void AppendTypeString(StringBuilder dest, Type type, bool includeGenericTypeArgs,
            bool includeModule) {
            Type parent = null;

            if (type.IsNested) {
                parent = type.DeclaringType;
            }

            if (parent != null) {
                AppendTypeString(dest, parent, false, false);
                dest.Append("+");
                dest.Append(type.Name);
            } else if (!string.IsNullOrEmpty(type.Namespace)) {
                dest.Append(type.Namespace + "." + type.Name);
            } else {
                dest.Append(type.Name);
            }

            // Open generic types get no argument list. For a closed type, Type.Name keeps its
            // backtick arity, so List`1 is followed by [[argument,assembly]].
            if (includeGenericTypeArgs && !type.ContainsGenericParameters) {
                Type[] calssTypeArgs = type.GetGenericArguments();
                if (calssTypeArgs.Length != 0) {
                    dest.Append("[");
                    for (int i = 0; i < calssTypeArgs.Length; i++) {
                        dest.Append("[");
                        AppendTypeString(dest, calssTypeArgs[i], true, true);
                        dest.Append("]");
                    }
                    dest.Append("]");
                }
            }

            if (includeModule) {
                dest.Append(",");
                AppendAssemblyName(dest, type.Assembly, true);
            }
        }

        /// <summary>
        /// Returns how many generic arguments have been written so far. A nested type's
        /// GetGenericArguments also lists its parent's arguments. For
        /// Outer&lt;int&gt;.Inner&lt;string&gt;, the parent call writes Outer&lt;int&gt; and
        /// returns 1. Inner's list [int, string] then starts at index 1, which gives
        /// Inner&lt;string&gt;.
        /// </summary>
        internal static int AppendPrettyTypeString(StringBuilder dest, Type type) {
            int parentArguments = 0;

            Type parent = null;

            if (type.IsNested) {
                parent = type.DeclaringType;
            }

            if (parent != null) {
                parentArguments = AppendPrettyTypeString(dest, parent);
                dest.Append(".");
            } else if (!string.IsNullOrEmpty(type.Namespace)) {
                dest.Append(type.Namespace);
                dest.Append(".");
            }

            string typeName = type.Name;
            bool genericType = false;

            if (type.IsGenericType) {
                int iBQ = typeName.LastIndexOf('`');
                if (iBQ >= 0) {
                    genericType = true;
                    typeName = typeName.Substring(0, iBQ);
                }
            }

            dest.Append(typeName);

            Type[] genericArguments = type.GetGenericArguments();
            if (genericArguments.Length != 0) {
                // For open definitions only the separators are written, so a two-parameter
                // definition appears as Name<,>.
                bool genericTypeDef = type.ContainsGenericParameters;

                dest.Append("<");
                // When the name has no backtick, the type adds no parameters of its own. Every
                // argument is then listed, starting from zero.
                int start = genericType ? parentArguments : 0;
                for (int i = start; i < genericArguments.Length; i++) {
                    if (i > start) {
                        if (genericTypeDef) {
                            dest.Append(",");
                        } else {
                            dest.Append(", ");
                        }
                    }

                    if (!genericTypeDef) {
                        AppendPrettyTypeString(dest, genericArguments[i]);
                    }
                }
                dest.Append(">");

                parentArguments = genericArguments.Length;
            }

            return parentArguments;
        }

        private static void AppendAssemblyName(StringBuilder dest, System.Reflection.Assembly assembly, bool forApi) {
            System.Reflection.AssemblyName assemblyName = assembly.GetName();

            if (forApi) {
                dest.Append(assemblyName.Name.ToLowerInvariant());
                Version v = assemblyName.Version;

                // The version part is left out only when all four version numbers are zero.
                if (v.Major != 0 || v.Minor != 0 || v.Build != 0 || v.Revision != 0) {
                    dest.Append(",v" + v.Major + "." + v.Minor + "." + v.Build + "." + v.Revision);
                }
                byte[] pubKeyTok = assemblyName.GetPublicKeyToken();
                // The public key token is written as two-digit lowercase hex bytes with no
                // separators. It is left out entirely for an assembly that has no token.
                if (pubKeyTok.Length != 0) {
                    dest.Append(",");
                    for (int i = 0; i < pubKeyTok.Length; i++) {
                        dest.Append(pubKeyTok[i].ToString("x2", CultureInfo.InvariantCulture));
                    }
                }
            } else {
                // The display form keeps the assembly name's original casing and adds no version
                // or token.
                dest.Append(assemblyName.Name);
            }
        }


        internal static string GetTypeString(Type type) {
            StringBuilder sb = new StringBuilder();

            AppendTypeString(sb, type, true, true);

            return sb.ToString();
        }
    }
}
