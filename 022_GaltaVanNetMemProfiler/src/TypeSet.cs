using System;
using System.Collections.Generic;
using System.Text;

namespace GaltaVan.NetMemProfiler {
    /// <summary>
    /// <para> Represents a set of types that can be used when performing assertions.</para>
    /// <para>
    /// A <see cref="TypeSet"/> instance is immutable and every method that changes the set therefore returns
    ///   a new instance.  Code will typically call the <see cref="Add(Type)">Add</see> or <see cref="Subtract(Type)">Subtract</see> methods to
    ///   specify changes from the <see cref="Empty"/> or <see cref="All"/> instances. For example: 
    /// <code>
    ///   // Create a type set containing the System.String type 
    ///   TypeSet typeSet = TypeSet.Empty.Add(typeof(String)); 
    ///   // Create a type containing all types, but System.String and those derived from it
    ///   TypeSet subTypeset = TypeSet.All.Subtract(typeof(String), false); // false to not include
    ///   subtypes (excluding string only)
    /// </code> </para>
    /// </summary> 
    public class TypeSet {
        /// <summary>
        /// True for sets derived from All: entries then act as changes to "everything" rather than
        /// to nothing.
        /// </summary>
        bool m_includeAll;
        Entry[] m_entries;

        /// <summary>
        /// Every instance is immutable. Entries are only ever copied into new arrays, so the shared
        /// All and Empty sets are never changed.
        /// </summary>
        private TypeSet(bool includeAll) {
            m_includeAll = includeAll;
            m_entries = new Entry[0];
        }

        private TypeSet(TypeSet baseSet, Entry newEntry) {
            // Copy-on-add: the base array is copied, not shared, so deriving many sets from one
            // base leaves that base unchanged. Each Add costs O(n) in the current entry count.
            m_entries = new Entry[baseSet.m_entries.Length + 1];
            baseSet.m_entries.CopyTo(m_entries, 0);
            m_entries[m_entries.Length - 1] = newEntry;
            m_includeAll = baseSet.m_includeAll;
        }

        private TypeSet(TypeSet baseSet, Entry[] newEntries) {
            m_entries = new Entry[baseSet.m_entries.Length + newEntries.Length];
            baseSet.m_entries.CopyTo(m_entries, 0);
            // New entries go after the existing ones, preserving the order in which operations
            // were applied.
            newEntries.CopyTo(m_entries, baseSet.m_entries.Length);
            m_includeAll = baseSet.m_includeAll;
        }

        /// <summary>
        /// Adds a selection of types to this set.
        /// </summary>
        /// <param name="types">The types to add.</param>
        /// <param name="includeSubClasses">Specifies if sub classes of the supplied type should also be included in the set.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>types</i> is <c>null</c>.</exception>
        public TypeSet Add(Type[] types, bool includeSubClasses) {
            // A null array adds nothing and returns an equal-content copy, unlike
            // Subtract(Type[]), which dereferences types directly.
            Entry[] newEntries = new Entry[types != null ? types.Length : 0];

            for (int i = 0; i < newEntries.Length; i++) {
                // A null element in types makes Entry throw ArgumentNullException.
                newEntries[i] = new Entry(TypeOperation.Add, types[i], includeSubClasses, false);
            }

            return new TypeSet(this, newEntries);
        }

        /// <summary>
        /// Adds a selection of types to this set.
        /// </summary>
        /// <param name="types">The types to add.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>types</i> is <c>null</c>.</exception>
        public TypeSet Add(Type[] types) {
            return Add(types, false);
        }

        /// <summary>
        /// Adds a type to this set.
        /// </summary>
        /// <param name="type">The type to add.</param>
        /// <param name="includeSubClasses">Specifies if sub classes of the supplied type should also be included in the set.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>type</i> is <c>null</c>.</exception>
        public TypeSet Add(Type type, bool includeSubClasses) {
            return new TypeSet(this, new Entry(TypeOperation.Add, type, includeSubClasses, false));
        }

