using System;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Abstract base attribute for assertion attributes. The assertion attributes
    /// should be attached to a method, i.e. a test method.
    /// </summary>
    public abstract class AssertionAttribute : Attribute
    {
        /// <summary>
        /// Set by the Type and Type[] constructors; stays null when the attribute was built from
        /// type names or with no arguments.
        /// </summary>
        private Type[] m_types;
        /// <summary>
        /// Set by the string and string[] constructors; stays null when the attribute was built
        /// from types or with no arguments. So at most one of the two arrays is non-null.
        /// </summary>
        private string[] m_typeNames;
        /// <summary>
        /// Defaults to false; set only through the IncludeSubclasses property, which attribute
        /// syntax can assign as a named argument.
        /// </summary>
        private bool m_includeSubClasses;

        /// <summary>
        /// Single-type form: a null type is rejected at once, so a Type-built attribute always
        /// holds exactly one entry.
        /// </summary>
        internal void Init(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (type != null)
                m_types = new Type[1] { type };
            else
                m_types = new Type[0];
        }

        /// <summary>
        /// Array form: a null array becomes an empty array, not null, so GetTypes then returns an
        /// empty array. The elements are copied one by one, so later changes to the caller's array
        /// do not reach the attribute. Null elements are copied as they are.
        /// </summary>
        internal void Init(Type[] types)
        {
            m_types = new Type[types != null ? types.Length : 0];
            for (int i = 0; i < m_types.Length; i++)
                m_types[i] = types[i];
        }

        /// <summary>
        /// A null or empty name gives an empty array. TypeName then returns null while GetTypeNames
        /// returns an empty array, not null.
        /// </summary>
        internal void Init(string typeName)
        {
            if (typeName != null && typeName.Length > 0)
                m_typeNames = new string[1] { typeName };
            else
                m_typeNames = new string[0];
        }

        /// <summary>
        /// A null array becomes an empty array. The names are copied, so the caller's array can
        /// change afterwards without effect. Empty or null names inside the array are kept
        /// unchanged.
        /// </summary>
        internal void Init(string[] typeNames)
        {
            m_typeNames = new string[typeNames != null ? typeNames.Length : 0];
            for (int i = 0; i < m_typeNames.Length; i++)
                m_typeNames[i] = typeNames[i];
        }

        /// <summary>
        /// Returns the <see cref="System.Type"/> that this attribute should evaluate 
        /// if only one type has been been specified.
        /// </summary>
        /// <seealso cref="GetTypes"/>
        /// <seealso cref="TypeName"/>
        public Type Type
        {
            // Returns a value only for exactly one type. An array of two types gives null here, so
            // callers that accept arrays must use GetTypes instead.
            get
            {
                if (m_types != null && m_types.Length == 1)
                    return m_types[0];
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns the <see cref="System.Type"/>:s that this attribute should evaluate.
        /// </summary>
        /// <seealso cref="Type"/>
        /// <seealso cref="GetTypeNames"/>
        public Type[] GetTypes()
        {
            // A clone is returned so callers cannot change the stored types. Null means the
            // attribute was built from names or with no arguments; an empty array means a null or
            // empty Type[] was given.
            if (m_types != null)
                return (Type[])m_types.Clone();
            else
                return null;
        }

        /// <summary>
        /// If the attribute has only one type name, this property returns that
        /// type name.
        /// </summary>
        /// <seealso cref="GetTypeNames"/>
        /// <seealso cref="Type"/>
        public string TypeName
        {
            get
            {
                // As with Type, a value is returned only for exactly one name. A null or empty
                // single name was stored as an empty array, so it also yields null.
                if (m_typeNames != null && m_typeNames.Length == 1)
                    return m_typeNames[0];
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns list of type names that should be evaluated.
        /// If more than one type was specified using one of the
        /// constructors, then the return array will contain
        /// more than one item.
        /// </summary>
        /// <seealso cref="TypeName"/>
        /// <seealso cref="GetTypes"/>
        public string[] GetTypeNames()
        {
            // Returns a clone for the same reason as GetTypes. Null means the attribute was built
            // from types or with no arguments.
            if (m_typeNames != null)
                return (string[])m_typeNames.Clone();
            else
                return null;
        }

        /// <summary>
        /// Set to true to apply the attribute also to all derived classes.
        /// </summary>
        public bool IncludeSubclasses
        {
            // Applies to whichever types or names the constructor stored. Nothing here checks that
            // any were given.
            set { m_includeSubClasses = value; }
            get { return m_includeSubClasses; }
        }
    }

    /// <summary>
    /// Applied to a method, this attribute allows the test inside the method to 
    /// create no new instances of the specified type or types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class NoNewInstancesAttribute : AssertionAttribute
    {
        /// <summary>
        /// Creates a new instance of NoNewInstancesAttribute that allows
        /// all zero new instance in the test.
        /// </summary>
        public NoNewInstancesAttribute()
        {
        }

        /// <summary>
        /// Creates a new instance of NoNewInstancesAttribute that allows
        /// no new instance of the given type in the test.
        /// </summary>
        public NoNewInstancesAttribute(Type type)
        {
            // With the parameterless constructor neither array is set. Both GetTypes and
            // GetTypeNames then return null, which separates "no type given" from an empty list.
            Init(type);
        }

        /// <summary>
        /// Creates a new instance of NoNewInstancesAttribute that allows
        /// no new instance of for the types given in the array.
        /// </summary>
        public NoNewInstancesAttribute(Type[] types)
        {
            Init(types);
        }

        /// <summary>
        /// Creates a new instance of NoNewInstancesAttribute that allows
        /// no new instance of the given type, specified by its type name,
        /// in the test.
        /// </summary>
        public NoNewInstancesAttribute(string typeName)
        {
            Init(typeName);
        }

        /// <summary>
        /// Creates a new instance of NoNewInstancesAttribute that allows
        /// no new instance of for the type given by the type names
        /// in the array.
        /// </summary>
        public NoNewInstancesAttribute(string[] typeNames)
        {
            Init(typeNames);
        }
    }

    /// <summary>
    /// Applied to a method, this attribute specifies that there should be no instances 
    /// at all of the specified type when the method exits. The main difference 
    /// <see cref="NoInstancesAttribute"/> and <see cref="NoNewInstancesAttribute"/> is 
    /// that NoInstancesAttribute may fail if the test fails to clean up after itself, 
    /// i.e. fails to release objects, dispose handles etc.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class NoInstancesAttribute : AssertionAttribute
    {
        /// <summary>
        /// Creates a new instance of NoInstancesAttribute that allows
        /// no new instance of the given type in the test.
        /// </summary>
        public NoInstancesAttribute(Type type)
        {
            Init(type);
        }

        /// <summary>
        /// Creates a new instance of NoInstancesAttribute that allows
        /// no new instance of for the types given in the array.
        /// </summary>
        public NoInstancesAttribute(Type[] types)
        {
            Init(types);
        }

        /// <summary>
        /// Creates a new instance of NoInstancesAttribute that allows
        /// no new instance of the given type, specified by its type name,
        /// in the test.
        /// </summary>
        public NoInstancesAttribute(string typeName)
        {
            Init(typeName);
        }

        /// <summary>
        /// Creates a new instance of NoInstancesAttribute that allows
        /// no new instance of for the type given by the type names
        /// in the array.
        /// </summary>
        public NoInstancesAttribute(string[] typeNames)
        {
            Init(typeNames);
        }
    }

    /// <summary>
    /// Applied to a method, this attribute specifies that the test may create at most
    /// a specified number of new instances of the given type or types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MaxNewInstancesAttribute : AssertionAttribute
    {
        /// <summary>
        /// Stored as given, with no range check. Zero or negative counts are kept unchanged.
        /// </summary>
        private int m_instanceCount;

        /// <summary>
        /// Creates a new instance of MaxNewInstancesAttribute that allows the test 
        /// to create at most a specified number of instances of the given type.
        /// </summary>
        public MaxNewInstancesAttribute(Type type, int instanceCount)
        {
            Init(type);
            // The type set is stored before the limit. A null type throws in Init, so the count is
            // never stored in that case.
            m_instanceCount = instanceCount;
        }

        /// <summary>
        /// Creates a new instance of MaxNewInstancesAttribute that allows the test 
        /// to create at most a specified number of instances of the given types in the array.
        /// </summary>
        public MaxNewInstancesAttribute(Type[] types, int instanceCount)
        {
            Init(types);
            m_instanceCount = instanceCount;
        }

        /// <summary>
        /// Creates a new instance of MaxNewInstancesAttribute that allows the test 
        /// to create at most a specified number of instances of the given type.
        /// </summary>
        public MaxNewInstancesAttribute(string typeName, int instanceCount)
        {
            Init(typeName);
            m_instanceCount = instanceCount;
        }

        /// <summary>
        /// Creates a new instance of MaxNewInstancesAttribute that allows the test 
        /// to create at most a specified number of instances of the types given in the array.
        /// </summary>
        public MaxNewInstancesAttribute(string[] typeNames, int instanceCount)
        {
            Init(typeNames);
            m_instanceCount = instanceCount;
        }

        /// <summary>
        /// Returns the maximum number of new instances of the given type
        /// that the test is allowed to create.
        /// </summary>
        public int InstanceCount
        {
            // Read-only: the limit can only be set through a constructor.
            get { return m_instanceCount; }
        }
    }

    /// <summary>
    /// Applied to a method, this attribute specifies that the test may create new 
    /// instances with a combined byte usage of the at most a specified amount of bytes 
    /// of the given type or types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class MaxNewBytesAttribute : AssertionAttribute
    {
        /// <summary>
        /// A long, unlike the instance counts, so limits above int.MaxValue bytes can be stated.
        /// The value is stored unchecked.
        /// </summary>
        private long m_byteCount;

        /// <summary>
        /// Creates a new instance of MaxNewBytesAttribute that allows the 
        /// test to create new instances of the specified type, with a combined 
        /// byte usage of at most the specified amount.
        /// </summary>
        public MaxNewBytesAttribute(Type type, long byteCount)
        {
            Init(type);
            // As with the instance limits, a null type throws before the byte count is stored.
            m_byteCount = byteCount;
        }

        /// <summary>
        /// Creates a new instance of MaxNewBytesAttribute that allows the 
        /// test to create new instances of the specified types, with a combined 
        /// byte usage of at most the specified amount.
        /// </summary>
        public MaxNewBytesAttribute(Type[] types, long byteCount)
        {
            Init(types);
            m_byteCount = byteCount;
        }

        /// <summary>
        /// Creates a new instance of MaxNewBytesAttribute that allows the 
        /// test to create new instances of the specified type, with a combined 
        /// byte usage of at most the specified amount.
        /// </summary>
        public MaxNewBytesAttribute(string typeName, long byteCount)
        {
            Init(typeName);
            m_byteCount = byteCount;
        }

        /// <summary>
        /// Creates a new instance of MaxNewBytesAttribute that allows the 
        /// test to create new instances of the specified types, with a combined 
        /// byte usage of at most the specified amount.
        /// </summary>
        public MaxNewBytesAttribute(string[] typeNames, long byteCount)
        {
            Init(typeNames);
            m_byteCount = byteCount;
        }

        /// <summary>
        /// Returns the maximum number of bytes that the test may allocate 
        /// in new instances of the given type.
        /// </summary>
        public long ByteCount
        {
            get { return m_byteCount; }
        }
    }

    /// <summary>
    /// Applied to a method, this attribute provides three guarantees:
    /// 1. That there are at most the specified number of instances of the given 
    /// type or type when the test has finished. This means that the test is 
    /// allowed to create more instances than the specified amount of instances 
    /// of <paramref name="typeName"/>, but as long as the test releases all
    /// these instances, the assertion will not fail. There may never be more instances
    /// than the specified amount, at any point in the test.
    /// 2. There are at most <paramref name="instanceCount"/> instances of 
    /// <paramref name="typeName"/> when the test method exits.
    /// 3. There must only be at most <paramref name="instanceCount"/> instances of 
    /// <paramref name="typeName"/> at any point in the test. This guarantee does not apply
    /// to objects lying around from previous tests or other actions not executed by the test itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MaxInstancesAttribute : AssertionAttribute
    {
        /// <summary>
        /// Limit on instances alive at once rather than on new ones; stored unchecked like the
        /// other counts.
        /// </summary>
        private int m_instanceCount;

        /// <summary>
        /// Creates a new instance of MaxInstancesAttribute.
        /// </summary>
        public MaxInstancesAttribute(Type type, int instanceCount)
        {
            Init(type);
            m_instanceCount = instanceCount;
        }

        /// <summary>
        /// Creates a new instance of MaxInstancesAttribute.
        /// </summary>
        public MaxInstancesAttribute(Type[] types, int instanceCount)
        {
            Init(types);
            m_instanceCount = instanceCount;
        }

        /// <summary>
        /// Creates a new instance of MaxInstancesAttribute.
        /// </summary>
        public MaxInstancesAttribute(string typeName, int instanceCount)
        {
            Init(typeName);
            m_instanceCount = instanceCount;
        }

        /// <summary>
        /// Creates a new instance of MaxInstancesAttribute.
        /// </summary>
        public MaxInstancesAttribute(string[] typeNames, int instanceCount)
        {
            Init(typeNames);
            m_instanceCount = instanceCount;
        }

        /// <summary>
        /// Returns the maximum number of instances of the given type
        /// that the test is allowed to create.
        /// </summary>
        public int InstanceCount
        {
            get { return m_instanceCount; }
        }
    }

    /// <summary>
    /// Applied to a method, this attribute provides three guarantees:
    /// 1. That the test does not allocate more than the specified number of bytes 
    /// in instances of specified type or types. There may never be more instances
    /// than the specified amount, at any point in the test.
    /// 2. That the total size of instances of the specified types after the 
    /// test is run is at most the specified number of bytes.
    /// 3. That the total size of instances of the specified types at any point in the test 
    /// is at most the specified 
    /// number of bytes. This guarantee does not apply
    /// to objects lying around from previous tests or other actions not executed by the test itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MaxBytesAttribute : AssertionAttribute
    {
        /// <summary>
        /// Stored as given; no check for zero or negative values.
        /// </summary>
        private long m_byteCount;

        /// <summary>
        /// Creates a new instance of MaxBytesAttribute.
        /// </summary>
        public MaxBytesAttribute(Type type, long byteCount)
        {
            Init(type);
            m_byteCount = byteCount;
        }

        /// <summary>
        /// Creates a new instance of MaxBytesAttribute.
        /// </summary>
        public MaxBytesAttribute(Type[] types, long byteCount)
        {
            Init(types);
            m_byteCount = byteCount;
        }

        /// <summary>
        /// Creates a new instance of MaxBytesAttribute.
        /// </summary>
        public MaxBytesAttribute(string typeName, long byteCount)
        {
            Init(typeName);
            m_byteCount = byteCount;
        }

        /// <summary>
        /// Creates a new instance of MaxBytesAttribute.
        /// </summary>
        public MaxBytesAttribute(string[] typeNames, long byteCount)
        {
            Init(typeNames);
            m_byteCount = byteCount;
        }

        /// <summary>
        /// Returns the maximum number of bytes the instances of the given types
        /// are allowed to consume.
        /// </summary>
        public long ByteCount
        {
            get { return m_byteCount; }
        }
    }

    /// <summary>
    /// Applied to a method, this attribute specifies that new instances of the
    /// specified type or types may be left lying around after the test.
    /// The difference between this attribute and 
    /// <see cref="GaltaVan.NetMemProfiler.NoNewInstancesAttribute"/> is that AllowNewInstancesAttribute
    /// does not fail if the test has not performed cleanup after 
    /// itself, i.e. released objects, disposed handles etc.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class AllowNewInstancesAttribute : AssertionAttribute
    {
        /// <summary>
        /// Creates a new instance of AllowNewInstancesAttribute.
        /// </summary>
        public AllowNewInstancesAttribute()
        {
        }

        /// <summary>
        /// Creates a new instance of AllowNewInstancesAttribute.
        /// </summary>
        public AllowNewInstancesAttribute(Type type)
        {
            // The parameterless constructor leaves both type arrays null, as for
            // NoNewInstancesAttribute.
            Init(type);
        }

        /// <summary>
        /// Creates a new instance of AllowNewInstancesAttribute.
        /// </summary>
        public AllowNewInstancesAttribute(Type[] types)
        {
            Init(types);
        }

        /// <summary>
        /// Creates a new instance of AllowNewInstancesAttribute.
        /// </summary>
        public AllowNewInstancesAttribute(string typeName)
        {
            Init(typeName);
        }

        /// <summary>
        /// Creates a new instance of AllowNewInstancesAttribute.
        /// </summary>
        public AllowNewInstancesAttribute(string[] typeNames)
        {
            Init(typeNames);
        }
    }

    /// <summary>
    /// Applied to a method, this attribute specifies that instances of the
    /// specified type or types may be left lying around after the test.
    /// The difference between this attribute and 
    /// <see cref="GaltaVan.NetMemProfiler.NoInstancesAttribute"/> is that AllowInstancesAttribute
    /// does not fail if the test has not performed cleanup after 
    /// itself, i.e. released objects, disposed handles etc.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class AllowInstancesAttribute : AssertionAttribute
    {
        /// <summary>
        /// Creates a new instance of AllowInstancesAttribute.
        /// </summary>
        public AllowInstancesAttribute(Type type)
        {
            // There is no parameterless form, so every AllowInstancesAttribute names at least a
            // type argument. A null single type still throws.
            Init(type);
        }

        /// <summary>
        /// Creates a new instance of AllowInstancesAttribute.
        /// </summary>
        public AllowInstancesAttribute(Type[] types)
        {
            Init(types);
        }

        /// <summary>
        /// Creates a new instance of AllowInstancesAttribute.
        /// </summary>
        public AllowInstancesAttribute(string typeName)
        {
            Init(typeName);
        }

        /// <summary>
        /// Creates a new instance of AllowInstancesAttribute.
        /// </summary>
        public AllowInstancesAttribute(string[] typeNames)
        {
            Init(typeNames);
        }
    }
}
