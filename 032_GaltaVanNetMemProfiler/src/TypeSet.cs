using System;
using System.Collections.Generic;
using System.Text;

using JetBrains.Annotations;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Provides methods to build a set of types. Chain method calls to build larger sets.
	/// </summary>
	public class TypeSet
	{
		/// <summary>
		/// True means the set starts from all types, and the entries then refine it.
		/// </summary>
		bool m_includeAll;
		/// <summary>
		/// Entries are kept in the order they were added. Every Add or Subtract returns a new
		/// TypeSet, so shared sets like All and Empty are never changed.
		/// </summary>
		Entry[] m_entries;
		TypeSet(bool includeAll)
		{
			m_includeAll = includeAll;
			m_entries = new Entry[0];
		}

		TypeSet(TypeSet baseSet, Entry newEntry)
		{
			// Copying the array keeps the base set immutable; each call costs O(n) in the number
			// of existing entries.
			m_entries = new Entry[baseSet.m_entries.Length + 1];
			baseSet.m_entries.CopyTo(m_entries, 0);
			m_entries[m_entries.Length - 1] = newEntry;

			m_includeAll = baseSet.m_includeAll;
		}

		TypeSet(TypeSet baseSet, Entry[] newEntries)
		{
			m_entries = new Entry[baseSet.m_entries.Length + newEntries.Length];
			baseSet.m_entries.CopyTo(m_entries, 0);
			newEntries.CopyTo(m_entries, baseSet.m_entries.Length);

			m_includeAll = baseSet.m_includeAll;
		}

		/// <summary>
		/// A predefined <see cref="TypeSet"/> to use as a starting
		/// point when building type sets. All types are included by this type set.
		/// </summary>
		public static readonly TypeSet All = new TypeSet(true);

		/// <summary>
		/// A predefined <see cref="TypeSet"/> to use as a starting
		/// point when building type sets. No types are included by this type set.
		/// </summary>
		public static readonly TypeSet Empty = new TypeSet(false);

		#region Generic add methods
		/// <summary>
		/// Creates a new TypeSet that contains a list of types.
		/// </summary>
		/// <param name="types">A list of types to add</param>
		/// <param name="includeSubClasses">If <c>true</c> all subclasses of the specified types will be included</param>
		/// <returns>A new TypeSet</returns>
		public TypeSet Add( Type[] types, bool includeSubClasses )
		{
			// A null array adds nothing but still returns a new set.
			Entry[] newEntries = new Entry[types != null ? types.Length : 0];

			// Each null element throws ArgumentNullException from the Entry constructor.
			for (int i = 0; i < newEntries.Length; i++)
				newEntries[i] = new Entry(TypeOperation.Add, types[i], includeSubClasses, false);

			return new TypeSet(this, newEntries);
		}

		/// <summary>
		/// Creates a new TypeSet that contains a list of types.
		/// </summary>
		/// <param name="types">A list of types to add</param>
		/// <remarks>The types all being directly added. If you want to include subclasses to the types use
		/// an overload and specify <code>true</code> as the second parameter.</remarks>
		/// <returns>A new TypeSet</returns>
		public TypeSet Add( Type[] types )
		{
			return this.Add(types, false);
		}

		/// <summary>
		/// Creates a new TypeSet based on this TypeSet and the specified type.
		/// </summary>
		/// <param name="type">The type to add</param>
		/// <param name="includeSubClasses">If <c>true</c> all subclasses of the specified type will be included</param>
		/// <returns>A new TypeSet</returns>
		public TypeSet Add( Type type, bool includeSubClasses )
		{
			return new TypeSet(this, new Entry(TypeOperation.Add, type, includeSubClasses, false));
		}

		/// <summary>
		/// Creates a new TypeSet type based on this TypeSet and the specified type.
		/// </summary>
		/// <param name="type">The type to add</param>
		/// <remarks>The type will be directly added. If you want to include subclasses to the type
		/// use an overload and specify <code>true</code> as the second parameter.</remarks>
		/// <returns>A new TypeSet</returns>
		public TypeSet Add( Type type )
		{
			return this.Add(type, false);
		}

		/// <summary>
		/// Creates a new TypeSet based on this TypeSet and the type names.
		/// </summary>
		/// <param name="typeNames">The type names to add</param>
		/// <param name="includeSubClasses">If <c>true</c> all subclasses of the specified types will be included</param>
		/// <returns>A new TypeSet</returns>
		public TypeSet Add( string[] typeNames, bool includeSubClasses )
		{
			Entry[] newEntries = new Entry[typeNames != null ? typeNames.Length : 0];

			for (int i = 0; i < newEntries.Length; i++)
				newEntries[i] = new Entry(TypeOperation.Add, typeNames[i], includeSubClasses, false);

			return new TypeSet(this, newEntries);
		}

		/// <summary>
		/// Creates a new TypeSet based on this TypeSet and the type names.
		/// </summary>
		/// <param name="typeNames">The type names to add</param>
		/// <remarks>The types all being directly added. If you want to include subclasses to the types use
		/// an overload and specify <code>true</code> as the second parameter.</remarks>
		/// <returns>A new TypeSet</returns>
		public TypeSet Add( string[] typeNames )
		{
			return this.Add(typeNames, false);
		}

		/// <summary>
		/// Creates a new TypeSet based on this TypeSet and the type name.
		/// </summary>
		/// <param name="typeName">The name of the type to add (can not be <code>null</code>).</param>
		/// <param name="includeSubClasses">If <c>true</c> all subclasses of the specified type will be included</param>
		/// <returns>A new TypeSet</returns>
		public TypeSet Add( string typeName, bool includeSubClasses )
		{
			return new TypeSet(this, new Entry(TypeOperation.Add, typeName, includeSubClasses, false));
		}

		/// <summary>
		/// Creates a new TypeSet type based on this TypeSet and the specified type.
		/// </summary>
		/// <param name="typeName">The name of the type to add (can not be <code>null</code>).</param>
		/// <remarks>The type will be directly added. If you want to include subclasses to the type
		/// use an overload and specify <code>true</code> as the second parameter.</remarks>
		/// <returns>A new TypeSet</returns>
		public TypeSet Add( string typeName )
		{
			return this.Add(typeName, false);
		}

		/// <summary>
		/// Creates a new TypeSet based on this TypeSet and the namespaces.
		/// </summary>
		/// <param name="namespaces">The namespaces to add</param>
		/// <param name="includeSubClasses">If <c>true</c> all subclasses of the specified namespaces will be included</param>
		/// <returns>A new TypeSet</returns>
		public TypeSet AddNamespaces(ICollection<string> namespaces, bool includeSubClasses)
		{
			if(namespaces != null)
			{
				List<Entry> entryList = new List<Entry>();
				foreach (string namespaceName in namespaces )
				{
					// Null and empty names are skipped silently. If nothing is left, the same
					// instance is returned unchanged.
					if (!String.IsNullOrEmpty(namespaceName))
						entryList.Add(new Entry(TypeOperation.AddNamespace, namespaceName, includeSubClasses, false));
				}

				if (entryList.Count > 0)
					return new TypeSet(this, entryList.ToArray());
			}

			return this;
		}

		public TypeSet AddNamespaces(ICollection<string> namespaces)
		{
			return this.AddNamespaces(namespaces, false);
		}

		public TypeSet AddNamespace(string namespaceName, bool includeSubClasses)
		{
			// A null name throws, unlike AddNamespaces, which skips nulls.
			return new TypeSet(this, new Entry(TypeOperation.AddNamespace, namespaceName, includeSubClasses, false));
		}

		public TypeSet AddNamespace(string namespaceName)
		{
			return this.AddNamespace(namespaceName, false);
		}
		#endregion

		#region Generic remove methods

		/// <summary>
		/// Creates a new TypeSet type based on this TypeSet and the specified types.
		/// </summary>
		/// <param name="types">The types to remove from the type set.</param>
		/// <param name="includeSubClasses">If <c>true</c> all subclasses of the specified namespaces will be included</param>
		/// <returns>A new TypeSet</returns>
		public TypeSet Subtract( Type[] types, bool includeSubClasses )
		{
			// A null array throws NullReferenceException here, unlike the Add overload, which
			// accepts null.
			Entry[] newEntries = new Entry[types.Length];

			for (int i = 0; i < types.Length; i++)
				newEntries[i] = new Entry(TypeOperation.Subtract, types[i], includeSubClasses, false);

			return new TypeSet(this, newEntries);
		}

		public TypeSet Subtract( Type[] types )
		{
			return this.Subtract(types, false);
		}

		/// <summary>
		/// Creates a new TypeSet type based on this TypeSet and the specified type.
		/// </summary>
		/// <param name="type">The type to remove.</param>
		/// <param name="includeSubClasses">If <c>true</c> all subclasses of the specified namespaces will be included</param>
		/// <returns>A new TypeSet</returns>
		public TypeSet Subtract( Type type, bool includeSubClasses )
		{
			return new TypeSet(this, new Entry(TypeOperation.Subtract, type, includeSubClasses, false));
		}

		public TypeSet Subtract( Type type )
		{
			return this.Subtract(type, false);
		}

		/// <summary>
		/// Creates a new TypeSet type based on this TypeSet and the specified types.
		/// </summary>
		/// <param name="typeNames">The names of the types to remove.</param>
		/// <param name="includeSubClasses">If <c>true</c> all subclasses of the specified namespaces will be included</param>
		/// <returns>A new TypeSet</returns>
		public TypeSet Subtract( string[] typeNames, bool includeSubClasses )
		{
			// Explicit null check, unlike the Type[] overload.
			if (typeNames == null)
				throw new ArgumentNullException("typeNames");

			Entry[] newEntries = new Entry[typeNames.Length];

			for (int i = 0; i < typeNames.Length; i++)
				newEntries[i] = new Entry(TypeOperation.Subtract, typeNames[i], includeSubClasses, false);

			return new TypeSet(this, newEntries);
		}

		public TypeSet Subtract( string[] typeNames )
		{
			return this.Subtract(typeNames, false);
		}

		/// <summary>
		/// Creates a new TypeSet type based on this TypeSet and the specified type.
		/// </summary>
		/// <param name="typeName">The name of the type to remove.</param>
		/// <param name="includeSubClasses">If <c>true</c> all subclasses of the specified namespaces will be included</param>
		/// <returns>A new TypeSet</returns>
		public TypeSet Subtract( string typeName, bool includeSubClasses )
		{
			return new TypeSet(this, new Entry(TypeOperation.Subtract, typeName, includeSubClasses, false));
		}

		public TypeSet Subtract( string typeName )
		{
			return this.Subtract(typeName, false);
		}

		/// <summary>
		/// Creates a new TypeSet type based on this TypeSet and the specified namespaces.
		/// </summary>
		/// <param name="namespaces">The namespaces to remove.</param>
		/// <param name="includeSubClasses">If <c>true</c> all subclasses of the specified namespaces will be included</param>
		/// <returns>A new TypeSet</returns>
		public TypeSet SubtractNamespaces(ICollection<string> namespaces, bool includeSubClasses)
		{
			if(namespaces != null)
			{
				List<Entry> entryList = new List<Entry>();
				foreach (string namespaceName in namespaces )
				{
					if (!String.IsNullOrEmpty(namespaceName))
						entryList.Add(new Entry(TypeOperation.SubtractNamespace, namespaceName, includeSubClasses, false));
				}

				if (entryList.Count > 0)
					return new TypeSet(this, entryList.ToArray());
			}

			return this;
		}

		public TypeSet SubtractNamespaces(ICollection<string> namespaces)
		{
			return this.SubtractNamespaces(namespaces, false);
		}

		public TypeSet SubtractNamespace(string namespaceName, bool includeSubClasses)
		{
			return new TypeSet(this, new Entry(TypeOperation.SubtractNamespace, namespaceName, includeSubClasses, false));
		}

		public TypeSet SubtractNamespace(string namespaceName)
		{
			return this.SubtractNamespace(namespaceName, false);
		}
		#endregion

		/// <summary>
		/// Gets a detailed description of this type set, enumerating which types and namespaces
		/// have been added.
		/// </summary>
		public string Description
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				// Starts as Add, so a leading Add entry gets no "Include:" header and is written
				// straight after "All types".
				TypeOperation currType = TypeOperation.Add;
				bool needNewLine = false;
				if (m_includeAll)
				{
					sb.Append("All types");
					needNewLine = true;
				}

				foreach (Entry entry in m_entries)
				{
					// A new Include or Exclude header is written only when the operation kind
					// changes between add and subtract kinds.
					if (entry.m_entryType != currType)
					{
						if (entry.m_entryType == TypeOperation.Add || entry.m_entryType == TypeOperation.AddNamespace)
							sb.Append("\r\nInclude:\t");
						else
							sb.Append("\r\nExclude:\t");

						needNewLine = false;
					}

					if (needNewLine)
						sb.Append("\r\n\t");

					if (entry.m_type != null)
						sb.Append(CreateTypeString(entry.m_type));
					else
						sb.Append(entry.m_typeName);

					if (entry.m_includeSubClasses)
						sb.Append(" (+subtypes)");

					needNewLine = true;
					currType = entry.m_entryType;
				}

				return sb.ToString();
			}
		}

		bool AppendTypeEntries(StringBuilder sb, TypeOperation expectedOp, bool expectNew, string header, bool needNewLine)
		{
			bool hasAppendedHeader = false;
			foreach (Entry entry in m_entries)
			{
				// Matches only entries with the given operation and m_onlyNew flag; the return
				// value tells whether anything was written.
				if (entry.m_entryType == expectedOp && entry.m_onlyNew == expectNew)
				{
					if (needNewLine || hasAppendedHeader)
						sb.Append("\r\n");

					if (!hasAppendedHeader)
						sb.Append(header);

					if (entry.m_type != null)
						sb.Append(CreateTypeString(entry.m_type));
					else if (entry.m_typeName != null)
						sb.Append(entry.m_typeName);
					else
						sb.Append("All types");

					if (entry.m_includeSubClasses)
						sb.Append(" (+subtypes)");

					hasAppendedHeader = true;
				}
			}

			return hasAppendedHeader;
		}

		public bool IsSingleType
		{
			get
			{
				// Exactly one direct Add of a type or type name, with no subtypes and without All.
				return (!this.IncludeAll && m_entries.Length == 1
					&& (m_entries[0].m_entryType == TypeOperation.Add)
					&& (!m_entries[0].m_includeSubClasses));
			}
		}

		internal bool IncludeAll
		{
			get
			{
				return m_includeAll;
			}
		}

		internal enum TypeOperation
		{
			/// <summary>
			/// These values are passed to native code as the operation code, so the order must not
			/// change.
			/// </summary>
			Add,
			Subtract,
			AddNamespace,
			SubtractNamespace
		}

		internal Entry[] GetEntries()
		{ return m_entries; }

		/// <summary>
		/// Holds either a Type or a name, never both; m_type is null exactly for name entries.
		/// </summary>
		internal sealed class Entry
		{
			internal TypeOperation m_entryType;
			internal Type m_type;
			internal string m_typeName;
			internal bool m_includeSubClasses;
			internal bool m_onlyNew;

			internal Entry(TypeOperation entryType, Type type, bool includeSubClasses, bool onlyNew)
			{
				if (type == null)
					throw new ArgumentNullException("type");

				m_entryType = entryType;
				m_type = type;
				m_includeSubClasses = includeSubClasses;
				m_onlyNew = onlyNew;
			}

			internal Entry(TypeOperation entryType, string typeName, bool includeSubClasses, bool onlyNew)
			{
				// The parameter name reported in the exception is "type", not "typeName".
				if (typeName == null)
					throw new ArgumentNullException("type");

				m_entryType = entryType;
				m_typeName = typeName;
				m_includeSubClasses = includeSubClasses;
				m_onlyNew = onlyNew;
			}
		}

		private static int AppendPrettyTypeString(Type type, StringBuilder dest)
		{
			int numArgsRet = 0;
			Type declaringType = type.IsNested ? type.DeclaringType : null;
			if (declaringType != null)
			{
				numArgsRet = AppendPrettyTypeString(declaringType, dest);
				dest.Append(".");
			}
			else
			{
				// Only top-level types have their "`N" suffix removed; nested type names keep it.
				string typeName = type.Name;
				int iLast = typeName.LastIndexOf('`');
				if (iLast >= 0)
				{
					typeName = typeName.Substring(0, iLast);
				}
				dest.Append(type.Namespace + "." + typeName);
			}
			// For nested types all generic arguments are repeated, including the outer type's.
			Type[] typeArguments = type.GetGenericArguments();
			if ((typeArguments != null) && (typeArguments.Length > 0))
			{
				bool isGenericTypeDefinition = type.IsGenericTypeDefinition;
				dest.Append("<");
				for (int i = 0; i < typeArguments.Length; ++i)
				{
					if (i > 0)
					{
						if (isGenericTypeDefinition)
						{
							dest.Append(',');
						}
						else
						{
							dest.Append(", ");
						}
					}
					if (!isGenericTypeDefinition)
					{
						if (typeArguments[i] != null)
						{
							AppendPrettyTypeString(typeArguments[i], dest);
						}
					}
				}
				dest.Append(">");
				numArgsRet = typeArguments.Length;
			}
			return numArgsRet;
		}

		/// <summary>
		/// Generic types use the pretty form; other types use FullName, or an empty string when
		/// FullName is null.
		/// </summary>
		static string CreateTypeString(Type type)
		{
			if (type.IsGenericType)
			{
				StringBuilder nameBuilder = new StringBuilder();
				// type name includes generic.  arguments recursively
				AppendPrettyTypeString(type, nameBuilder);
				return nameBuilder.ToString();
			}
			else
				return type.FullName ?? "";
		}
	}
}
