/*
 * Builds text forms of reflection Type objects. AppendTypeString writes a key form: nested types
 * joined with '+', closed generic arguments in [[...]] each with its own assembly, and an optional
 * trailing ",assembly". AppendPrettyTypeString writes a readable dotted form with <...> arguments.
 * GetTypeString combines the key form with generic arguments and assembly into one string.
 */
using System;
using System.Text;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Holds only static methods; the private constructor prevents instances.
	/// </summary>
	internal sealed class TypeNameBuilder
	{
		private TypeNameBuilder()
		{
		}

        #region Static methods

        internal static void AppendTypeString(StringBuilder dest, Type type, bool includeGenericTypeArgs, bool includeModule)
        {
            Type declaringType = null;

            if (type.IsNested)
                declaringType = type.DeclaringType;
            if (declaringType != null)
            {
                // The declaring type is written bare, without generic arguments or assembly, so
                // only the innermost type carries those parts.
                AppendTypeString(dest, declaringType, false, false);
                dest.Append("+");
                dest.Append(type.Name);
            }
            else if (!string.IsNullOrEmpty(type.Namespace))
            {
                dest.Append(type.Namespace + "." + type.Name);
            }
            else
            {
                dest.Append(type.Name);
            }

            // Open generic types skip the argument list entirely. Each closed argument is written
            // recursively in full form with its own assembly, e.g.
            // List`1[[System.Int32,<assembly>]].
            if (includeGenericTypeArgs && !type.ContainsGenericParameters)
            {
                Type[] genericTypeArgs = type.GetGenericArguments();
                if (genericTypeArgs.Length > 0)
                {
                    dest.Append("[");
                    for (int i = 0; i < genericTypeArgs.Length; i++)
                    {
                        dest.Append("[");
                        AppendTypeString(dest, genericTypeArgs[i], true, true);
                        dest.Append("]");
                    }
                    dest.Append("]");
                }
            }

            if (includeModule)
            {
                dest.Append(",");
                AppendAssemblyName(dest, type.Assembly, true);
            }
        }

        internal static int AppendPrettyTypeString(StringBuilder dest, Type type)
        {
            int numGenericTypeAlts = 0;

            Type declaringType = null;

            if (type.IsNested)
                declaringType = type.DeclaringType;

            if (declaringType != null)
            {
                // The returned count tells how many of this type's generic arguments the enclosing
                // type has already printed.
                numGenericTypeAlts = AppendPrettyTypeString(dest, declaringType);
                dest.Append(".");
            }
            else if (!string.IsNullOrEmpty(type.Namespace))
            {
                dest.Append(type.Namespace);
                dest.Append(".");
            }

            String typeName = type.Name;
            bool isGenericType = false;
            if (type.IsGenericType)
            {
                // The `n arity suffix is removed only when present, and only then is the start
                // offset below applied.
                int genericSuffix = typeName.LastIndexOf('`');
                if (genericSuffix >= 0)
                {
                    isGenericType = true;
                    typeName = typeName.Substring(0, genericSuffix);
                }

            }

            dest.Append(typeName);

            Type[] genericTypeArgs = type.GetGenericArguments();
            if (genericTypeArgs.Length > 0)
            {
                bool isGenericTypeDef = type.ContainsGenericParameters;
                dest.Append("<");
                // GetGenericArguments on a nested type also lists the outer type's arguments. If
                // Outer printed 1 argument, Inner's loop starts at index 1 and prints only its
                // own.
                int start = (isGenericType ? numGenericTypeAlts : 0);
                for (int i = start; i < genericTypeArgs.Length; i++)
                {
                    if (i > start)
                    {
                        if (isGenericTypeDef)
                            dest.Append(",");
                        else
                            dest.Append(", ");
                    }

                    // Open definitions print only separators, e.g. Dictionary<,> for two
                    // parameters.
                    if (!isGenericTypeDef)
                        AppendPrettyTypeString(dest, genericTypeArgs[i]);
                }
                dest.Append(">");

                numGenericTypeAlts = genericTypeArgs.Length;
            }

            return numGenericTypeAlts;
        }

        private static void AppendAssemblyName(StringBuilder dest, System.Reflection.Assembly assembly, bool forApi)
        {
            System.Reflection.AssemblyName assemblyName = assembly.GetName();

            if (forApi)
            {
                // This is formated like an assebly name
                dest.Append(assemblyName.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture));

                System.Version iVersion = assemblyName.Version;
                // The version is appended only when some part is nonzero. An all-zero version adds
                // nothing.
                if (iVersion.Major != 0 || iVersion.Minor != 0 || iVersion.Build != 0 || iVersion.Revision != 0)
                    dest.Append(",v" + iVersion.Major + "." + iVersion.Minor + "." + iVersion.Build + "." + iVersion.Revision);

                // Each token byte is written as two lowercase hex digits with no separators. An
                // empty token adds no comma.
                byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
                if (publicKeyToken.Length > 0)
                {
                    dest.Append(",");
                    for (int i = 0; i < publicKeyToken.Length; i++)
                        dest.Append(publicKeyToken[i].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            else
            {
                // This is formatted just like a file name
                dest.Append(assemblyName.Name);
            }
        }

        /// <summary>
        /// Generates a unique string key for the specified type.
        /// </summary>
        /// <param name="type">The type to get the key for.</param>
        /// <returns>The string key.</returns>
        internal static string GetTypeString(System.Type type)
        {
            StringBuilder sb = new StringBuilder();
            AppendTypeString(sb, type, true, true);
            return sb.ToString();
        }
        #endregion
    }
}
