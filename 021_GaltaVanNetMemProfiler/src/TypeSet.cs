using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The set of types to use for an assertions definition.
    /// </summary>
    /// <remarks>
    /// Use the various overloads of Add and Subtract to create a
    /// specific set from the universal set of all types represented
    /// by <see cref="TypeSet.All"/>, or the empty type set <see cref="TypeSet.Empty"/>.
    /// 
    /// Nested types cannot be added unless the <b>includeNestedTypes</b> flag is specified.
    /// 
    /// All created sets are immutable, and a new type can be created from another set
    /// that includes a change.
    /// </remarks>
    public class TypeSet
	{
		/// <summary>
		/// A set is a base of all types or none, plus an ordered list of add and subtract entries.
		/// Every operation copies the list into a new set, so existing sets, including All and
		/// Empty, never change.
		/// </summary>
		private TypeSet(bool includeAll)
		{
			m_includeAll = includeAll;
			// Start with an empty array, never null, so copying and iterating need no null checks.
			m_entries = new Entry[] {};
		}

		private TypeSet(TypeSet baseSet,Entry newEntry)
		{
			// Base entries first, new one last, preserving the order in which operations were
			// applied.
			m_entries = new Entry[baseSet.m_entries.Length+1];
			baseSet.m_entries.CopyTo(m_entries,0);
			m_entries[m_entries.Length-1] = newEntry;

			m_includeAll = baseSet.m_includeAll;
		}

		/// <summary>
		/// Same ordering as the single-entry constructor: base entries first, then the new ones in
		/// array order.
		/// </summary>
		private TypeSet(TypeSet baseSet,Entry[] newEntries)
		{
			m_entries = new Entry[baseSet.m_entries.Length+newEntries.Length];
			baseSet.m_entries.CopyTo(m_entries,0);
			newEntries.CopyTo(m_entries,baseSet.m_entries.Length);

			m_includeAll = baseSet.m_includeAll;
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and adds a set of types.
        /// </summary>
        /// <param name="types">The types that should be added.</param>
        /// <param name="includeSubClasses"><b>true</b> to include all sub classes of the specified types, otherwise <b>false</b>.</param>
        /// <returns>The resulting TypeSet object.</returns>
		public TypeSet Add(Type[] types,bool includeSubClasses)
		{
			// Copy
			Entry[] newEntries = new Entry[ (types != null) ? types.Length : 0];
			// A null array adds nothing and yields a new set equal to this one; a null element
			// makes Entry throw ArgumentNullException.
			for (int i=0;i<newEntries.Length;i++)
			{
				newEntries[i] = new Entry(TypeOperation.Add,types[i],includeSubClasses,false);
			}

			return new TypeSet(this,newEntries);
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and adds a set of types.
        /// </summary>
        /// <param name="types">The types that should be added.</param>
        /// <returns>The resulting TypeSet object.</returns>
        public TypeSet Add(Type[] types)
		{
			return Add(types,false);
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and adds a single type.
        /// </summary>
        /// <param name="type">The type that should be added.</param>
        /// <param name="includeSubClasses"><b>true</b> to include all sub classes of the specified type, otherwise <b>false</b>.</param>
        /// <returns>The resulting TypeSet object.</returns>
		public TypeSet Add(Type type,bool includeSubClasses)
		{
			// Duplicates are not merged; each call appends another entry.
			return new TypeSet(this,new Entry(TypeOperation.Add,type,includeSubClasses,false));
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and adds a single type.
        /// </summary>
        /// <param name="type">The type that should be added.</param>
        /// <returns>The resulting TypeSet object.</returns>
        public TypeSet Add(Type type)
		{
			return Add(type,false);
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and adds a set of types. This method can be used to add types from other
        /// assemblies that are not referenced by the current assembly.
        /// </summary>
        /// <param name="typeNames">The <see cref="Type.FullName">full type names</see> of the types that should be added.</param>
        /// <param name="includeSubClasses"><b>true</b> to include all sub classes of the specified types, otherwise <b>false</b>.</param>
        /// <returns>The resulting TypeSet object.</returns>
		public TypeSet Add(string[] typeNames,bool includeSubClasses)
		{
			// Copy
			Entry[] newEntries = new Entry[ (typeNames != null) ? typeNames.Length : 0];
			for (int i=0;i<newEntries.Length;i++)
			{
				// Names are stored as given and not resolved to a Type here, which is what lets
				// types from unreferenced assemblies be named.
				newEntries[i] = new Entry(TypeOperation.Add,typeNames[i],includeSubClasses,false);
			}

			return new TypeSet(this,newEntries);
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and adds a set of types. This method can be used to add types from other
        /// assemblies that are not referenced by the current assembly.
        /// </summary>
        /// <param name="typeNames">The <see cref="Type.FullName">full type names</see> of the types that should be added.</param>
        /// <returns>The resulting TypeSet object.</returns>
        public TypeSet Add(string[] typeNames)
		{
			return Add(typeNames,false);
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and adds a single type. This method can be used to add a type from another
        /// assembly that is not referenced by the current assembly.
        /// </summary>
        /// <param name="typeName">The <see cref="Type.FullName">full type name</see> of the type that should be added.</param>
        /// <param name="includeSubClasses"><b>true</b> to include all sub classes of the specified type, otherwise <b>false</b>.</param>
        /// <returns>The resulting TypeSet object.</returns>
        public TypeSet Add(string typeName,bool includeSubClasses)
		{
			// A null name makes Entry throw ArgumentNullException.
			return new TypeSet(this,new Entry(TypeOperation.Add,typeName,includeSubClasses,false));
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and adds a single type. This method can be used to add a type from another
        /// assembly that is not referenced by the current assembly.
        /// </summary>
        /// <param name="typeName">The <see cref="Type.FullName">full type name</see> of the type that should be added.</param>
        /// <returns>The resulting TypeSet object.</returns>
        public TypeSet Add(string typeName)
		{
			return Add(typeName,false);
		}


        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and subtracts a set of types.
        /// </summary>
        /// <param name="types">The types that should be subtracted.</param>
        /// <param name="includeSubClasses"><b>true</b> to include all sub classes of the specified types, otherwise <b>false</b>.</param>
        /// <returns>The resulting TypeSet object.</returns>
		public TypeSet Subtract(Type[] types,bool includeSubClasses)
		{
			// Copy
			Entry[] newEntries = new Entry[types.Length];
			for (int i=0;i<types.Length;i++)
			{
				newEntries[i] = new Entry(TypeOperation.Subtract,types[i],includeSubClasses,false);
			}

			return new TypeSet(this,newEntries);
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and subtracts a set of types.
        /// </summary>
        /// <param name="types">The types that should be subtracted.</param>
        /// <returns>The resulting TypeSet object.</returns>
		public TypeSet Subtract(Type[] types)
		{
			return Subtract(types,false);
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and subtracts a single type.
        /// </summary>
        /// <param name="type">The type that should be subtracted.</param>
        /// <param name="includeSubClasses"><b>true</b> to include all sub classes of the specified type, otherwise <b>false</b>.</param>
        /// <returns>The resulting TypeSet object.</returns>
		public TypeSet Subtract(Type type,bool includeSubClasses)
		{
			return new TypeSet(this,new Entry(TypeOperation.Subtract,type,includeSubClasses,false));
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and subtracts a single type.
        /// </summary>
        /// <param name="type">The type that should be subtracted.</param>
        /// <returns>The resulting TypeSet object.</returns>
        public TypeSet Subtract(Type type)
		{
			return Subtract(type,false);
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and subtracts a set of types. This method can be used to subtract types from other
        /// assemblies that are not referenced by the current assembly.
        /// </summary>
        /// <param name="typeNames">The <see cref="Type.FullName">full type names</see> of the types that should be subtracted.</param>
        /// <param name="includeSubClasses"><b>true</b> to include all sub classes of the specified types, otherwise <b>false</b>.</param>
        /// <returns>The resulting TypeSet object.</returns>
		public TypeSet Subtract(string[] typeNames,bool includeSubClasses)
		{
			// A null array is rejected here; null elements are rejected by Entry.
			if(typeNames == null)
				throw new ArgumentNullException("typeNames");

			// Copy
			Entry[] newEntries = new Entry[typeNames.Length];
			for (int i=0;i<typeNames.Length;i++)
			{
				newEntries[i] = new Entry(TypeOperation.Subtract,typeNames[i],includeSubClasses,false);
			}

			return new TypeSet(this,newEntries);
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and subtracts a set of types. This method can be used to subtract types from other
        /// assemblies that are not referenced by the current assembly.
        /// </summary>
        /// <param name="typeNames">The <see cref="Type.FullName">full type names</see> of the types that should be subtracted.</param>
        /// <returns>The resulting TypeSet object.</returns>
        public TypeSet Subtract(string[] typeNames)
		{
			return Subtract(typeNames,false);
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and subtracts a single type. This method can be used to subtract a type from another
        /// assembly that is not referenced by the current assembly.
        /// </summary>
        /// <param name="typeName">The <see cref="Type.FullName">full type name</see> of the type that should be subtracted.</param>
        /// <param name="includeSubClasses"><b>true</b> to include all sub classes of the specified type, otherwise <b>false</b>.</param>
        /// <returns>The resulting TypeSet object.</returns>
        public TypeSet Subtract(string typeName,bool includeSubClasses)
		{
			return new TypeSet(this,new Entry(TypeOperation.Subtract,typeName,includeSubClasses,false));
		}

        /// <summary>
        /// Returns a new set of types that contains all types from the current set 
        /// and subtracts a single type. This method can be used to subtract a type from another
        /// assembly that is not referenced by the current assembly.
        /// </summary>
        /// <param name="typeName">The <see cref="Type.FullName">full type name</see> of the type that should be subtracted.</param>
        /// <returns>The resulting TypeSet object.</returns>
        public TypeSet Subtract(string typeName)
		{
			return Subtract(typeName,false);
		}


		/// <summary>
		/// Represents a filter that includes all types.
		/// </summary>
		public static readonly TypeSet All = new TypeSet(true);

		/// <summary>
		/// Represents an empty filter without any types.
		/// </summary>
		public static readonly TypeSet Empty = new TypeSet(false);


		/// <summary>
		/// Gets a text description of the type set.
		/// </summary>
		/// <returns>The description.</returns>
		public string Description
		{
			get
			{
				// Example: All.Subtract(typeof(A)).Subtract(typeof(B), true) gives "All types",
				// then "\r\nExclude:\t" N.A, then "\r\n\t" N.B (+subtypes). A new header appears
				// only when the operation differs from the previous entry.
				StringBuilder sb = new StringBuilder();

				// lastOp starts as Add, so leading Add entries get no Include header:
				// Empty.Add(A).Add(B) reads N.A, "\r\n\t", N.B.
				TypeOperation lastOp = TypeOperation.Add;
				bool needNewLine = false;
				if(m_includeAll)
				{
					sb.Append("All types");
					needNewLine = true;
				}

				foreach(Entry entry in m_entries)
				{
					if(entry.m_entryType != lastOp)
					{
						if(entry.m_entryType == TypeOperation.Add)
							sb.Append("\r\nInclude:\t");
						else
							sb.Append("\r\nExclude:\t");

						// The header already opens a new line, so the first type after it needs no
						// extra break.
						needNewLine = false;
					}

					if(needNewLine)
						sb.Append("\r\n\t");
					

					if(entry.m_type != null)
					{
						// Generic types use the C#-style form; others use FullName.
						sb.Append(CreateTypeString(entry.m_type));
					}
					else
					{
						sb.Append(entry.m_typeName);
					}
					if(entry.m_includeSubClasses)
						sb.Append(" (+subtypes)");

					needNewLine = true;
					lastOp = entry.m_entryType;
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Writes every entry matching both operation and onlyNew, the header once before the first
		/// match, each later match on its own line. Returns whether anything was written so a
		/// following section can start on a new line.
		/// </summary>
		private bool AppendTypeEntries(StringBuilder sb,TypeOperation expectedOp,bool expectNew,string header,bool needNewLine)
		{
			bool firstInSection = false;
			foreach(Entry entry in m_entries)
			{
				if(entry.m_entryType == expectedOp && entry.m_onlyNew == expectNew)
				{
					// firstInSection becomes true after the first written entry; from then on each
					// entry starts a new line.
					if(needNewLine || firstInSection)
						sb.Append("\r\n");

					if(!firstInSection)
					{
						sb.Append(header);
					}

					if(entry.m_type != null)
					{
						sb.Append(CreateTypeString(entry.m_type));
					}
					else if(entry.m_typeName != null)
					{
						sb.Append(entry.m_typeName);
					}
					else
					{
						sb.Append("All types");
					}
						
					if(entry.m_includeSubClasses)
						sb.Append(" (+subtypes)");

					firstInSection = true;
				}
			}

			return firstInSection;
		}

		/// <summary>
		/// Defines whether the type set consists of a single type (without subclasses)
		/// </summary>
		public bool IsSingleType
		{
			get
			{
				// True only for a set built from Empty with exactly one Add of a single type
				// without subclasses; All-based sets and any subtraction give false.
				if(m_includeAll)
					return false;

				if(m_entries.Length != 1)
					return false;
				if(m_entries[0].m_entryType != TypeOperation.Add)
					return false;
				if(m_entries[0].m_includeSubClasses)
					return false;

				return true;
			}
		}

		/// <summary>
		/// Defines whether the set includes all types,
		/// </summary>
		internal bool IncludeAll
		{
			get
			{
				return m_includeAll;
			}
		}

		internal Entry[] GetEntries()
		{
			// Returns the internal array, not a copy; modifying it would change this set and every
			// reader sharing it.
			return m_entries;
		}

		#region Implementation

		/// <summary>
		/// Append the pretty form of the given type; not the VM form.
		/// </summary>
		/// <param name="type">Type to append the string form of.</param>
		/// <param name="dest">StringBuilder to append type's string form to.</param>
		/// <returns>The number of generic type alternatives inside the
		/// type string. This
		/// value is useful when the type name is generic, since the
		/// number of alternatives for the generic inside comes after
		/// the actual generic name.  This value is only used for generics;
		/// otherwise, it is 0.</returns>
		private static int AppendPrettyTypeString(Type type, StringBuilder dest)
		{
			// Pretty print a Type name.  This is close to the way the CLR
			// internally displays Type names in ToString().
			
			int numGenericTypeAlts = 0;

			if (type.IsNested)
			{
				Type declaring = type.DeclaringType;
				numGenericTypeAlts = AppendPrettyTypeString(declaring, dest);
				dest.Append(".");
			}
			else
			{
				// Get rid of `n suffix for generics

				String typeName = type.Name;

				// Only top-level names lose their `n suffix, so List`1 is written as List.
				int gen = typeName.LastIndexOf('`');
				if (gen >= 0)
				{
					typeName = typeName.Substring(0, gen);
				}

				dest.Append(type.Namespace + "." + typeName);
			}

			Type[] generic = type.GetGenericArguments();
			if (generic.Length > 0)
			{
				// A generic definition prints only commas, such as Dictionary<,>; a closed type
				// prints each argument recursively.
				bool isGenericTypeDef = type.IsGenericTypeDefinition;
				dest.Append("<");
				for (int i = 0; i < generic.Length; i++)
				{
					if (i > 0)
					{
						// Don't put spaces in <Type1,Type2> so that it's 
						// easier to identify in a 1-d text file
						if (isGenericTypeDef)
							dest.Append(",");
						else
							dest.Append(", ");
					}

					if (!isGenericTypeDef)
						AppendPrettyTypeString(generic[i], dest);
					
				}
				dest.Append(">");

				// Prepare for returning the number of generic tguments.
				numGenericTypeAlts = generic.Length;
			}

			return numGenericTypeAlts;
		}

		/// <summary>
		/// Generic types avoid FullName because for a closed generic it embeds assembly-qualified
		/// argument names, and it can be null when unbound parameters are involved.
		/// </summary>
		private static string CreateTypeString(Type type)
		{
			if(type.IsGenericType)
			{
				StringBuilder sb = new StringBuilder();
				AppendPrettyTypeString(type,sb);
				return sb.ToString();
			}
			else
			{
				return type.FullName;
			}
		}
        #endregion

        /// <summary>
        /// These values are passed to the native assertion functions by number; keep Add = 0 and
        /// Subtract = 1.
        /// </summary>
        internal enum TypeOperation { Add = 0, Subtract = 1 }

        /// <summary>
        /// One operation on one type, given either as a Type or by name; the constructors make
        /// exactly one of m_type and m_typeName non-null.
        /// </summary>
        internal sealed class Entry
        {
            /// <summary>
            /// m_onlyNew is false for every entry the public Add and Subtract methods create.
            /// </summary>
            internal Entry(TypeOperation entryType, Type type, bool includeSubClasses, bool onlyNew)
            {
                if (type == null)
                    throw new ArgumentNullException("type");

                this.m_entryType = entryType;
                this.m_type = type;
                this.m_includeSubClasses = includeSubClasses;
                this.m_onlyNew = onlyNew;
            }

            internal Entry(TypeOperation entryType, string typeName, bool includeSubClasses, bool onlyNew)
            {
                if (typeName == null)
                    throw new ArgumentNullException("type");

                this.m_entryType = entryType;
                this.m_typeName = typeName;
                this.m_includeSubClasses = includeSubClasses;
                this.m_onlyNew = onlyNew;
            }

            internal TypeOperation m_entryType;
            internal Type m_type;
            internal string m_typeName;
            internal bool m_includeSubClasses;
            internal bool m_onlyNew;
        }

        /// <summary>
        /// Applied first; the entries then add to or subtract from it in order.
        /// </summary>
        private bool m_includeAll;
        private Entry[] m_entries;
    }
}
