/*
 * Declares method-level attributes that each name the types an assertion applies to and, for most
 * kinds, carry a numeric limit. Every attribute derives from AssertionAttribute, whose Init
 * overloads copy either Type objects or type-name strings into one of two private arrays. Each
 * constructor calls exactly one Init overload, so an instance built from Types has no name list,
 * one built from names has no Type list, and a parameterless one has neither. Limits are stored as
 * given, with no range check, and exposed through read-only properties. The IncludeSubclasses flag
 * is set only through its property, not through any constructor.
 */
using System;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Base class for the assertion attributes: it stores the target types, hands out copies of
    /// them, and holds the subclass flag.
    /// </summary>
    public abstract class AssertionAttribute : Attribute
    {
        /// <summary>
        /// Stays null unless a Type or Type[] overload of Init runs, so GetTypes can tell "no Type
        /// list given" (null) apart from "an empty list given" (empty array).
        /// </summary>
        private Type[] m_types;
        private string[] m_typeNames;

        /// <summary>
        /// Defaults to false; because no constructor takes it, attribute syntax must set it as a
        /// named argument, e.g. [NoInstances(typeof(Foo), IncludeSubclasses = true)].
        /// </summary>
        private bool m_includeSubClasses;

        /// <summary>
        /// A null type is rejected with ArgumentNullException before anything is stored, so a
        /// successful call leaves exactly one element in m_types.
        /// </summary>
        internal void Init( Type type )
        {
            if ( type == null )
                throw new ArgumentNullException("type");

            if ( type != null )
                m_types = new Type[] { type };
            else
                m_types = new Type[0];
        }

        /// <summary>
        /// Copies element by element into a fresh array, so later changes to the caller's array do
        /// not reach the attribute. A null array yields an empty array rather than null, and null
        /// elements are copied as they are.
        /// </summary>
        internal void Init( Type[] types )
        {
            m_types = new Type[types != null ? types.Length : 0];
            for( int i = 0; i < m_types.Length; i++ )
                m_types[i] = types[i];
        }

        /// <summary>
        /// Both null and "" produce an empty array, so TypeName then returns null and GetTypeNames
        /// returns an empty array.
        /// </summary>
        internal void Init( string typeName )
        {
            if ( typeName != null && typeName.Length > 0 )
                m_typeNames = new string[] { typeName };
            else
                m_typeNames = new string[0];
        }

        /// <summary>
        /// Same copying rule as the Type[] overload: a null array becomes an empty array, and the
        /// elements are copied one by one.
        /// </summary>
        internal void Init( string[] typeNames )
        {
            m_typeNames = new string[typeNames != null ? typeNames.Length : 0];
            for( int i = 0; i < m_typeNames.Length; i++ )
                m_typeNames[i] = typeNames[i];
        }

        /// <summary>
        /// Gives a value only when exactly one Type is stored. Init(typeof(A)) and Init(new[] {
        /// typeof(A) }) both return A, while a two-element array returns null even though GetTypes
        /// holds both.
        /// </summary>
        public Type Type
        {
            get
            {
                if ( m_types != null && m_types.Length == 1 )
                    return m_types[0];

                return null;
            }
        }

        /// <summary>
        /// Returns a clone so callers cannot change the stored list; the result is null when no
        /// Type-based Init ran.
        /// </summary>
        public Type[] GetTypes()
        {
            if ( m_types != null )
                return (Type[])m_types.Clone();

            return null;
        }
        /// <summary>
        /// Mirrors Type for names: it gives a value only when the name array holds exactly one
        /// entry.
        /// </summary>
        public string TypeName
        {
            get
            {
                if ( m_typeNames != null && m_typeNames.Length == 1 )
                    return m_typeNames[0];

                return null;
            }
        }

        /// <summary>
        /// Clones for the same reason as GetTypes; the result is null if no name-based Init ran.
        /// </summary>
        public string[] GetTypeNames()
        {
            if ( m_typeNames != null )
                return (string[])m_typeNames.Clone();

            return null;
        }

        public bool IncludeSubclasses
        {
            get
            {
                return m_includeSubClasses;
            }
            set
            {
                m_includeSubClasses = value;
            }
        }
    }

    /// <summary>
    /// AllowMultiple lets one method carry several of these, each with its own type list. The
    /// parameterless constructor calls no Init, so Type, TypeName, GetTypes and GetTypeNames all
    /// return null.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
    public sealed class NoNewInstancesAttribute : AssertionAttribute
    {
        public NoNewInstancesAttribute()
        {
        }

        public NoNewInstancesAttribute( Type type )
        {
            Init( type );
        }
        public NoNewInstancesAttribute( Type[] types )
        {
            Init( types );
        }

        public NoNewInstancesAttribute( string typeName )
        {
            Init( typeName );
        }

        public NoNewInstancesAttribute( string[] typeNames )
        {
            Init( typeNames );
        }
    }

    /// <summary>
    /// Unlike NoNewInstancesAttribute, this has no parameterless constructor, so a type or name
    /// list must always be supplied.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
        public sealed class NoInstancesAttribute : AssertionAttribute
        {
            public NoInstancesAttribute( Type type )
            {
                Init( type );
            }
            public NoInstancesAttribute( Type[] types )
            {
                Init( types );
            }
            public NoInstancesAttribute( string typeName )
            {
                Init( typeName );
            }
            public NoInstancesAttribute( string[] typeNames )
            {
                Init( typeNames );
            }
        }

    /// <summary>
    /// Stores an int limit alongside the types; zero or negative values are kept as given.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
    public sealed class MaxNewInstancesAttribute : AssertionAttribute
    {
        private int m_instanceCount;

        public MaxNewInstancesAttribute( Type type, int instanceCount )
        {
            Init( type );
            m_instanceCount = instanceCount;
        }
        public MaxNewInstancesAttribute( Type[] types, int instanceCount )
        {
            Init( types );
            m_instanceCount = instanceCount;
        }
        public MaxNewInstancesAttribute( string typeName, int instanceCount )
        {
            Init( typeName );
            m_instanceCount = instanceCount;
        }
        public MaxNewInstancesAttribute( string[] typeNames, int instanceCount )
        {
            Init( typeNames );
            m_instanceCount = instanceCount;
        }

        public int InstanceCount
        {
            get
            {
                return m_instanceCount;
            }
        }
    }

    /// <summary>
    /// Holds a long byte limit. This class is not sealed, unlike its siblings, so it can be derived
    /// from.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
    public class MaxNewBytesAttribute : AssertionAttribute
    {
        private long m_byteCount;

        public MaxNewBytesAttribute( Type type, long byteCount )
        {
            Init( type );
            m_byteCount = byteCount;
        }
        public MaxNewBytesAttribute( Type[] types, long byteCount )
        {
            Init( types );
            m_byteCount = byteCount;
        }
        public MaxNewBytesAttribute( string typeName, long byteCount )
        {
            Init( typeName );
            m_byteCount = byteCount;
        }
        public MaxNewBytesAttribute( string[] typeNames, long byteCount )
        {
            Init( typeNames );
            m_byteCount = byteCount;
        }

        public long ByteCount
        {
            get
            {
                return m_byteCount;
            }
        }
    }

    /// <summary>
    /// Same shape as MaxNewInstancesAttribute: a target list plus an int limit read through
    /// InstanceCount.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
    public sealed class MaxInstancesAttribute : AssertionAttribute
    {
        private int m_instanceCount;

        public MaxInstancesAttribute( Type type, int instanceCount )
        {
            Init( type );
            m_instanceCount = instanceCount;
        }
        public MaxInstancesAttribute( Type[] types, int instanceCount )
        {
            Init( types );
            m_instanceCount = instanceCount;
        }
        public MaxInstancesAttribute( string typeName, int instanceCount )
        {
            Init( typeName );
            m_instanceCount = instanceCount;
        }
        public MaxInstancesAttribute( string[] typeNames, int instanceCount )
        {
            Init( typeNames );
            m_instanceCount = instanceCount;
        }

        public int InstanceCount
        {
            get
            {
                return m_instanceCount;
            }
        }
    }

    /// <summary>
    /// Same shape as MaxNewBytesAttribute: a target list plus a long limit read through ByteCount.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
    public sealed class MaxBytesAttribute : AssertionAttribute
    {
        private long m_byteCount;

        public MaxBytesAttribute( Type type, long byteCount )
        {
            Init( type );
            m_byteCount = byteCount;
        }
        public MaxBytesAttribute( Type[] types, long byteCount )
        {
            Init( types );
            m_byteCount = byteCount;
        }
        public MaxBytesAttribute( string typeName, long byteCount )
        {
            Init( typeName );
            m_byteCount = byteCount;
        }
        public MaxBytesAttribute( string[] typeNames, long byteCount )
        {
            Init( typeNames );
            m_byteCount = byteCount;
        }

        public long ByteCount
        {
            get
            {
                return m_byteCount;
            }
        }
    }

    /// <summary>
    /// Like NoNewInstancesAttribute, it offers a parameterless constructor that leaves both target
    /// lists null.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
    public sealed class AllowNewInstancesAttribute : AssertionAttribute
    {
        public AllowNewInstancesAttribute()
        {
        }

        public AllowNewInstancesAttribute( Type type )
        {
            Init( type );
        }
        public AllowNewInstancesAttribute( Type[] types )
        {
            Init( types );
        }
        public AllowNewInstancesAttribute( string typeName )
        {
            Init( typeName );
        }
        public AllowNewInstancesAttribute( string[] typeNames )
        {
            Init( typeNames );
        }
    }

    /// <summary>
    /// Has no parameterless form; every constructor passes a type or name list to Init.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
        public sealed class AllowInstancesAttribute : AssertionAttribute
        {
            public AllowInstancesAttribute( Type type )
            {
                Init( type );
            }
            public AllowInstancesAttribute( Type[] types )
            {
                Init( types );
            }
            public AllowInstancesAttribute( string typeName )
            {
                Init( typeName );
            }
            public AllowInstancesAttribute( string[] typeNames )
            {
                Init( typeNames );
            }
        }

    /// <summary>
    /// The limit is kept in a field named m_instanceCount but is read back through
    /// AllocationsCount.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
    public sealed class MaxAllocationsAttribute : AssertionAttribute
    {
        private int m_instanceCount;

        public MaxAllocationsAttribute( Type type, int allocationsCount )
        {
            Init( type );
            m_instanceCount = allocationsCount;
        }
        public MaxAllocationsAttribute( Type[] types, int allocationsCount )
        {
            Init( types );
            m_instanceCount = allocationsCount;
        }
        public MaxAllocationsAttribute( string typeName, int allocationsCount )
        {
            Init( typeName );
            m_instanceCount = allocationsCount;
        }
        public MaxAllocationsAttribute( string[] typeNames, int allocationsCount )
        {
            Init( typeNames );
            m_instanceCount = allocationsCount;
        }

        public int AllocationsCount
        {
            get
            {
                return m_instanceCount;
            }
        }
    }

    /// <summary>
    /// Stores a long byte limit, read back through ByteCount.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
    public sealed class MaxAllocatedBytesAttribute : AssertionAttribute
    {
        private long m_byteCount;

        public MaxAllocatedBytesAttribute( Type type, long byteCount )
        {
            Init( type );
            m_byteCount = byteCount;
        }
        public MaxAllocatedBytesAttribute( Type[] types, long byteCount )
        {
            Init( types );
            m_byteCount = byteCount;
        }
        public MaxAllocatedBytesAttribute( string typeName, long byteCount )
        {
            Init( typeName );
            m_byteCount = byteCount;
        }
        public MaxAllocatedBytesAttribute( string[] typeNames, long byteCount )
        {
            Init( typeNames );
            m_byteCount = byteCount;
        }

        public long ByteCount
        {
            get
            {
                return m_byteCount;
            }
        }
    }
}
