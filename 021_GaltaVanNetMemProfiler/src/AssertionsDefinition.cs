using System;
using System.Collections;

using GaltaVan.NetMemProfiler;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Holds the definition, i.e. the order and parameters, for a set of assertions.
	/// </summary>
	public sealed class AssertionsDefinition
	{
		/// <summary>
		/// One recorded assertion: its kind, the types it covers and, for the Max kinds, its limit.
		/// </summary>
		internal class Entry
		{
			internal AssertionType m_assertionType;
			internal TypeSet m_typeSet;
			/// <summary>
			/// Instance counts and byte counts share this field. It stays 0 for kinds built with
			/// the two-argument constructor, which carry no limit.
			/// </summary>
			internal long m_maxValue;

			/// <summary>
			/// Used by the No and Allow kinds; m_maxValue is left at its default of 0.
			/// </summary>
			internal Entry(
				AssertionType assertionType,
				TypeSet typeSet)
			{
				m_assertionType = assertionType;
				m_typeSet = typeSet;
			}

			/// <summary>
			/// Used by the Max kinds. An int instance count arrives here widened to long, so no
			/// value is lost.
			/// </summary>
			internal Entry(
				AssertionType assertionType,
				TypeSet typeSet,
				long maxValue)
			{
				m_assertionType = assertionType;
				m_typeSet = typeSet;
				m_maxValue = maxValue;
			}
		}

		/// <summary>
		/// The members have implicit values starting at 0. Reordering or inserting members
		/// renumbers them for anything that stores or compares the numeric value.
		/// </summary>
		internal enum AssertionType
		{
			NoNewInstances,
			AllowNewInstances,
			NoInstances,
			AllowInstances,
			MaxInstances,
			MaxBytes,
			MaxNewInstances,
			MaxNewBytes
		}

        /// <summary>
        /// Entries are kept in the order the methods are called. The class summary makes that order
        /// part of the definition. Repeated or conflicting calls each add their own entry; nothing
        /// is merged or rejected.
        /// </summary>
        private ArrayList m_entries = new ArrayList();

		/// <summary>
		/// Initializes a new instance of the AssertionsDefinition class.
		/// </summary>
		public AssertionsDefinition()
		{
		}

		/// <summary>
		/// Adds an assertion to assert that no new instances of any type are allocated.
		/// </summary>
		public void NoNewInstances()
		{
			// The only parameterless form. It covers every type through TypeSet.All; the other
			// kinds have no such form.
			m_entries.Add(new Entry(AssertionType.NoNewInstances, TypeSet.All));
		}

		/// <summary>
		/// Adds an assertion to assert that no new instances are allocated.
		/// </summary>
		/// <param name="typeSet">The set of types to apply the assertion to.</param>
		public void NoNewInstances(TypeSet typeSet)
		{
			// The given set is stored as it is, without copying or checking.
			m_entries.Add(new Entry(AssertionType.NoNewInstances, typeSet));
		}

		/// <summary>
		/// Adds an assertion to assert that no new instances are allocated.
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void NoNewInstances(Type[] types,bool includeSubclasses)
		{
			// The set is built by adding the given types to TypeSet.Empty. How null or duplicate
			// types are handled depends on TypeSet.Add.
			m_entries.Add(new Entry(AssertionType.NoNewInstances,TypeSet.Empty.Add(types,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that no new instances are allocated.
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		public void NoNewInstances(Type[] types)
		{
			// Overloads without includeSubclasses always pass false, so only the exact types are
			// covered.
			NoNewInstances(types,false);
		}

		/// <summary>
		/// Adds an assertion to assert that no new instances are allocated.
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void NoNewInstances(Type type,bool includeSubclasses)
		{
			// Single-type form of the previous overload; the same TypeSet.Add rules apply.
			m_entries.Add(new Entry(AssertionType.NoNewInstances,TypeSet.Empty.Add(type,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that no new instances are allocated.
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		public void NoNewInstances(Type type)
		{
			NoNewInstances(type,false);
		}

		/// <summary>
		/// Adds an assertion to assert that no new instances are allocated.
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void NoNewInstances(string[] typeNames, bool includeSubclasses)
		{
			// Types are matched by name here. Nothing checks whether the names resolve to loaded
			// types.
			m_entries.Add(new Entry(AssertionType.NoNewInstances,TypeSet.Empty.Add(typeNames,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that no new instances are allocated.
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		public void NoNewInstances(string[] typeNames)
		{
			NoNewInstances(typeNames,false);
		}

		/// <summary>
		/// Adds an assertion to assert that no new instances are allocated.
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void NoNewInstances(string typeName, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoNewInstances,TypeSet.Empty.Add(typeName,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that no new instances are allocated.
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		public void NoNewInstances(string typeName)
		{
			NoNewInstances(typeName,false);
		}

		/// <summary>
		/// Adds an assertion to assert that no instances are used (only use this assertion if 
		/// the test its self performs cleanup tasks).
		/// </summary>
		/// <param name="typeSet">The set of types to apply the assertion to.</param>
		public void NoInstances(TypeSet typeSet)
		{
			// Like NoNewInstances, but the entry kind means instances left over count too. It only
			// suits tests that clean up after themselves.
			m_entries.Add(new Entry(AssertionType.NoInstances,typeSet));
		}

		/// <summary>
		/// Adds an assertion to assert that no instances are used (only use this assertion if 
		/// the test its self performs cleanup tasks).
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void NoInstances(Type[] types,bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoInstances,TypeSet.Empty.Add(types,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that no instances are used (only use this assertion if 
		/// the test its self performs cleanup tasks).
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		public void NoInstances(Type[] types)
		{
			NoInstances(types,false);
		}

		/// <summary>
		/// Adds an assertion to assert that no instances are used (only use this assertion if 
		/// the test its self performs cleanup tasks).
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void NoInstances(Type type,bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoInstances,TypeSet.Empty.Add(type,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that no instances are used (only use this assertion if 
		/// the test its self performs cleanup tasks).
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		public void NoInstances(Type type)
		{
			NoInstances(type,false);
		}

		/// <summary>
		/// Adds an assertion to assert that no instances are used (only use this assertion if 
		/// the test its self performs cleanup tasks).
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void NoInstances(string[] typeNames, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoInstances,TypeSet.Empty.Add(typeNames,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that no instances are used (only use this assertion if 
		/// the test its self performs cleanup tasks).
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		public void NoInstances(string[] typeNames)
		{
			NoInstances(typeNames,false);
		}

		/// <summary>
		/// Adds an assertion to assert that no instances are used (only use this assertion if 
		/// the test its self performs cleanup tasks).
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void NoInstances(string typeName, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoInstances,TypeSet.Empty.Add(typeName,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that no instances are used (only use this assertion if 
		/// the test its self performs cleanup tasks).
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		public void NoInstances(string typeName)
		{
			NoInstances(typeName,false);
		}

		/// <summary>
		/// Adds an assertion to assert that new instances may be left over from the test.
		/// </summary>
		/// <param name="typeSet">The set of types to apply the assertion to.</param>
		public void AllowNewInstances(TypeSet typeSet)
		{
			// The Allow kinds store no limit, so the entry's maximum stays 0 and carries no
			// meaning for them.
			m_entries.Add(new Entry(AssertionType.AllowNewInstances,typeSet));
		}

		/// <summary>
		/// Adds an assertion to assert that new instances may be left over from the test.
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void AllowNewInstances(Type[] types,bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowNewInstances,TypeSet.Empty.Add(types,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that new instances may be left over from the test.
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		public void AllowNewInstances(Type[] types)
		{
			AllowNewInstances(types,false);
		}

		/// <summary>
		/// Adds an assertion to assert that new instances may be left over from the test.
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void AllowNewInstances(Type type,bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowNewInstances,TypeSet.Empty.Add(type,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that new instances may be left over from the test.
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		public void AllowNewInstances(Type type)
		{
			AllowNewInstances(type,false);
		}

		/// <summary>
		/// Adds an assertion to assert that new instances may be left over from the test.
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void AllowNewInstances(string[] typeNames, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowNewInstances,TypeSet.Empty.Add(typeNames,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that new instances may be left over from the test.
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		public void AllowNewInstances(string[] typeNames)
		{
			AllowNewInstances(typeNames,false);
		}

		/// <summary>
		/// Adds an assertion to assert that new instances may be left over from the test.
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void AllowNewInstances(string typeName, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowNewInstances,TypeSet.Empty.Add(typeName,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that new instances may be left over from the test.
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		public void AllowNewInstances(string typeName)
		{
			AllowNewInstances(typeName,false);
		}

		/// <summary>
		/// Adds an assertion to assert that instances may be left over from the test.
		/// </summary>
		/// <param name="typeSet">The set of types to apply the assertion to.</param>
		public void AllowInstances(TypeSet typeSet)
		{
			// Allows left-over instances whether the test created them or not. AllowNewInstances
			// covers only new ones.
			m_entries.Add(new Entry(AssertionType.AllowInstances,typeSet));
		}

		/// <summary>
		/// Adds an assertion to assert that instances may be left over from the test.
		/// </summary>
		/// <param name="types">The type to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void AllowInstances(Type[] types,bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowInstances,TypeSet.Empty.Add(types,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that instances may be left over from the test.
		/// </summary>
		/// <param name="types">The type to apply the assertion to.</param>
		public void AllowInstances(Type[] types)
		{
			AllowInstances(types,false);
		}

		/// <summary>
		/// Adds an assertion to assert that instances may be left over from the test.
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void AllowInstances(Type type,bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowInstances,TypeSet.Empty.Add(type,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that instances may be left over from the test.
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		public void AllowInstances(Type type)
		{
			AllowInstances(type,false);
		}

		/// <summary>
		/// Adds an assertion to assert that instances may be left over from the test.
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void AllowInstances(string[] typeNames, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowInstances,TypeSet.Empty.Add(typeNames,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that instances may be left over from the test.
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		public void AllowInstances(string[] typeNames)
		{
			AllowInstances(typeNames,false);
		}

		/// <summary>
		/// Adds an assertion to assert that instances may be left over from the test.
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		public void AllowInstances(string typeName, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowInstances,TypeSet.Empty.Add(typeName,includeSubclasses)));
		}

		/// <summary>
		/// Adds an assertion to assert that instances may be left over from the test.
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		public void AllowInstances(string typeName)
		{
			AllowInstances(typeName,false);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed number of new instances.
		/// </summary>
		/// <param name="typeSet">The set of types to apply the assertion to.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxNewInstances(TypeSet typeSet,int instanceCount)
		{
			// The count is cast to long only to share m_maxValue with byte limits. The value is
			// not range-checked, so zero or negative counts are stored as given.
			m_entries.Add(new Entry(AssertionType.MaxNewInstances,typeSet, (long) instanceCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed number of new instances.
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxNewInstances(Type[] types,bool includeSubclasses,int instanceCount)
		{
			// Same widening as above; the set comes from TypeSet.Empty with the given types added.
			m_entries.Add(new Entry(AssertionType.MaxNewInstances,TypeSet.Empty.Add(types,includeSubclasses), (long) instanceCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed number of new instances.
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxNewInstances(Type[] types,int instanceCount)
		{
			MaxNewInstances(types,false,instanceCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed number of new instances.
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxNewInstances(Type type,bool includeSubclasses,int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewInstances,TypeSet.Empty.Add(type,includeSubclasses), (long) instanceCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed number of new instances.
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxNewInstances(Type type,int instanceCount)
		{
			MaxNewInstances(type,false,instanceCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed number of new instances.
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxNewInstances(string[] typeNames,bool includeSubclasses,int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewInstances,TypeSet.Empty.Add(typeNames,includeSubclasses), (long) instanceCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed number of new instances.
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxNewInstances(string[] typeNames,int instanceCount)
		{
			MaxNewInstances(typeNames,false,instanceCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed number of new instances.
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxNewInstances(string typeName,bool includeSubclasses,int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewInstances,TypeSet.Empty.Add(typeName,includeSubclasses), (long) instanceCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed number of new instances.
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxNewInstances(string typeName,int instanceCount)
		{
			MaxNewInstances(typeName,false,instanceCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed amount of instances tat can exist at the same time.
		/// </summary>
		/// <param name="typeSet">The set of types to apply the assertion to.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxInstances(TypeSet typeSet,int instanceCount)
		{
			// Limits instances alive at the same time, not the number created. The cast has the
			// same purpose as for MaxNewInstances.
			m_entries.Add(new Entry(AssertionType.MaxInstances,typeSet, (long) instanceCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed amount of instances tat can exist at the same time.
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxInstances(Type[] types,bool includeSubclasses, int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxInstances, TypeSet.Empty.Add(types,includeSubclasses),(long)instanceCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed amount of instances tat can exist at the same time.
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxInstances(Type[] types, int instanceCount)
		{
			MaxInstances(types,false,instanceCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed amount of instances tat can exist at the same time.
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxInstances(Type type, bool includeSubclasses, int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxInstances, TypeSet.Empty.Add(type,includeSubclasses),(long)instanceCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed amount of instances tat can exist at the same time.
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxInstances(Type type, int instanceCount)
		{
			MaxInstances(type,false,instanceCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed amount of instances tat can exist at the same time.
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxInstances(string[] typeNames, bool includeSubclasses,int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxInstances, TypeSet.Empty.Add(typeNames,includeSubclasses),(long)instanceCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed amount of instances tat can exist at the same time.
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxInstances(string[] typeNames, int instanceCount)
		{
			MaxInstances(typeNames,false,instanceCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed amount of instances tat can exist at the same time.
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxInstances(string typeName, bool includeSubclasses,int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxInstances, TypeSet.Empty.Add(typeName,includeSubclasses),(long)instanceCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum allowed amount of instances tat can exist at the same time.
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		/// <param name="instanceCount">The maximum number of instances.</param>
		public void MaxInstances(string typeName, int instanceCount)
		{
			MaxInstances(typeName,false,instanceCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of added object instances (in bytes).
		/// </summary>
		/// <param name="typeSet">The set of types to apply the assertion to.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxNewBytes(TypeSet typeSet,long byteCount)
		{
			// Byte limits are already long and go into m_maxValue unchanged.
			m_entries.Add(new Entry(AssertionType.MaxNewBytes,typeSet,byteCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of added object instances (in bytes).
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxNewBytes(Type[] types,bool includeSubclasses,long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewBytes,TypeSet.Empty.Add(types,includeSubclasses),byteCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of added object instances (in bytes).
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxNewBytes(Type[] types, long byteCount)
		{
			MaxNewBytes(types,false,byteCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of added object instances (in bytes).
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxNewBytes(Type type,bool includeSubclasses,long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewBytes,TypeSet.Empty.Add(type,includeSubclasses),byteCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of added object instances (in bytes).
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxNewBytes(Type type,long byteCount)
		{
			MaxNewBytes(type,false,byteCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of added object instances (in bytes).
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxNewBytes(string[] typeNames,bool includeSubclasses,long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewBytes,TypeSet.Empty.Add(typeNames,includeSubclasses),byteCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of added object instances (in bytes).
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxNewBytes(string[] typeNames, long byteCount)
		{
			MaxNewBytes(typeNames,false,byteCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of added object instances (in bytes).
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxNewBytes(string typeName,bool includeSubclasses,long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewBytes,TypeSet.Empty.Add(typeName,includeSubclasses),byteCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of added object instances (in bytes).
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxNewBytes(string typeName,long byteCount)
		{
			MaxNewBytes(typeName,false,byteCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of object instances (in bytes).
		/// </summary>
		/// <param name="typeSet">The set of types to apply the assertion to.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxBytes(TypeSet typeSet,long byteCount)
		{
			// Total size of all matching instances, not just new ones. Objects left from earlier
			// work therefore count toward this limit.
			m_entries.Add(new Entry(AssertionType.MaxBytes,typeSet,byteCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of object instances (in bytes).
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxBytes(Type[] types,bool includeSubclasses,long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxBytes,TypeSet.Empty.Add(types,includeSubclasses),byteCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of object instances (in bytes).
		/// </summary>
		/// <param name="types">The types to apply the assertion to.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxBytes(Type[] types, long byteCount)
		{
			MaxBytes(types,false,byteCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of object instances (in bytes).
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxBytes(Type type,bool includeSubclasses,long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxBytes,TypeSet.Empty.Add(type,includeSubclasses),byteCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of object instances (in bytes).
		/// </summary>
		/// <param name="type">The type to apply the assertion to.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxBytes(Type type,long byteCount)
		{
			MaxBytes(type,false,byteCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of object instances (in bytes).
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxBytes(string[] typeNames,bool includeSubclasses,long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxBytes,TypeSet.Empty.Add(typeNames,includeSubclasses),byteCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of object instances (in bytes).
		/// </summary>
		/// <param name="typeNames">The type names to apply the assertion to.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxBytes(string[] typeNames, long byteCount)
		{
			MaxBytes(typeNames,false,byteCount);
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of object instances (in bytes).
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		/// <param name="includeSubclasses">Specifies if the assert should be applied also to subclasses.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxBytes(string typeName,bool includeSubclasses,long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxBytes,TypeSet.Empty.Add(typeName,includeSubclasses),byteCount));
		}

		/// <summary>
		/// Adds an assertion to specify the maximum total size of object instances (in bytes).
		/// </summary>
		/// <param name="typeName">The type name to apply the assertion to.</param>
		/// <param name="byteCount">The maximum total amount of bytes.</param>
		public void MaxBytes(string typeName,long byteCount)
		{
			MaxBytes(typeName,false,byteCount);
		}

		/// <summary>
		/// Returns the internal list itself, in call order. Each item is an Entry.
		/// </summary>
		internal ArrayList GetEntries()
		{
			return m_entries;
		}
	}
}