        /// <summary>
        /// Adds a type to this set.
        /// </summary>
        /// <param name="type">The type to add.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>type</i> is <c>null</c>.</exception>
        public TypeSet Add(Type type) {
            return Add(type, false);
        }

        /// <summary>
        /// Adds a selection of types to this set. The types must be specified by their <see
        /// cref="Type.AssemblyQualifiedName">assembly qualified names</see>.
        /// </summary>
        /// <param name="typeNames">A selection of type names in the format returned by <see cref="Type.AssemblyQualifiedName"/>.</param>
        /// <param name="includeSubClasses">Specifies if sub classes of the specified types should also be included in the set.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>typeNames</i> is <c>null</c>.</exception>
        /// <example> The following example creates a type set containing the System.String type, and then another type
        ///   set based on that.<code>
        /// 	  TypeSet typeSet = TypeSet.Empty.Add(new string[] {typeof(System.String).AssemblyQualifiedName}, false);
        /// 	  TypeSet derivedTypeset = typeSet.Add( "System.Object", true );
        /// 	  </code></example>
        public TypeSet Add(string[] typeNames, bool includeSubClasses) {
            Entry[] newEntries = new Entry[typeNames != null ? typeNames.Length : 0];

            for (int i = 0; i < newEntries.Length; i++) {
                newEntries[i] = new Entry(TypeOperation.Add, typeNames[i], includeSubClasses, false);
            }

            return new TypeSet(this, newEntries);
        }

        /// <summary>
        /// Adds a selection of types to this set. The types must be specified by their <see
        /// cref="Type.AssemblyQualifiedName">assembly qualified names</see>.
        /// </summary>
        /// <param name="typeNames">A selection of type names in the format returned by <see cref="Type.AssemblyQualifiedName"/>.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>typeNames</i> is <c>null</c>.</exception>
        /// <example> The following example creates a type set containing the System.String type.<code>
        /// 	  TypeSet typeSet = TypeSet.Empty.Add(new string[] {typeof(System.String).AssemblyQualifiedName});
        /// 	  </code></example>
        public TypeSet Add(string[] typeNames) {
            return Add(typeNames, false);
        }

        /// <summary>
        /// Adds a type to this set. The type must be specified by its <see
        /// cref="Type.AssemblyQualifiedName">assembly qualified name</see>.
        /// </summary>
        /// <param name="typeName">A type name in the format returned by <see cref="Type.AssemblyQualifiedName"/>.</param>
        /// <param name="includeSubClasses">Specifies if sub classes of the specified type should also be included in the set.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>typeName</i> is <c>null</c>.</exception>
        /// <example> The following example creates a type set containing the System.String type, and then another type
        ///   set based on that.<code>
        /// 	  TypeSet typeSet = TypeSet.Empty.Add(typeof(String).AssemblyQualifiedName, false);
        /// 	  TypeSet derivedTypeset = typeSet.Add( "System.Object", true );
        /// 	  </code></example>
        public TypeSet Add(string typeName, bool includeSubClasses) {
            return new TypeSet(this, new Entry(TypeOperation.Add, typeName, includeSubClasses, false));
        }

        /// <summary>
        /// Adds a type to this set. The type must be specified by its <see
        /// cref="Type.AssemblyQualifiedName">assembly qualified name</see>.
        /// </summary>
        /// <param name="typeName">A type name in the format returned by <see cref="Type.AssemblyQualifiedName"/>.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>typeName</i> is <c>null</c>.</exception>
        /// <example> The following example creates a type set containing the System.String type, and then another type
        ///   set based on that.<code>
        /// 	  TypeSet typeSet = TypeSet.Empty.Add(typeof(String).AssemblyQualifiedName);
        /// 	  </code></example>
        public TypeSet Add(string typeName) {
            return Add(typeName, false);
        }

