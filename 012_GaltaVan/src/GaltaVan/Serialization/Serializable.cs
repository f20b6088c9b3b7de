/*
 * Converts between Type objects and type strings that carry an assembly name plus a version
 * extended with a serialization revision. GetTypeString writes "FullName, AssemblyName,
 * Version=a.b.c.d-r", taking r from a SerializableRevisionAttribute on the class.
 * GetTypeFromString splits such a string at its first two unescaped commas. It parses the version
 * part through SerializableVersion's string constructor, returns that version through an out
 * parameter, and resolves the type with Type.GetType.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using GaltaVan.Util;
using GaltaVan.Diagnostics;

namespace GaltaVan.Serialization
{
	#region SerializableVersion

	/// <summary>
	/// Utility class for serializable version numbers.
	/// </summary>
	/// <remarks>
	/// Serializable version is similar to <see cref="Version"/>, with
	/// the addition of a serialization revision number. This makes it
	/// possible to independently change how objects are serialized 
	/// without changing the assembly version. For objects with a
	/// non-zero serialization revision, the serialization revision is
	/// appended to the string representation of the version (using
	/// a '-' delimiter), see the <see cref="ToString"/> method.
	/// </remarks>
	public class SerializableVersion
	{
		#region Fields
		/// <summary>
		/// Holds major, minor, build and revision; the string parser fills build and revision with
		/// 0 when they are absent.
		/// </summary>
		private Version m_assemblyVersion;

		/// <summary>
		/// Serialization revision written after '-' in the string form; 0 means no suffix is
		/// written.
		/// </summary>
		private int m_serializableRevision;
		#endregion

		#region Constructors
		public SerializableVersion(Version assemblyVersion, int serializableRevision)
		{
			m_assemblyVersion = assemblyVersion;
			m_serializableRevision = serializableRevision;
		}

		public SerializableVersion()
			: this(new Version(), 0)
		{

		}

		public SerializableVersion(string version)
		{
			int value = 0;
			int? major = null;
			int? minor = null;
			int? build = null;
			int? revision = null;
			bool dashChar = false;

			foreach (char c in version)
			{
				if (c >= '0' && c <= '9')
					value = 10 * value + c - '0';
				else if (c == '.' || c == '-')
				{
					// Any separator after the dash is rejected, so the serialization revision must
					// end the string.
					if (dashChar)
						InvalidVersion(version);

					if (major == null)
						major = value;
					else if (minor == null)
						minor = value;
					else if (build == null)
						build = value;
					else if (revision == null)
						revision = value;
					else
						InvalidVersion(version);

					if (c == '-')
						dashChar = true;

					value = 0;
				}
				else
					InvalidVersion(version);
			}

			// The trailing number goes to the serialization revision when a dash was seen,
			// otherwise into the next free component; an empty input stores 0 as major and then
			// fails the minor check.
			if (dashChar)
				this.m_serializableRevision = value;
			else if (major == null)
				major = value;
			else if (minor == null)
				minor = value;
			else if (build == null)
				build = value;
			else if (revision == null)
				revision = value;

			if (major == null || minor == null)
				InvalidVersion(version);

			this.m_assemblyVersion = new Version(major.Value, minor.Value, build == null ? 0 : build.Value, revision == null ? 0: revision.Value);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Always throws, so the calls above act as exits even though they read as plain
		/// statements.
		/// </summary>
		private void InvalidVersion(string version)
		{
			throw new FormatException(string.Format("Invalid version string, '{0}'.", version));
		}

		public override string ToString()
		{
			// Omits the suffix for revision 0, so new SerializableVersion() prints "0.0"; the uint
			// cast prints a revision of -1 as 4294967295.
			if (this.m_serializableRevision != 0)
				return m_assemblyVersion.ToString() + "-" + (uint)m_serializableRevision;
			else
				return m_assemblyVersion.ToString();
		}
		#endregion

		#region Properties
		public Version AssemblyVersion
		{
			get { return m_assemblyVersion; }
		}

		public int SerializableRevision
		{
			get { return m_serializableRevision; }
		}

		static readonly char[] DotChar = new char[] { '.' };

		#endregion
	}

	#endregion

	#region SerializableRevisionAttribute

	/// <summary>
	/// Marks a class with the serialization revision that GetTypeString appends to the assembly
	/// version.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class SerializableRevisionAttribute : Attribute
	{
		int m_revision;

		public SerializableRevisionAttribute(int revision)
		{
			m_revision = revision;
		}

		/// <summary>
		/// Gets the serializable revision number.
		/// </summary>
		public int Revision
		{
			get { return m_revision; }
		}
	}

	#endregion

	#region SerializationManager

	public abstract class SerializationManager
	{
		const string VersionStringHeader = "Version=";

		#region Static Methods
		public static void RegisterTypeMapping(string typeString, string assemblyName, Type type)
		{
		}

		public static void RegisterTypeSubstitution(string typeSubstitute, Type type)
		{
		}

		public static void RegisterNamespaceSubstitution(string namespaceSubstitute, string namespaceName)
		{
		}

		/// <summary>
		/// Allocates the object without running any constructor, leaving every field at its default
		/// value.
		/// </summary>
		public static object CreateInstance(Type type)
		{
			return FormatterServices.GetUninitializedObject(type);
		}
		#endregion

		/// <summary>
		/// Gets the type with the specified fullTypeString (= full type name + ", " + assembly name + ", Version=" + serialization version string).
		/// </summary>
		public static Type GetTypeFromString(string fullTypeString, out SerializableVersion version)
		{
			// Indexes of the first two commas, which separate type, assembly and version; -1 while
			// not found.
			int iFirstComma = -1;
			int iSecondComma = -1;
			// Scans only until the second separator comma; a backslash skips the next character,
			// so escaped commas inside the type name are not taken as separators.
			for (int i = 0; i < fullTypeString.Length && iSecondComma < 0; i++)
			{
				char c = fullTypeString[i];
				if (c == ',')
				{
					if (iFirstComma < 0)
						iFirstComma = i;
					else
						iSecondComma = i;
				}
				else if (c == '\\')
					i++;
			}

			string typeName = fullTypeString;
			string assemblyName = "";
			string versionString = "";

			if (iFirstComma >= 0)
			{
				typeName = fullTypeString.Substring(0, iFirstComma);
				if (iSecondComma >= 0)
				{
					assemblyName = fullTypeString.Substring(iFirstComma + 1, iSecondComma - iFirstComma - 1);
					if (iSecondComma + 1 < fullTypeString.Length)
						versionString = fullTypeString.Substring(iSecondComma + 1);
				}
				else if (iFirstComma + 1 < fullTypeString.Length)
					assemblyName = fullTypeString.Substring(iFirstComma + 1);
			}

			typeName = typeName.Trim();
			assemblyName = assemblyName.Trim();
			versionString = versionString.Trim();

			// A two-part string such as "Ns.T, Version=1.0" puts the version where the assembly
			// name should be; it is moved over, leaving the assembly empty so the check below
			// rejects it.
			if (versionString.Length == 0 && assemblyName.StartsWith(VersionStringHeader, StringComparison.OrdinalIgnoreCase))
			{
				versionString = assemblyName;
				assemblyName = "";
			}

			// A third part without the Version= prefix is ignored, and the default version 0.0 is
			// returned.
			if (versionString.StartsWith(VersionStringHeader, StringComparison.OrdinalIgnoreCase))
			{
				versionString = versionString.Substring(VersionStringHeader.Length);
				try
				{
					version = new SerializableVersion(versionString);
				}
				catch (Exception ex)
				{
                    // Fatal exceptions pass through unchanged; parse failures are reported as a
                    // SerializationException naming the whole input.
                    if (ExceptionManager.IsFatalException(ex))
                        throw;

					throw new SerializationException(string.Format("Invalid type string, '{0}'", fullTypeString));
				}
			}
			else
				version = new SerializableVersion();

			if (typeName.Length == 0 || assemblyName.Length == 0)
				throw new SerializationException(string.Format("Invalid type string, '{0}'", fullTypeString));

			// Only the type and assembly names are passed, so the parsed version does not affect
			// which assembly is loaded; Type.GetType returns null when nothing matches.
			Type type = Type.GetType(typeName + ", " + assemblyName);

			if (type == null)
				throw new SerializationException(string.Format("Failed to resolve type, '{0}'", fullTypeString));

			return type;

		}

        public static string GetTypeString(Type type)
        {
            #region Argument validation
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // Open generics and generic parameters are refused with ArgumentException, and
            // constructed generic types raise NotImplementedException below.
            if (type.IsGenericTypeDefinition || type.IsGenericParameter)
            {
                throw new ArgumentException("Cannot get type string for uninstantiated generic types.");
            }

            if (type.IsGenericType || type.IsGenericTypeDefinition)
            {
                throw new NotImplementedException("Generic type not implemented.");
            }
            #endregion

            SerializableRevisionAttribute revAttrib = (SerializableRevisionAttribute)Attribute.GetCustomAttribute(type, typeof(SerializableRevisionAttribute));
            int serializableVersion = 0;
            if (revAttrib != null)
                serializableVersion = revAttrib.Revision;

            System.Reflection.AssemblyName an = type.Assembly.GetName();
            SerializableVersion version = new SerializableVersion(an.Version, serializableVersion);

            return type.FullName + ", " + an.Name + ", " + VersionStringHeader + version.ToString();
        }
	}

	#endregion
}
