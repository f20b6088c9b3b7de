/*
 * Builds an ordered list of assertions in code, as an alternative to placing attributes on
 * methods. Every public method appends one Entry that pairs an AssertionType with a TypeSet and,
 * for the Max* kinds, a numeric limit. Overloads that take a Type, Type[], string or string[]
 * build the set by calling Add on TypeSet.Empty with the includeSubclasses flag. The shorter
 * overloads forward to these with false. Nothing is validated, merged or deduplicated, so entries
 * appear in GetEntries in the exact order the methods were called, repeats included.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Sealed container whose only state is the entry list. It exposes no way to remove or reorder
    /// entries.
    /// </summary>
    public sealed class AssertionsDefinition
    {
        /// <summary>
        /// Unknown takes the value 0, which is the enum's default; no method in this class creates
        /// an Entry with it. The other members get 1 through 10 in the order listed, so inserting
        /// or reordering members changes their numeric values.
        /// </summary>
        internal enum AssertionType
        {
            Unknown = 0,
            NoNewInstances,
            AllowNewInstances,

            NoInstances,
            AllowInstances,
            MaxInstances,
            MaxBytes,
            MaxNewInstances,
            MaxNewBytes,
            MaxAllocations,
            MaxAllocatedBytes
        }

        /// <summary>
        /// Plain record with internal, mutable fields, read by code in the same assembly through
        /// GetEntries.
        /// </summary>
        internal class Entry
        {
            internal AssertionType m_assertionType;
            internal TypeSet m_typeSet;
            /// <summary>
            /// Declared long so that both the int counts and the long byte limits fit. An int
            /// argument widens without loss, e.g. MaxInstances(t, 5) stores 5L.
            /// </summary>
            internal long m_maxValue;

            /// <summary>
            /// Used by the No* and Allow* kinds; m_maxValue keeps its default of 0 because those
            /// kinds carry no limit.
            /// </summary>
            internal Entry( AssertionType assertionType, TypeSet typeSet )
            {
                m_assertionType = assertionType; 
                m_typeSet = typeSet;
            }

            internal Entry( AssertionType assertionType, TypeSet typeSet, long maxValue )
            {
                m_assertionType = assertionType;
                m_typeSet = typeSet;
                m_maxValue = maxValue;
            }
        }

        /// <summary>
        /// Grows only by Add calls in this class; GetEntries returns this same instance.
        /// </summary>
        private List<Entry> m_entries = new List<Entry>();

        /// <summary>
        /// This is the only parameterless adder, and it targets TypeSet.All instead of building a
        /// set from Empty.
        /// </summary>
        public void NoNewInstances()
        {
            m_entries.Add( new Entry( AssertionType.NoNewInstances, TypeSet.All ) );
        }

        /// <summary>
        /// The caller's TypeSet is stored as given, so the entry holds that object rather than a
        /// set built here.
        /// </summary>
        public void NoNewInstances( TypeSet typeSet )
        {
            m_entries.Add( new Entry( AssertionType.NoNewInstances, typeSet ) );
        }

        /// <summary>
        /// Each array overload passes the whole array and the flag to a single Add call on
        /// TypeSet.Empty.
        /// </summary>
        public void NoNewInstances( Type[] types, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.NoNewInstances, TypeSet.Empty.Add( types, includeSubclasses ) ) );
        }

        /// <summary>
        /// Forwards with includeSubclasses false, so NoNewInstances(new[] { typeof(A) }) adds the
        /// same entry as NoNewInstances(new[] { typeof(A) }, false).
        /// </summary>
        public void NoNewInstances( Type[] types)
        {
            NoNewInstances( types, false );
        }

        public void NoNewInstances( Type type, bool includeSubclasses)
        {
            m_entries.Add( new Entry( AssertionType.NoNewInstances, TypeSet.Empty.Add( type, includeSubclasses ) ) );
        }

        public void NoNewInstances( Type type )
        {
            NoNewInstances( type, false );
        }

        /// <summary>
        /// Name-based variant: the strings go to TypeSet's string[] Add overload, with no lookup
        /// done here.
        /// </summary>
        public void NoNewInstances( string[] typeNames, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.NoNewInstances, TypeSet.Empty.Add( typeNames, includeSubclasses ) ) );
        }

        public void NoNewInstances( string[] typeNames )
        {
            NoNewInstances( typeNames, false );
        }

        public void NoNewInstances( string typeName, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.NoNewInstances, TypeSet.Empty.Add( typeName, includeSubclasses ) ) );
        }

        public void NoNewInstances( string typeName )
        {
            NoNewInstances( typeName, false );
        }

        /// <summary>
        /// NoInstances has no parameterless or TypeSet.All overload, so each call must say which
        /// types it covers.
        /// </summary>
        public void NoInstances( TypeSet typeSet )
        {
            m_entries.Add( new Entry( AssertionType.NoInstances, typeSet ) );
        }

        /// <summary>
        /// Adds a NoInstances entry; m_maxValue stays 0 because the two-argument Entry constructor
        /// is used.
        /// </summary>
        public void NoInstances( Type[] types, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.NoInstances, TypeSet.Empty.Add( types, includeSubclasses ) ) );
        }

        public void NoInstances( Type[] types )
        {
            NoInstances( types, false );
        }

        public void NoInstances( Type type, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.NoInstances, TypeSet.Empty.Add( type, includeSubclasses ) ) );
        }

        public void NoInstances( Type type )
        {
            NoInstances( type, false );
        }

        /// <summary>
        /// Takes names instead of Type objects; otherwise it builds the set the same way as the
        /// Type[] overload.
        /// </summary>
        public void NoInstances( string[] typeNames, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.NoInstances, TypeSet.Empty.Add( typeNames, includeSubclasses ) ) );
        }

        public void NoInstances( string[] typeNames )
        {
            NoInstances( typeNames, false );
        }

        public void NoInstances( string typeName, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.NoInstances, TypeSet.Empty.Add( typeName, includeSubclasses ) ) );
        }

        public void NoInstances( string typeName )
        {
            NoInstances( typeName, false );
        }

        /// <summary>
        /// An AllowNewInstances entry is added alongside any others; this class does not relate it
        /// to NoNewInstances entries.
        /// </summary>
        public void AllowNewInstances( TypeSet typeSet )
        {
            m_entries.Add( new Entry( AssertionType.AllowNewInstances, typeSet ) );
        }

        public void AllowNewInstances( Type[] types, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.AllowNewInstances, TypeSet.Empty.Add( types, includeSubclasses ) ) );
        }

        public void AllowNewInstances( Type[] types )
        {
            AllowNewInstances( types, false );
        }

        /// <summary>
        /// Single-type form; the one Type and the flag go to TypeSet.Empty.Add.
        /// </summary>
        public void AllowNewInstances( Type type, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.AllowNewInstances, TypeSet.Empty.Add( type, includeSubclasses ) ) );
        }

        public void AllowNewInstances( Type type )
        {
            AllowNewInstances( type, false );
        }

        public void AllowNewInstances( string[] typeNames, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.AllowNewInstances, TypeSet.Empty.Add( typeNames, includeSubclasses ) ) );
        }

        public void AllowNewInstances( string[] typeNames )
        {
            AllowNewInstances( typeNames, false );
        }

        public void AllowNewInstances( string typeName, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.AllowNewInstances, TypeSet.Empty.Add( typeName, includeSubclasses ) ) );
        }

        public void AllowNewInstances( string typeName )
        {
            AllowNewInstances( typeName, false );
        }

        /// <summary>
        /// AllowInstances entries follow the same pattern: a TypeSet and no limit.
        /// </summary>
        public void AllowInstances( TypeSet typeSet )
        {
            m_entries.Add( new Entry( AssertionType.AllowInstances, typeSet ) );
        }

        public void AllowInstances( Type[] types, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.AllowInstances, TypeSet.Empty.Add( types, includeSubclasses ) ) );
        }

        public void AllowInstances( Type[] types )
        {
            AllowInstances( types, false );
        }

        public void AllowInstances( Type type, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.AllowInstances, TypeSet.Empty.Add( type, includeSubclasses ) ) );
        }

        public void AllowInstances( Type type )
        {
            AllowInstances( type, false );
        }

        /// <summary>
        /// Names plus the flag; the short overload below passes false.
        /// </summary>
        public void AllowInstances( string[] typeNames, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.AllowInstances, TypeSet.Empty.Add( typeNames, includeSubclasses ) ) );
        }

        public void AllowInstances( string[] typeNames )
        {
            AllowInstances( typeNames, false );
        }

        public void AllowInstances( string typeName, bool includeSubclasses )
        {
            m_entries.Add( new Entry( AssertionType.AllowInstances, TypeSet.Empty.Add( typeName, includeSubclasses ) ) );
        }

        public void AllowInstances( string typeName )
        {
            AllowInstances( typeName, false );
        }

        /// <summary>
        /// The int count is widened into m_maxValue. Zero or negative values are stored unchanged,
        /// because no check is made here.
        /// </summary>
        public void MaxNewInstances( TypeSet typeSet, int instanceCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxNewInstances, typeSet, instanceCount ) );
        }

        /// <summary>
        /// Same set-building as the other Type[] overloads, with instanceCount passed as the
        /// Entry's third argument.
        /// </summary>
        public void MaxNewInstances( Type[] types, bool includeSubclasses, int instanceCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxNewInstances, TypeSet.Empty.Add( types, includeSubclasses ), instanceCount ) );
        }

        public void MaxNewInstances( Type[] types, int instanceCount )
        {
            MaxNewInstances( types, false, instanceCount );
        }

        public void MaxNewInstances( Type type, bool includeSubclasses, int instanceCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxNewInstances, TypeSet.Empty.Add( type, includeSubclasses ), instanceCount ) );
        }

        /// <summary>
        /// Shorthand for the three-argument form with includeSubclasses false, e.g.
        /// MaxNewInstances(typeof(A), 3) adds MaxNewInstances with limit 3 and no subclasses.
        /// </summary>
        public void MaxNewInstances( Type type, int instanceCount )
        {
            MaxNewInstances( type, false, instanceCount );
        }

        public void MaxNewInstances( string[] typeNames, bool includeSubclasses, int instanceCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxNewInstances, TypeSet.Empty.Add( typeNames, includeSubclasses ), instanceCount ) );
        }

        public void MaxNewInstances( string[] typeNames, int instanceCount )
        {
            MaxNewInstances( typeNames, false, instanceCount );
        }

        public void MaxNewInstances( string typeName, bool includeSubclasses, int instanceCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxNewInstances, TypeSet.Empty.Add( typeName, includeSubclasses ), instanceCount ) );
        }

        public void MaxNewInstances( string typeName, int instanceCount )
        {
            MaxNewInstances( typeName, false, instanceCount );
        }

        /// <summary>
        /// Uses the MaxInstances kind with an int limit that is widened to long in the Entry.
        /// </summary>
        public void MaxInstances( TypeSet typeSet, int instanceCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxInstances, typeSet, instanceCount ) );
        }

        public void MaxInstances( Type[] types, bool includeSubclasses, int instanceCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxInstances, TypeSet.Empty.Add( types, includeSubclasses ), instanceCount ) );
        }

        public void MaxInstances( Type[] types, int instanceCount )
        {
            MaxInstances( types, false, instanceCount );
        }

        public void MaxInstances( Type type, bool includeSubclasses, int instanceCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxInstances, TypeSet.Empty.Add( type, includeSubclasses ), instanceCount ) );
        }

        public void MaxInstances( Type type, int instanceCount )
        {
            MaxInstances( type, false, instanceCount );
        }

        /// <summary>
        /// Name-based MaxInstances; the limit follows the same widening as the other int overloads.
        /// </summary>
        public void MaxInstances( string[] typeNames, bool includeSubclasses, int instanceCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxInstances, TypeSet.Empty.Add( typeNames, includeSubclasses ), instanceCount ) );
        }

        public void MaxInstances( string[] typeNames, int instanceCount )
        {
            MaxInstances( typeNames, false, instanceCount );
        }

        public void MaxInstances( string typeName, bool includeSubclasses, int instanceCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxInstances, TypeSet.Empty.Add( typeName, includeSubclasses ), instanceCount ) );
        }

        public void MaxInstances( string typeName, int instanceCount )
        {
            MaxInstances( typeName, false, instanceCount );
        }

        /// <summary>
        /// The byte limit is already long, so it is stored with no conversion.
        /// </summary>
        public void MaxNewBytes( TypeSet typeSet, long byteCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxNewBytes, typeSet, byteCount ) );
        }

        public void MaxNewBytes( Type[] types, bool includeSubclasses, long byteCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxNewBytes, TypeSet.Empty.Add( types, includeSubclasses ), byteCount ) );
        }

        public void MaxNewBytes( Type[] types, long byteCount )
        {
            MaxNewBytes( types, false, byteCount );
        }

        /// <summary>
        /// Single Type with the flag, plus a long byte limit.
        /// </summary>
        public void MaxNewBytes( Type type, bool includeSubclasses, long byteCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxNewBytes, TypeSet.Empty.Add( type, includeSubclasses ), byteCount ) );
        }

        public void MaxNewBytes( Type type, long byteCount )
        {
            MaxNewBytes( type, false, byteCount );
        }

        public void MaxNewBytes( string[] typeNames, bool includeSubclasses, long byteCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxNewBytes, TypeSet.Empty.Add( typeNames, includeSubclasses ), byteCount ) );
        }

        public void MaxNewBytes( string[] typeNames, long byteCount )
        {
            MaxNewBytes( typeNames, false, byteCount );
        }

        public void MaxNewBytes( string typeName, bool includeSubclasses, long byteCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxNewBytes, TypeSet.Empty.Add( typeName, includeSubclasses ), byteCount ) );
        }

        public void MaxNewBytes( string typeName, long byteCount )
        {
            MaxNewBytes( typeName, false, byteCount );
        }

        /// <summary>
        /// Same layout as MaxNewBytes but tagged MaxBytes, so the consumer of GetEntries tells the
        /// two apart only by m_assertionType.
        /// </summary>
        public void MaxBytes( TypeSet typeSet, long byteCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxBytes, typeSet, byteCount ) );
        }

        public void MaxBytes( Type[] types, bool includeSubclasses, long byteCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxBytes, TypeSet.Empty.Add( types, includeSubclasses ), byteCount ) );
        }

        public void MaxBytes( Type[] types, long byteCount )
        {
            MaxBytes( types, false, byteCount );
        }

        public void MaxBytes( Type type, bool includeSubclasses, long byteCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxBytes, TypeSet.Empty.Add( type, includeSubclasses ), byteCount ) );
        }

        public void MaxBytes( Type type, long byteCount )
        {
            MaxBytes( type, false, byteCount );
        }

        /// <summary>
        /// Names, the flag, and a long byte limit go into one MaxBytes entry.
        /// </summary>
        public void MaxBytes( string[] typeNames, bool includeSubclasses, long byteCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxBytes, TypeSet.Empty.Add( typeNames, includeSubclasses ), byteCount ) );
        }

        public void MaxBytes( string[] typeNames, long byteCount )
        {
            MaxBytes( typeNames, false, byteCount );
        }

        public void MaxBytes( string typeName, bool includeSubclasses, long byteCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxBytes, TypeSet.Empty.Add( typeName, includeSubclasses ), byteCount ) );
        }

        public void MaxBytes( string typeName, long byteCount )
        {
            MaxBytes( typeName, false, byteCount );
        }

        /// <summary>
        /// The allocation count is an int and is widened into m_maxValue, just as the instance
        /// counts are.
        /// </summary>
        public void MaxAllocations( TypeSet typeSet, int allocationsCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxAllocations, typeSet, allocationsCount ) );
        }

        public void MaxAllocations( Type[] types, bool includeSubclasses, int allocationsCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxAllocations, TypeSet.Empty.Add( types, includeSubclasses ), allocationsCount ) );
        }

        public void MaxAllocations( Type[] types, int allocationsCount )
        {
            MaxAllocations( types, false, allocationsCount );
        }

        public void MaxAllocations( Type type, bool includeSubclasses, int allocationsCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxAllocations, TypeSet.Empty.Add( type, includeSubclasses ), allocationsCount ) );
        }

        public void MaxAllocations( Type type, int allocationsCount )
        {
            MaxAllocations( type, false, allocationsCount );
        }

        /// <summary>
        /// Name-based MaxAllocations; the forwarding overload below uses includeSubclasses false.
        /// </summary>
        public void MaxAllocations( string[] typeNames, bool includeSubclasses, int allocationsCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxAllocations, TypeSet.Empty.Add( typeNames, includeSubclasses ), allocationsCount ) );
        }

        public void MaxAllocations( string[] typeNames, int allocationsCount )
        {
            MaxAllocations( typeNames, false, allocationsCount );
        }

        public void MaxAllocations( string typeName, bool includeSubclasses, int allocationsCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxAllocations, TypeSet.Empty.Add( typeName, includeSubclasses ), allocationsCount ) );
        }

        public void MaxAllocations( string typeName, int allocationsCount )
        {
            MaxAllocations( typeName, false, allocationsCount );
        }

        /// <summary>
        /// Long byte limit tagged MaxAllocatedBytes; the parameter is named bytesCount here rather
        /// than byteCount.
        /// </summary>
        public void MaxAllocatedBytes( TypeSet typeSet, long bytesCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxAllocatedBytes, typeSet, bytesCount ) );
        }

        public void MaxAllocatedBytes( Type[] types, bool includeSubclasses, long bytesCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxAllocatedBytes, TypeSet.Empty.Add( types, includeSubclasses ), bytesCount ) );
        }

        public void MaxAllocatedBytes( Type[] types, long bytesCount )
        {
            MaxAllocatedBytes( types, false, bytesCount );
        }

        public void MaxAllocatedBytes( Type type, bool includeSubclasses, long bytesCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxAllocatedBytes, TypeSet.Empty.Add( type, includeSubclasses ), bytesCount ) );
        }

        public void MaxAllocatedBytes( Type type, long bytesCount )
        {
            MaxAllocatedBytes( type, false, bytesCount );
        }

        /// <summary>
        /// Builds the set from names with the given flag and stores bytesCount unchanged.
        /// </summary>
        public void MaxAllocatedBytes( string[] typeNames, bool includeSubclasses, long bytesCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxAllocatedBytes, TypeSet.Empty.Add( typeNames, includeSubclasses ), bytesCount ) );
        }

        public void MaxAllocatedBytes( string[] typeNames, long bytesCount )
        {
            MaxAllocatedBytes( typeNames, false, bytesCount );
        }

        public void MaxAllocatedBytes( string typeName, bool includeSubclasses, long bytesCount )
        {
            m_entries.Add( new Entry( AssertionType.MaxAllocatedBytes, TypeSet.Empty.Add( typeName, includeSubclasses ), bytesCount ) );
        }

        /// <summary>
        /// Last shorthand overload: it forwards with includeSubclasses false.
        /// </summary>
        public void MaxAllocatedBytes( string typeName, long bytesCount )
        {
            MaxAllocatedBytes( typeName, false, bytesCount );
        }

        /// <summary>
        /// Returns the live list itself, not a copy, unlike AssertionAttribute.GetTypes. Anything
        /// the caller changes in it, and any entries added afterwards, show up on both sides.
        /// </summary>
        internal List<Entry> GetEntries()
        {
            return m_entries;
        }
    }
}