        /// <summary>
        /// Subtracts a selection of types from this set, also including any sub classes of those types.
        /// </summary>
        /// <param name="types">The types to subtract.</param>
        /// <param name="includeSubClasses">Specifies if sub classes of the subtracted types also should also be excluded in the set.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>types</i> is <c>null</c>.</exception>
        public TypeSet Subtract(Type[] types, bool includeSubClasses) {
            // A null array throws NullReferenceException here rather than ArgumentNullException.
            Entry[] newEntries = new Entry[types.Length];

            for (int i = 0; i < types.Length; i++) {
                newEntries[i] = new Entry(TypeOperation.Subtract, types[i], includeSubClasses, false);
            }

            return new TypeSet(this, newEntries);
        }

        /// <summary>
        /// Subtracts a selection of types from this set.
        /// </summary>
        /// <param name="types">The types to subtract.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>types</i> is <c>null</c>.</exception>
        public TypeSet Subtract(Type[] types) {
            return Subtract(types, false);
        }

        /// <summary>
        /// Subtracts a type from this set, also including any sub classes.
        /// </summary>
        /// <param name="type">The type to subtract.</param>
        /// <param name="includeSubClasses">Specifies if sub classes of the subtracted type should also be excluded in the set.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>type</i> is <c>null</c>.</exception>
        public TypeSet Subtract(Type type, bool includeSubClasses) {
            return new TypeSet(this, new Entry(TypeOperation.Subtract, type, includeSubClasses, false));
        }

        /// <summary>
        /// Subtracts a type from this set.
        /// </summary>
        /// <param name="type">The type to subtract.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>type</i> is <c>null</c>.</exception>
        public TypeSet Subtract(Type type) {
            return Subtract(type, false);
        }

        /// <summary>
        /// Subtracts a selection of types from this set. The types must be specified by their <see
        /// cref="Type.AssemblyQualifiedName">assembly qualified names</see>, and sub classes to the specified
        /// types are included.
        /// </summary>
        /// <param name="typeNames">A selection of type names in the format returned by <see cref="Type.AssemblyQualifiedName"/>.</param>
        /// <param name="includeSubClasses">Specifies if sub classes of the subtracted types should also be excluded in the set.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>typeNames</i> is <c>null</c>.</exception>
        public TypeSet Subtract(string[] typeNames, bool includeSubClasses) {
            // Explicit check so a null array gives ArgumentNullException; a null element still
            // throws from Entry.
            if (typeNames == null) {
                throw new ArgumentNullException("typeNames");
            }

            Entry[] newEntries = new Entry[typeNames.Length];

            for (int i = 0; i < typeNames.Length; i++) {
                newEntries[i] = new Entry(TypeOperation.Subtract, typeNames[i], includeSubClasses, false);
            }

            return new TypeSet(this, newEntries);
        }

        /// <summary>
        /// Subtracts a selection of types from this set. The types must be specified by their <see
        /// cref="Type.AssemblyQualifiedName">assembly qualified names</see>.
        /// </summary>
        /// <param name="typeNames">A selection of type names in the format returned by <see cref="Type.AssemblyQualifiedName"/>.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>typeNames</i> is <c>null</c>.</exception>
        public TypeSet Subtract(string[] typeNames) {
            return Subtract(typeNames, false);
        }

        /// <summary>
        /// Subtracts a type from this set. The type must be specified by its <see
        /// cref="Type.AssemblyQualifiedName">assembly qualified name</see>, and sub classes to the specified
        /// types are included.
        /// </summary>
        /// <param name="typeName">A type name in the format returned by <see cref="Type.AssemblyQualifiedName"/>.</param>
        /// <param name="includeSubClasses">Specifies if sub classes of the subtracted type should also be excluded in the set.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>typeNames</i> is <c>null</c>.</exception>
        public TypeSet Subtract(string typeName, bool includeSubClasses) {
            return new TypeSet(this, new Entry(TypeOperation.Subtract, typeName, includeSubClasses, false));
        }

