using System;
using System.Text;
using System.Security;
using System.Reflection;
using System.Globalization;

namespace GaltaVan.NetMemProfiler
{
    internal sealed class TypeNameBuilder 
    {
        private const string NAME_SEPARATOR = ".";
        private const string NAME_SEPARATOR_PRETTY = ".";
        private const string ESCAPE_CHAR = "+";
        private const string ASSEMBLY_SEPARATOR = ",";
        private const string ASSEMBLY_SEPARATOR_CHAR = ",";

        private TypeNameBuilder()
        {
        }

        internal static void AppendTypeString(StringBuilder dest, Type type, bool includeGenericTypeArgs, bool includeModule)
        {
            Type enclosingType = null;

            // Nested types are written outer-first with the separator between names, giving a name
            // like Ns.Outer+Inner; each enclosing type is written without its module.
            enclosingType = type.DeclaringType;
            if (enclosingType != null)
            {
                // nested type
                AppendTypeString(dest, enclosingType, false, false);
                dest.Append(ESCAPE_CHAR);
                dest.Append(type.Name);
            }
            else 
            {
                if (!string.IsNullOrEmpty(type.Namespace))
                {
                    dest.Append(type.Namespace + NAME_SEPARATOR + type.Name);
                }
                else
                {
                    dest.Append(type.Name);                    
                }
            }

            // The assembly part is appended only once, after the outermost-first chain of names.
            if (includeModule == true)
            {
                dest.Append(ASSEMBLY_SEPARATOR_CHAR);
                AppendAssemblyName(dest, type.Assembly, true);
            }
        }

        // Appends a prettier type string, suitable for display
        internal static int AppendPrettyTypeString(StringBuilder dest, Type type)
        {
            int namespaceCount = 0;
            Type enclosingType = null;

            enclosingType = type.DeclaringType;
            // Nested type names are joined with "." here, unlike the "+" used by AppendTypeString,
            // so Ns.Outer+Inner is shown as Ns.Outer.Inner.
            if (enclosingType != null)
            {
                // nested type
                namespaceCount = AppendPrettyTypeString(dest, enclosingType);
                dest.Append(NAME_SEPARATOR_PRETTY);
            }
            else 
            {
                if (!string.IsNullOrEmpty(type.Namespace))
                {
                    dest.Append(type.Namespace);
                    dest.Append(NAME_SEPARATOR_PRETTY);
                }
            }
            string name = type.Name;
            dest.Append(name);
            // namespaceCount is never incremented, so this always returns 0.
            return namespaceCount;        
        }

        private static void AppendAssemblyName(StringBuilder dest, Assembly assembly, bool forApi)
        {
            AssemblyName assemblyName = assembly.GetName();

            if (forApi)
            {
                dest.Append(assemblyName.Name.ToLower(CultureInfo.InvariantCulture));
                Version version = assemblyName.Version;
                if (version.Major != 0 || version.Minor != 0 || version.Build != 0 || version.Revision != 0)
                {
                    dest.Append(ASSEMBLY_SEPARATOR + "v" + version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision);
                }
                byte[] key = assemblyName.GetPublicKeyToken();
                // An unsigned assembly has an empty token and gets no token part; otherwise each
                // byte is written as two lower-case hex digits, so eight bytes give 16 characters.
                if (key.Length > 0)
                {
                    dest.Append(ASSEMBLY_SEPARATOR);
                    for (int i = 0; i < key.Length; ++i)
                    {
                        dest.Append(key[i].ToString("x2", CultureInfo.InvariantCulture));
                    }
                }
            }
            else
            {
                dest.Append(assemblyName.Name);
            }
        }

