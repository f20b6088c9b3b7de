/*
 * Turns a Type into text in two forms. GetTypeString builds the form ProfilerTypeSet sends to the
 * profiler for open generic types, including generic arguments and assembly identity.
 * AppendPrettyTypeString builds a C#-style display name. Both recurse through declaring types and
 * generic arguments.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Builds type names in the formats used by the profiler and for display.
	/// </summary>
	internal static class TypeNameBuilder
	{
		internal static void AppendTypeString( StringBuilder dest, Type type, bool includeGenericTypeArgs, bool includeModule )
		{
			Type declaringType = null;
			if (type.IsNested)
				declaringType = type.DeclaringType;

			if (declaringType != null)
			{
				// Declaring types are written without generic arguments or assembly. Only the
				// innermost type appends arguments, and these already include the outer type's
				// arguments.
				AppendTypeString(dest, declaringType, false, false);
				dest.Append("+");
				dest.Append(type.Name ?? "");
			}
			else if (type.Namespace?.Length > 0)
			{
				dest.Append(type.Namespace + "." + type.Name);
			}
			else
			{
				dest.Append(type.Name ?? "");
			}

			TypeInfo typeInfo = type.GetTypeInfo();
			// Types that still contain generic parameters get only their name, with no argument
			// list.
			if (includeGenericTypeArgs && !typeInfo.ContainsGenericParameters)
			{
				Type[] typeArguments = typeInfo.GenericTypeArguments;
				if (typeArguments != null && typeArguments.Length > 0)
				{
					dest.Append("[");
					for (int i = 0; i < typeArguments.Length; i++)
					{
						dest.Append("[");
						if (typeArguments[i] != null)
							AppendTypeString(dest, typeArguments[i], true, true);
						dest.Append("]");
					}
					dest.Append("]");
				}
			}

			if (includeModule)
			{
				dest.Append(",");
				AppendAssemblyName(dest, typeInfo.Assembly, true);
			}
		}

		/// <summary>
		/// Returns how many generic arguments this level printed, so that a nested generic type can
		/// skip the arguments its declaring type has already shown. Example:
		/// Outer&lt;int&gt;.Inner&lt;string&gt; has arguments [Int32, String]. The outer call
		/// returns 1, so Inner starts at index 1 and gives
		/// "Ns.Outer&lt;System.Int32&gt;.Inner&lt;System.String&gt;".
		/// </summary>
		internal static int AppendPrettyTypeString( StringBuilder dest, Type type )
		{
			if (type == null)
			{
				dest.Append("<Unknown type>");
				return 0;
			}

			int numArgsRet = 0;
			Type declaringType = null;
			if (type.IsNested)
				declaringType = type.DeclaringType?.GetTypeInfo();

			if (declaringType != null)
			{
				numArgsRet = AppendPrettyTypeString(dest, declaringType);
				dest.Append(".");
			}
			else if (type.Namespace?.Length > 0)
			{
				dest.Append(type.Namespace);
				dest.Append(".");
			}

			string typeName = type.Name ?? "";
			bool hasArity = false;
			if (type.IsGenericType)
			{
				int iLast = typeName.LastIndexOf('`');
				if (iLast >= 0)
				{
					hasArity = true;
					typeName = typeName.Substring(0, iLast);
				}
			}
			dest.Append(typeName);

			Type[] typeArguments = type.GenericTypeArguments;
			if (typeArguments != null && typeArguments.Length > 0)
			{
				// When any argument is still open, only the separators are written. Two arguments
				// therefore give "<,>".
				bool containsGenericParameters = type.ContainsGenericParameters;
				dest.Append("<");
				// The skip applies only when the name carries a backtick arity. A non-generic type
				// nested in a generic one prints the inherited arguments again.
				int firstArg = hasArity ? numArgsRet : 0;
				for (int i = firstArg; i < typeArguments.Length; i++)
				{
					if (i > firstArg)
					{
						if (containsGenericParameters)
							dest.Append(",");
						else
							dest.Append(", ");
					}

					if (!containsGenericParameters)
					{
						Type typeArgument = typeArguments[i]?.GetTypeInfo();
						if (typeArgument != null)
							AppendPrettyTypeString(dest, typeArgument);
					}
				}
				dest.Append(">");
				numArgsRet = typeArguments.Length;
			}

			return numArgsRet;
		}

		/// <summary>
		/// In API form the name is lowercased. The version is appended unless all four parts are
		/// zero, and then the public key token is written as lowercase two-digit hex per byte.
		/// </summary>
		static void AppendAssemblyName( StringBuilder dest, Assembly assembly, bool forApi )
		{
			AssemblyName assemblyName = assembly.GetName();
			if (forApi)
			{
				dest.Append(assemblyName.Name?.ToLowerInvariant() ?? "");

				Version version = assemblyName.Version;
				if (version != null)
				{
					if (version.Major != 0 || version.Minor != 0 || version.Build != 0 || version.Revision != 0)
						dest.Append(",v" + version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision);
				}

				byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
				if (publicKeyToken != null && publicKeyToken.Length > 0)
				{
					dest.Append(",");
					for (int i = 0; i < publicKeyToken.Length; i++)
						dest.Append(publicKeyToken[i].ToString("x2", CultureInfo.InvariantCulture));
				}
			}
			else
			{
				dest.Append(assemblyName.Name ?? "");
			}
		}

		internal static string GetTypeString( Type type )
		{
			StringBuilder sb = new StringBuilder();
			AppendTypeString(sb, type, true, true);
			return sb.ToString();
		}
	}
}