        /// <summary>
        /// Subtracts a type from this set. The type must be specified by its <see
        /// cref="Type.AssemblyQualifiedName">assembly qualified name</see>, and sub classes to the specified
        /// types are included.
        /// </summary>
        /// <param name="typeName">A type name in the format returned by <see cref="Type.AssemblyQualifiedName"/>.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        /// <exception cref="ArgumentNullException"><i>typeNames</i> is <c>null</c>.</exception>
        public TypeSet Subtract(string typeName) {
            return Subtract(typeName, false);
        }

        /// <summary>
        /// Adds a selection of types to this set. The namespaces must be specified by their full names.
        /// </summary>
        /// <param name="names">A selection of namespaces, full names.</param>
        /// <param name="includeSubClasses">Specifies if sub classes of the specified types should also be included in the set.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        public TypeSet AddNamespaces(ICollection<string> names, bool includeSubClasses) {
            // Null or empty names are skipped, and if nothing remains the same instance is
            // returned instead of a copy.
            if (names != null) {
                List<Entry> newEntries = new List<Entry>();

                foreach (string name in names) {
                    if (!string.IsNullOrEmpty(name)) {
                        newEntries.Add(new Entry(TypeOperation.AddNamespace, name, includeSubClasses, false));
                    }
                }

                if (newEntries.Count > 0) {
                    return new TypeSet(this, newEntries.ToArray());
                }
            }

            return this;
        }