        internal static string GetTypeString(Type type)
        {
            StringBuilder sb = new StringBuilder();
            // Includes generic-argument and module flags; the name always ends with the assembly
            // part written by AppendAssemblyName.
            AppendTypeString(sb, type, true, true);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Cref. IExceededMaxTypeAssertion
    /// 1: verifies we stay within the set of allowed types. No other object might engage.
    /// 2: no more than N previously allocated objects of this type might be created
    /// </summary>
    /// <remarks>
    /// <p>
    /// The default state of the type set is to include all entries to allow for a "give me everything" when
    /// passing an empty type set to any kind of assertion.
    /// </p>
    /// <p>
    /// All non-static members always create a new instance that represents the resulting type set. This
    /// could be a costly operation if using a assertion in a tight loop.
    /// </p>
    /// </remarks>
    public class TypeSet 
    {
        /// <summary>
        /// When true the set starts from every type and entries refine it; when false only the
        /// added entries count.
        /// </summary>
        private bool m_includeAll;
        /// <summary>
        /// Never modified after construction; every Add or Subtract builds a new array, so existing
        /// TypeSet instances, including All and Empty, stay unchanged.
        /// </summary>
        private Entry[] m_entries;

        internal enum TypeOperation
        {
            Add,
            Subtract,
        }

        /// <summary>
        /// Exactly one of m_type and m_typeName is set, depending on the constructor used; both
        /// constructors reject null.
        /// </summary>
        internal sealed class Entry
        {
            internal TypeOperation m_entryType;
            internal Type m_type;
            internal string m_typeName;
            internal bool m_includeSubClasses;
            /// <summary>
            /// Every public Add and Subtract passes false here.
            /// </summary>
            internal bool m_onlyNew;

            internal Entry(TypeOperation entryType, Type type, bool includeSubClasses, bool onlyNew)
            {
                if (type == null)
                {
                    throw new ArgumentNullException("type");
                }
                m_entryType = entryType;
                m_type = type;
                m_includeSubClasses = includeSubClasses;
                m_onlyNew = onlyNew;
            }

            internal Entry(TypeOperation entryType, string typeName, bool includeSubClasses, bool onlyNew)
            {
                if (typeName == null)
                {
                    // The parameter name reported is "type" for both constructors.
                    throw new ArgumentNullException("type");
                }
                m_entryType = entryType;
                m_typeName = typeName;
                m_includeSubClasses = includeSubClasses;
                m_onlyNew = onlyNew;
            }
        }        

        private TypeSet(bool includeAll)
        {
            m_includeAll = includeAll;
            m_entries = new Entry[0];
        }

        /// <summary>
        /// Entries keep their insertion order, with the new one last; Description relies on that
        /// order to group includes and excludes.
        /// </summary>
        private TypeSet(TypeSet baseSet, Entry newEntry)
        {
            // create a new entries array with the new set
            m_entries = new Entry[baseSet.m_entries.Length + 1];
            baseSet.m_entries.CopyTo(m_entries, 0);
            m_entries[m_entries.Length - 1] = newEntry;
            // The include-all flag is inherited, so starting from All or Empty decides the base
            // for the whole chain.
            m_includeAll = baseSet.m_includeAll;
        }
        
        private TypeSet(TypeSet baseSet, Entry[] newEntries)
        {
            // create a new entries array with space for the new ones
            m_entries = new Entry[baseSet.m_entries.Length + newEntries.Length];
            baseSet.m_entries.CopyTo(m_entries, 0);
            newEntries.CopyTo(m_entries, baseSet.m_entries.Length);
            m_includeAll = baseSet.m_includeAll;
        }

        /// <summary>
        /// Create a new TypeSet with <paramref name="types"/> included in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="types">An array of types to be added</param>
        /// <param name="includeSubClasses">true, if inherited instance should be included.</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Add(Type[] types, bool includeSubClasses)
        {
            // A null array is treated as empty here and returns a copy of this set, whereas
            // Subtract(Type[]) throws on null.
            Entry[] newSets = new Entry[types != null ? types.Length : 0];
            for (int i = 0; i < newSets.Length; i++)
            {
                // A null element throws ArgumentNullException from the Entry constructor.
                newSets[i] = new Entry(TypeOperation.Add, types[i], includeSubClasses, false);
            }
            return new TypeSet(this, newSets);
        }

        /// <summary>
        /// Create a new TypeSet with <paramref name="types"/> included in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="types">An array of types to be added</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Add(Type[] types)
        {
            return Add(types, false);
        }

        /// <summary>
        /// Create a new TypeSet with <paramref name="type"/> included in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="type">An type to be added</param>
        /// <param name="includeSubClasses">true, if inherited instance should be included.</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Add(Type type, bool includeSubClasses)
        {
            return new TypeSet(this, new Entry(TypeOperation.Add, type, includeSubClasses, false));
        }

        /// <summary>
        /// Create a new TypeSet with <paramref name="type"/> included in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="type">An type to be added</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Add(Type type)
        {
            return Add(type, false);
        }

        /// <summary>
        /// Create a new TypeSet with <paramref name="typeNames"/> included in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="typeNames">An array of namespace-qualified type names that identifies the types to add</param>
        /// <param name="includeSubClasses">true, if inherited instance should be included.</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Add(string[] typeNames, bool includeSubClasses)
        {
            Entry[] newSets = new Entry[typeNames != null ? typeNames.Length : 0];
            for (int i = 0; i < newSets.Length; i++)
            {
                newSets[i] = new Entry(TypeOperation.Add, typeNames[i], includeSubClasses, false);
            }
            return new TypeSet(this, newSets);
        }

        /// <summary>
        /// Create a new TypeSet with <paramref name="typeNames"/> included in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="typeNames">An array of namespace-qualified type names that identifies the types to add</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Add(string[] typeNames)
        {
            return Add(typeNames, false);
        }

         /// <summary>
        /// Create a new TypeSet with <paramref name="typeName"/> included in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="typeName">A namespace-qualified type name that identifies the type to add</param>
        /// <param name="includeSubClasses">true, if inherited instance should be included.</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Add(string typeName, bool includeSubClasses)
        {
            return new TypeSet(this, new Entry(TypeOperation.Add, typeName, includeSubClasses, false));
        }

        /// <summary>
        /// Create a new TypeSet with <paramref name="typeName"/> included in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="typeName">A namespace-qualified type name that identifies the type to add</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Add(string typeName)
        {
            return Add(typeName, false);
        }

        /// <summary>
        /// Create a new TypeSet with <paramref name="types"/> excluded in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="types">An array of types to be subtracted</param>
        /// <param name="includeSubClasses">true, if inherited instance should be included.</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Subtract(Type[] types, bool includeSubClasses)
        {
            // Unlike Add, a null array is not checked, so it fails with a NullReferenceException
            // here.
            Entry[] newSets = new Entry[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                newSets[i] = new Entry(TypeOperation.Subtract, types[i], includeSubClasses, false);
            }
            return new TypeSet(this, newSets);
        }


        /// <summary>
        /// Create a new TypeSet with <paramref name="types"/> excluded in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="types">An array of types to be subtracted</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Subtract(Type[] types)
        {
            return Subtract(types, false);
        }

        /// <summary>
        /// Create a new TypeSet with <paramref name="type"/> excluded in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="type">An type to be subtracted</param>
        /// <param name="includeSubClasses">true, if inherited instance should be included.</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Subtract(Type type, bool includeSubClasses)
        {
            return new TypeSet(this, new Entry(TypeOperation.Subtract, type, includeSubClasses, false));
        }

        /// <summary>
        /// Create a new TypeSet with <paramref name="type"/> excluded in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="type">An type to be subtracted</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Subtract(Type type)
        {
            return Subtract(type, false);
        }

       /// <summary>
        /// Create a new TypeSet with <paramref name="typeNames"/> excluded in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="typeNames">An array of namespace-qualified type names that identifies the types to remove</param>
        /// <param name="includeSubClasses">true, if inherited instance should be included.</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Subtract(string[] typeNames, bool includeSubClasses)
        {
            // Null is rejected explicitly, unlike Add(string[]) which treats null as empty.
            if (typeNames == null)
            {
                throw new System.ArgumentNullException("typeNames");
            }

            Entry[] newSets = new Entry[typeNames.Length];
            for (int i = 0; i < typeNames.Length; i++)
            {
                newSets[i] = new Entry(TypeOperation.Subtract, typeNames[i], includeSubClasses, false);
            }
            return new TypeSet(this, newSets);
        }
        
        /// <summary>
        /// Create a new TypeSet with <paramref name="typeNames"/> excluded in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="typeNames">An array of namespace-qualified type names that identifies the types to remove</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Subtract(string[] typeNames)
        {
            return Subtract(typeNames, false);
        }

        /// <summary>
        /// Create a new TypeSet with <paramref name="typeName"/> excluded in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="typeName">A namespace-qualified type name that identifies the type to remove</param>
        /// <param name="includeSubClasses">true, if inherited instance should be included.</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Subtract(string typeName, bool includeSubClasses)
        {
            return new TypeSet(this, new Entry(TypeOperation.Subtract, typeName, includeSubClasses, false));
        }

        /// <summary>
        /// Create a new TypeSet with <paramref name="typeName"/> excluded in the resulting
        /// snapshotted type set.
        /// </summary>
        /// <param name="typeName">A namespace-qualified type name that identifies the type to remove</param>
        /// <returns>A new TypeSet</returns>
        public TypeSet Subtract(string typeName)
        {
            return Subtract(typeName, false);
        }

        
        /// <summary>
        /// Writes only entries with the given operation and onlyNew flag; the header appears once
        /// before the first match, and later matches are separated by new lines.
        /// </summary>
        private bool AppendTypeEntries(StringBuilder sb, TypeOperation expectedOp, bool expectNew, string header, bool needNewLine)
        {
            bool addedTypeOp = false;
            foreach (Entry entry in m_entries)
            {
                if (entry.m_entryType == expectedOp && entry.m_onlyNew == expectNew)
                {
                    // needNewLine lets a caller place this block after earlier text without a
                    // leading blank line when nothing came before.
                    if (needNewLine || addedTypeOp)
                        sb.Append("\r\n");
                    if (!addedTypeOp)
                        sb.Append(header);
                    if (entry.m_type != null)
                        sb.Append(entry.m_type.FullName);
                    else if (entry.m_typeName != null)
                        sb.Append(entry.m_typeName);
                    else
                        sb.Append("All types");
                    if (entry.m_includeSubClasses)
                        sb.Append(" (+subtypes)");

                    addedTypeOp = true;
                }
            }
            return addedTypeOp;
        }

        /// <summary>
        /// Gets a string that describes the types. Can be used to debug an assertion.
        /// </summary>
        public string Description
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Starts as Add so leading Add entries on a set without include-all get no
                // "Include:" header; an "Exclude:" header always appears before a Subtract entry.
                TypeOperation lastType = TypeOperation.Add;
                bool addedEntry = false;
                if (m_includeAll)
                {
                    sb.Append("All types");
                    addedEntry = true;
                }
                
                foreach (Entry entry in m_entries)
                {
                    if (entry.m_entryType != lastType)
                    {
                        if (entry.m_entryType == TypeOperation.Add)
                            sb.Append("\r\nInclude:\t");
                        else
                            sb.Append("\r\nExclude:\t");
                        // Reset so the first entry after a header stays on the header line; later
                        // entries in the same group go on new tab-indented lines.
                        addedEntry = false;
                    }
                    if (addedEntry)
                        sb.Append("\r\n\t");
                    if (entry.m_type != null)
                        sb.Append(CreateTypeString(entry.m_type));
                    else
                        sb.Append(entry.m_typeName);
                    if (entry.m_includeSubClasses)
                        sb.Append(" (+subtypes)");
                    addedEntry = true;
                    lastType = entry.m_entryType;
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets a type set that includes all types. This is the default state of the TypeSet
        /// object and any new allocations will be recorded.
        /// </summary>
        public static readonly TypeSet All = new TypeSet(true);

        /// <summary>
        /// Gets a type set that won't include anything. Usefull as a start for the LeakBegin
        /// where it is preferred that not all types should be recorded to decrease the
        /// recording overhead.
        /// </summary>
        public static readonly TypeSet Empty = new TypeSet(false);

        
        /// <summary>
        /// Gets a flag stating that <code>Is(Not)?ClassType</code> property will return true and
        /// provide the type for the type string parameter instead.
        /// </summary>
        public bool IsSingleType
        {
            // True only for exactly one added type without subclasses and without include-all; for
            // example Empty.Add(typeof(Foo)) qualifies but All.Add(typeof(Foo)) does not.
            get { return !m_includeAll && m_entries.Length == 1 && m_entries[0].m_entryType == TypeOperation.Add && m_entries[0].m_includeSubClasses == false; }
        }

        internal bool IncludeAll
        {
            get { return m_includeAll; }
        }

        internal Entry[] GetEntries()
        {
            // Returns the internal array itself, not a copy, so callers must not modify it or they
            // change this TypeSet.
            return m_entries;
        }

        static string CreateTypeString(Type type)
        {
            return type.FullName;
        }
    }
}
