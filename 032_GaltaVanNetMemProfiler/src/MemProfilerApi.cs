using System;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// The base class for memory profiler assertion attribute.
	/// </summary>
    public abstract class AssertionAttribute : Attribute
    {
        /// <summary>
        /// Null until an Init overload for types runs. The Init overloads for names leave it null,
        /// so GetTypes returns null for rules made from names and an empty array for rules made
        /// from a null or empty type array.
        /// </summary>
        Type[] m_types;
        /// <summary>
        /// Null until an Init overload for names runs, so a rule built from types has no names and
        /// GetTypeNames returns null for it.
        /// </summary>
        string[] m_typeNames;
        /// <summary>
        /// Defaults to false. None of the constructors set it, so it only changes when
        /// IncludeSubclasses is set as a named attribute argument.
        /// </summary>
        bool m_includeSubClasses;

        /// <summary>
        /// Throws ArgumentNullException for a null type, unlike the other Init overloads, which
        /// accept null.
        /// </summary>
        internal void Init(Type type)
        {
            if(type == null) throw new ArgumentNullException("type");

            // Because a null type already threw above, the else branch is never reached and
            // single-type rules always hold exactly one type.
            if(type != null)
                m_types = new Type[] {type};
            else
                m_types = new Type[0];
        }

        /// <summary>
        /// Called by each subclass constructor; at most one Init runs per attribute, so a rule
        /// names types either directly or by name, never both.
        /// </summary>
        internal void Init(Type[] types)
        {
            // A null array yields an empty array, not an exception. Elements are copied one by one
            // so later changes to the caller's array do not reach this attribute; null entries and
            // duplicates are kept as given.
            m_types = new Type[types != null ? types.Length : 0];
            for(int i = 0; i < m_types.Length; i++)
                m_types[i] = types[i];
        }

        internal void Init(string typeName)
        {
            // A null or empty name yields an empty array rather than an array holding an empty
            // string, so TypeName returns null for it.
            if(typeName != null && typeName.Length > 0)
                m_typeNames = new string[] { typeName };
            else
                m_typeNames = new string[0];
        }

        internal void Init(string[] typeNames)
        {
            // A null array yields an empty array, not an exception. Elements are copied as given,
            // so null or empty entries and duplicates stay in place.
            m_typeNames = new string[typeNames != null ? typeNames.Length : 0];
            for(int i = 0; i < m_typeNames.Length; i++)
                m_typeNames[i] = typeNames[i];
        }

        public Type Type
        {
            // Returns a value only when exactly one type was given. With zero or several types, as
            // from new[] { typeof(A), typeof(B) }, it returns null, and callers must use GetTypes
            // instead.
            get { return m_types != null && m_types.Length == 1 ? m_types[0] : null; }
        }

        public Type[] GetTypes()
        {
            // A clone is returned so callers cannot change the stored types through the returned
            // array.
            return m_types != null ? (Type[])m_types.Clone() : null;
        }

        public string TypeName
        {
            // Returns a value only when exactly one name was stored. An empty name, or two or more
            // names, gives null.
            get { return m_typeNames != null && m_typeNames.Length == 1 ? m_typeNames[0] : null; }
        }

        public string[] GetTypeNames()
        {
            // A clone is returned so callers cannot change the stored names through the returned
            // array.
            return m_typeNames != null ? (string[])m_typeNames.Clone() : null;
        }

        /// <summary>
        /// Include subclasses
        /// </summary>
        public bool IncludeSubclasses
        {
            get { return m_includeSubClasses; }
            set { m_includeSubClasses = value; }
        }
    }

	/// <summary>
	/// Specifies that no new instances must be allocated in the method or class the attribute is set on.
	/// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public sealed class NoNewInstancesAttribute : AssertionAttribute
    {
        /// <summary>
        /// With no arguments, no Init runs, and both GetTypes and GetTypeNames return null.
        /// </summary>
        public NoNewInstancesAttribute()
        {}

        public NoNewInstancesAttribute(Type type)
        {
            Init(type);
        }
        
        public NoNewInstancesAttribute(Type[] types)
        {
            Init(types);
        }

        public NoNewInstancesAttribute(string typeName)
        {
            Init(typeName);
        }
        
        public NoNewInstancesAttribute(string[] typeNames)
        {
            Init(typeNames);
        }
    }

	/// <summary>
	/// Specifies that no instances of the attribute-specified type must be allocated in the method or class the attribute is set on.
	/// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public sealed class NoInstancesAttribute : AssertionAttribute
    {
        /// <summary>
        /// Every constructor requires a type or a name, so this rule always names its targets,
        /// unlike NoNewInstancesAttribute, which has an empty constructor.
        /// </summary>
        public NoInstancesAttribute(Type type)
        {
            Init(type);
        }
        
        public NoInstancesAttribute(Type[] types)
        {
            Init(types);
        }

        public NoInstancesAttribute(string typeName)
        {
            Init(typeName);
        }
        
        public NoInstancesAttribute(string[] typeNames)
        {
            Init(typeNames);
        }
    }

	/// <summary>
	/// Specifies the maximum number of new instances of the attribute-specified type that must be allocated 
	/// in the method or class the attribute is set on.
	/// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public sealed class MaxNewInstancesAttribute : AssertionAttribute
    {
        /// <summary>
        /// Int, so the limit can be at most int.MaxValue instances.
        /// </summary>
        int m_instanceCount;
	    /// <param name="type">The type</param>
        /// <param name="instanceCount">The expected number of instances.</param>
        public MaxNewInstancesAttribute(Type type, int instanceCount)
        {
            Init(type);
            // Stored as given. Zero and negative counts are not rejected here.
            m_instanceCount = instanceCount;
        }
        
	    /// <param name="types">The types</param>
        /// <param name="instanceCount">The expected number of instances.</param>
        public MaxNewInstancesAttribute(Type[] types, int instanceCount)
        {
            Init(types);
            m_instanceCount = instanceCount;
        }

	    /// <param name="typeName">The type name</param>
        /// <param name="instanceCount">The expected number of instances.</param>
        public MaxNewInstancesAttribute(string typeName, int instanceCount)
        {
            Init(typeName);
            m_instanceCount = instanceCount;
        }
        
	    /// <param name="typeNames">The type names</param>
        /// <param name="instanceCount">The expected number of instances.</param>
        public MaxNewInstancesAttribute(string[] typeNames, int instanceCount)
        {
            Init(typeNames);
            m_instanceCount = instanceCount;
        }

        /// <summary>
        /// Returns the expected number of instances.
        /// </summary>
        public int InstanceCount
        {
            get { return m_instanceCount; }
        }
    }

	/// <summary>
	/// Specifies the maximum number of bytes, in new instances of the attribute-specified type, that must be allocated
	/// in the method or class the attribute is set on.
	/// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class MaxNewBytesAttribute : AssertionAttribute
    {
        /// <summary>
        /// Long, so byte limits can go beyond the int range.
        /// </summary>
        long m_byteCount;

	    /// <param name="type">The type</param>
        /// <param name="byteCount">The expected number of bytes.</param>
        public MaxNewBytesAttribute(Type type, long byteCount)
        {
            Init(type);
            // Stored as given. Zero and negative byte counts are not rejected here.
            m_byteCount = byteCount;
        }
        
	    /// <param name="types">The types</param>
        /// <param name="byteCount">The expected number of bytes.</param>
        public MaxNewBytesAttribute(Type[] types, long byteCount)
        {
            Init(types);
            m_byteCount = byteCount;
        }

	    /// <param name="typeName">The type name</param>
        /// <param name="byteCount">The expected number of bytes.</param>
        public MaxNewBytesAttribute(string typeName, long byteCount)
        {
            Init(typeName);
            m_byteCount = byteCount;
        }
        
	    /// <param name="typeNames">The type names</param>
        /// <param name="byteCount">The expected number of bytes.</param>
        public MaxNewBytesAttribute(string[] typeNames, long byteCount)
        {
            Init(typeNames);
            m_byteCount = byteCount;
        }

        /// <summary>
        /// Returns the maximum number of bytes.
        /// </summary>
        public long ByteCount
        {
            get { return m_byteCount; }
        }
    }


	/// <summary>
	/// Specifies the maximum number of instances of the attribute-specified type that may be allocated 
	/// in the method or class the attribute is set on.
	/// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public sealed class MaxInstancesAttribute : AssertionAttribute
    {
        int m_instanceCount;

        public MaxInstancesAttribute(Type type, int instanceCount)
        {
            Init(type);
            // Stored as given. Zero and negative counts are not rejected here.
            m_instanceCount = instanceCount;
        }
        
        public MaxInstancesAttribute(Type[] types, int instanceCount)
        {
            Init(types);
            m_instanceCount = instanceCount;
        }

        public MaxInstancesAttribute(string typeName, int instanceCount)
        {
            Init(typeName);
            m_instanceCount = instanceCount;
        }
        
        public MaxInstancesAttribute(string[] typeNames, int instanceCount)
        {
            Init(typeNames);
            m_instanceCount = instanceCount;
        }

        public int InstanceCount
        {
            get { return m_instanceCount; }
        }
    }

	/// <summary>
	/// Specifies the maximum number of bytes from instances of the attribute-specified type that may be allocated
	/// in the method or class the attribute is set on.
	/// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public sealed class MaxBytesAttribute : AssertionAttribute
    {
        long m_byteCount;

        public MaxBytesAttribute(Type type, long byteCount)
        {
            Init(type);
            // Stored as given. Zero and negative byte counts are not rejected here.
            m_byteCount = byteCount;
        }
        
        public MaxBytesAttribute(Type[] types, long byteCount)
        {
            Init(types);
            m_byteCount = byteCount;
        }

        public MaxBytesAttribute(string typeName, long byteCount)
        {
            Init(typeName);
            m_byteCount = byteCount;
        }
        
        public MaxBytesAttribute(string[] typeNames, long byteCount)
        {
            Init(typeNames);
            m_byteCount = byteCount;
        }

        public long ByteCount
        {
            get { return m_byteCount; }
        }
    }



	/// <summary>
	/// Specifies that new instances may be allocated in the method or class the attribute is set on.
	/// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public sealed class AllowNewInstancesAttribute : AssertionAttribute
    {
        /// <summary>
        /// With no arguments, no Init runs, and both GetTypes and GetTypeNames return null.
        /// </summary>
        public AllowNewInstancesAttribute()
        { }

        public AllowNewInstancesAttribute(Type type)
        {
            Init(type);
        }

        public AllowNewInstancesAttribute(Type[] types)
        {
            Init(types);
        }

        public AllowNewInstancesAttribute(string typeName)
        {
            Init(typeName);
        }

        public AllowNewInstancesAttribute(string[] typeNames)
        {
            Init(typeNames);
        }
    }

	/// <summary>
	/// Specifies that instances of the attribute-specified type may be allocated in the method or class the attribute is set on.
	/// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class AllowInstancesAttribute : AssertionAttribute
    {
        /// <summary>
        /// Every constructor requires a type or a name, unlike AllowNewInstancesAttribute, which
        /// has an empty constructor.
        /// </summary>
        public AllowInstancesAttribute(Type type)
        {
            Init(type);
        }

        public AllowInstancesAttribute(Type[] types)
        {
            Init(types);
        }

        public AllowInstancesAttribute(string typeName)
        {
            Init(typeName);
        }

        public AllowInstancesAttribute(string[] typeNames)
        {
            Init(typeNames);
        }
    }

	/// <summary>
	/// Specifies the maximum number of allocations of the specified type in the method or class that the attribute is set on.
	/// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public sealed class MaxAllocationsAttribute : AssertionAttribute
    {
        /// <summary>
        /// Holds the allocation limit; it is exposed as AllocationsCount, not InstanceCount.
        /// </summary>
        int m_instanceCount;

	    /// <param name="type">The type that allocations are counted for. Allocations of subclasses are also counted.</param>
	    /// <param name="allocationsCount">The maximum number of allocations that are allowed.</param>
        public MaxAllocationsAttribute(Type type, int allocationsCount)
        {
            Init(type);
            // Stored as given. Zero and negative counts are not rejected here.
            m_instanceCount = allocationsCount;
        }
        
	    /// <param name="types">The types that allocations are counted for. Allocations of subclasses are also counted.</param>
	    /// <param name="allocationsCount">The maximum number of allocations that are allowed.</param>
        public MaxAllocationsAttribute(Type[] types, int allocationsCount)
        {
            Init(types);
            m_instanceCount = allocationsCount;
        }

	    /// <param name="typeName">The type that allocations are counted for. Allocations of subclasses (determined by name matching, not .NET inheritance) are also counted.</param>
	    /// <param name="allocationsCount">The maximum number of allocations that are allowed.</param>
        public MaxAllocationsAttribute(string typeName, int allocationsCount)
        {
            Init(typeName);
            m_instanceCount = allocationsCount;
        }
        
	    /// <param name="typeNames">The types that allocations are counted for. Allocations of subclasses (determined by name matching, not .NET inheritance) are also counted.</param>
	    /// <param name="allocationsCount">The maximum number of allocations that are allowed.</param>
        public MaxAllocationsAttribute(string[] typeNames, int allocationsCount)
        {
            Init(typeNames);
            m_instanceCount = allocationsCount;
        }

        /// <summary>
        /// Returns the maximum number of allocations that the attribute allows.
        /// </summary>
        public int AllocationsCount
        {
            get { return m_instanceCount; }
        }
    }

	/// <summary>
	/// Specifies the maximum number of bytes from instances of the attribute-specified type that may be allocated in the method or class the attribute is set on.
	/// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public sealed class MaxAllocatedBytesAttribute : AssertionAttribute
    {
        /// <summary>
        /// Long, so byte limits can go beyond the int range.
        /// </summary>
        long m_byteCount;

	    /// <param name="type">The type that allocations are counted for. Allocations of subclasses are also counted.</param>
	    /// <param name="byteCount">The maximum number of bytes that are allowed to be allocated.</param>
        public MaxAllocatedBytesAttribute(Type type, long byteCount)
        {
            Init(type);
            // Stored as given. Zero and negative byte counts are not rejected here.
            m_byteCount = byteCount;
        }
        
	    /// <param name="types">The types that allocations are counted for. Allocations of subclasses are also counted.</param>
	    /// <param name="byteCount">The maximum number of bytes that are allowed to be allocated.</param>
        public MaxAllocatedBytesAttribute(Type[] types, long byteCount)
        {
            Init(types);
            m_byteCount = byteCount;
        }

	    /// <param name="typeName">The type that allocations are counted for. Allocations of subclasses (determined by name matching, not .NET inheritance) are also counted.</param>
	    /// <param name="byteCount">The maximum number of bytes that are allowed to be allocated.</param>
        public MaxAllocatedBytesAttribute(string typeName, long byteCount)
        {
            Init(typeName);
            m_byteCount = byteCount;
        }
        
	    /// <param name="typeNames">The types that allocations are counted for. Allocations of subclasses (determined by name matching, not .NET inheritance) are also counted.</param>
	    /// <param name="byteCount">The maximum number of bytes that are allowed to be allocated.</param>
        public MaxAllocatedBytesAttribute(string[] typeNames, long byteCount)
        {
            Init(typeNames);
            m_byteCount = byteCount;
        }

        /// <summary>
        /// Returns the maximum number of allocated bytes.
        /// </summary>
        public long ByteCount
        {
            get { return m_byteCount; }
        }
    }
}