        /// <summary>
        /// Adds a selection of types to this set. The types must be specified by their <see
        /// cref="Type.AssemblyQualifiedName">assembly qualified names</see>.
        /// </summary>
        /// <param name="names">A selection of namespaces, full names.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        public TypeSet AddNamespaces(ICollection<string> names) {
            return AddNamespaces(names, false);
        }

        /// <summary>
        /// Adds a selection of types to this set. The types must be specified by their full names (that is namespace+"."+name).
        /// </summary>
        /// <param name="name">The full name of the namespace, that is namespace+"."+name.</param>
        /// <param name="includeSubClasses">Specifies if sub classes of the specified types should also be included in the set.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified namespace.</returns>
        public TypeSet AddNamespace(string name, bool includeSubClasses) {
            // Unlike AddNamespaces, an empty name is not filtered here; only null throws, from
            // Entry.
            return new TypeSet(this, new Entry(TypeOperation.AddNamespace, name, includeSubClasses, false));
        }

        /// <summary>
        /// Adds a selection of types to this set. The types must be specified by their full names (that is namespace+"."+name).
        /// </summary>
        /// <param name="name">The full name of the namespace, that is namespace+"."+name.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified namespace.</returns>
        public TypeSet AddNamespace(string name) {
            return AddNamespace(name, false);
        }

        /// <summary>
        /// Subtracts a selection of types from this set. The namespaces must be specified by their full names.
        /// </summary>
        /// <param name="names">A selection of namespaces, full names.</param>
        /// <param name="includeSubClasses">Specifies if sub classes of the supplied type should also be included in the set.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        public TypeSet SubtractNamespaces(ICollection<string> names, bool includeSubClasses) {
            // Same filtering as AddNamespaces: null collection or only blank names return this set
            // unchanged.
            if (names != null) {
                List<Entry> newEntries = new List<Entry>();

                foreach (string name in names) {
                    if (!string.IsNullOrEmpty(name)) {
                        newEntries.Add(new Entry(TypeOperation.SubtractNamespace, name, includeSubClasses, false));
                    }
                }

                if (newEntries.Count > 0) {
                    return new TypeSet(this, newEntries.ToArray());
                }
            }

            return this;
        }

        /// <summary>
        /// Subtracts a selection of namespaces from this set, including sub classes.
        /// </summary>
        /// <param name="name">A selection of namespaces, full names.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified namespaces.</returns>
        public TypeSet SubtractNamespaces(ICollection<string> names) {
            return SubtractNamespaces(names, false);
        }

        /// <summary>
        /// Subtracts a namespace from this set. The types must be specified by their full names (that is namespace+"."+name).
        /// </summary>
        /// <param name="name">The full name of the namespace, that is namespace+"."+name.</param>
        /// <param name="includeSubClasses">Specifies if sub classes of the supplied type should also be included in the set.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified types.</returns>
        public TypeSet SubtractNamespace(string name, bool includeSubClasses) {
            return new TypeSet(this, new Entry(TypeOperation.SubtractNamespace, name, includeSubClasses, false));
        }


        /// <summary>
        /// Subtracts a namespace from this set, including sub classes. The types must be specified by their full names (that is namespace+"."+name).
        /// </summary>
        /// <param name="name">The full name of the namespace, that is namespace+"."+name.</param>
        /// <returns>A new <see cref="TypeSet"/> instance containing the specified namespace.</returns>
        public TypeSet SubtractNamespace(string name) {
            return SubtractNamespace(name, false);
        }

        /// <summary>
        /// A description of the set, suitable for display to the user.
        /// </summary>
        public string Description {
            get {
                StringBuilder sb = new StringBuilder();

                // Starts as Add, so leading Add entries get no "Include:" header. For example,
                // Empty.Add(A).Subtract(B) gives "A\r\nExclude:\tB".
                TypeOperation lastOp = TypeOperation.Add;
                bool lastIsAll = false;

                if (m_includeAll) {
                    sb.Append("All types");
                    lastIsAll = true;
                }

                foreach (Entry entry in m_entries) {
                    // The header is written only when the operation changes, so consecutive
                    // entries of one kind share it. Namespace operations count as changes and, not
                    // being Add, are labelled "Exclude:".
                    if (entry.m_entryType != lastOp) {
                        if (entry.m_entryType == TypeOperation.Add) {
                            sb.Append("\r\nInclude:\t");
                        } else {
                            sb.Append("\r\nExclude:\t");
                        }

                        lastIsAll = false;
                    }

                    // Set after any header or entry, so each further entry of the same kind goes
                    // on a new tab-indented line.
                    if (lastIsAll) {
                        sb.Append("\r\n\t");
                    }
                    if (entry.m_type != null) {
                        sb.Append(CreateTypeString(entry.m_type));
                    } else {
                        sb.Append(entry.m_typeName);
                    }

                    if (entry.m_includeSubClasses) {
                        sb.Append(" (+subtypes)");
                    }

                    lastIsAll = true;
                    lastOp = entry.m_entryType;
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Appends the entries matching one operation and one onlyNew flag under a header, and
        /// returns whether any were written. The first match writes a newline only if needNewLine
        /// is set, and every later match writes one before it.
        /// </summary>
        private bool AppendTypeEntries(StringBuilder sb, TypeOperation expectedOp,
            bool expectNew, string header, bool needNewLine) {
            bool firstEntry = false;

            foreach (Entry entry in m_entries) {
                if (entry.m_entryType == expectedOp && entry.m_onlyNew == expectNew) {
                    // Non-short-circuit '|' is harmless here since both operands are plain bools.
                    if (needNewLine | firstEntry) {
                        sb.Append("\r\n");
                    }
                    if (!firstEntry) {
                        sb.Append(header);
                    }

                    // An entry with neither a type nor a name prints "All types".
                    if (entry.m_type != null)

                        sb.Append(CreateTypeString(entry.m_type));
                    else if (entry.m_typeName != null)
                        sb.Append(entry.m_typeName);
                    else
                        sb.Append("All types");

                    if (entry.m_includeSubClasses) {
                        sb.Append(" (+subtypes)");
                    }

                    firstEntry = true;
                }
            }

            return firstEntry;
        }

        #region Static stuff

        /// <summary>
        /// A collection of all types.
        /// </summary>
        public static readonly TypeSet All = new TypeSet(true);

        /// <summary>
        /// An empty collection of types.
        /// </summary>
        public static readonly TypeSet Empty = new TypeSet(false);

        internal enum TypeOperation {
            Add,
            Subtract,
            AddNamespace,
            SubtractNamespace
        }

        internal sealed class Entry {
            internal TypeOperation m_entryType;
            internal Type m_type;
            internal string m_typeName;
            internal bool m_includeSubClasses;
            internal bool m_onlyNew;

            internal Entry(TypeOperation entryType, Type type, bool includeSubClasses, bool onlyNew) {
                // Exactly one of m_type and m_typeName is set per entry, and the null checks keep
                // that one non-null; consumers test m_type first.
                if (type == null) {
                    throw new ArgumentNullException("type");
                }

                this.m_entryType = entryType;
                this.m_type = type;
                this.m_includeSubClasses = includeSubClasses;
                this.m_onlyNew = onlyNew;
            }

            internal Entry(TypeOperation entryType, string typeName,
                bool includeSubClasses, bool onlyNew) {
                if (typeName == null) {
                    // The parameter name reported is "type" even for this string overload.
                    throw new ArgumentNullException("type");
                }

                this.m_entryType = entryType;
                this.m_typeName = typeName;
                this.m_includeSubClasses = includeSubClasses;
                this.m_onlyNew = onlyNew;
            }
        }

        /// <summary>
        /// True only for a set made from Empty plus exactly one Add of a type or name without
        /// subclasses; namespace adds do not count.
        /// </summary>
        public bool IsSingleType {
            get {
                return !m_includeAll && m_entries.Length == 1 &&
                    m_entries[0].m_entryType == TypeOperation.Add &&
                    !m_entries[0].m_includeSubClasses;
            }
        }

        internal bool IncludeAll {
            get {
                return m_includeAll;
            }
        }

        /// <summary>
        /// Returns the internal array itself, so callers must not modify it or the set stops being
        /// immutable.
        /// </summary>
        internal Entry[] GetEntries() {
            return m_entries;
        }


        /// <summary>
        /// Display-only name: the arity suffix after '`' is stripped and arguments are shown in
        /// angle brackets, e.g. List`1 of Int32 becomes
        /// System.Collections.Generic.List&lt;System.Int32&gt;.
        /// </summary>
        private static int AppendPrettyTypeString(Type type, StringBuilder dest) {
            int parentArguments = 0;

            // Nested types print as Outer.Inner, with the outer type written first by recursion.
            if (type.IsNested) {
                Type parent = type.DeclaringType;
                parentArguments = AppendPrettyTypeString(parent, dest);
                dest.Append(".");
            } else {
                string typeName = type.Name;
                int i = typeName.LastIndexOf('`');
                if (i >= 0) {
                    typeName = typeName.Substring(0, i);
                }
                dest.Append(type.Namespace + "." + typeName);
            }

            Type[] genericArguments = type.GetGenericArguments();
            if (genericArguments.Length != 0) {
                // Open definitions print placeholders only: Dictionary<,> has a comma between
                // empty slots, while closed types print ", " between full names.
                bool useCommas = type.IsGenericTypeDefinition;

                dest.Append("<");
                for (int i = 0; i < genericArguments.Length; i++) {
                    if (i > 0) {
                        if (useCommas) {
                            dest.Append(",");
                        } else {
                            dest.Append(", ");
                        }
                    }

                    if (!useCommas) {
                        AppendPrettyTypeString(genericArguments[i], dest);
                    }
                }
                dest.Append(">");

                parentArguments = genericArguments.Length;
            }

            return parentArguments;
        }

        /// <summary>
        /// Non-generic types use FullName, which shows nesting with '+' unlike the '.' used for
        /// generic types above.
        /// </summary>
        private static string CreateTypeString(Type type) {
            if (type.IsGenericType) {
                StringBuilder sb = new StringBuilder();
                AppendPrettyTypeString(type, sb);
                return sb.ToString();
            } else {
                return type.FullName;
            }
        }

        #endregion
    }
}
