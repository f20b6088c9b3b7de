/*
 * Keeps a set of TypeInstanceId values in a single object field whose runtime type records the
 * current representation. Add moves the set through its states: null when empty, then a boxed
 * single item, then a BinarySet of two items, then whatever the array-based set hands back. A
 * HashSet may be swapped for a DynamicHashSet on insert, but only when a BallooningHint is given.
 * Every other member type-tests the field in the same order and delegates to the matching
 * representation, ending with an unchecked cast to DynamicHashSet.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Linq;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Collections
{
    /// <summary>
    /// A set of <see cref="TypeInstanceId"/> that is optimized for being either small (0 or 1 elements) or large (using a <see cref="HashSet{T}"/> internally).
    /// </summary>
    /// <remarks>
    /// <para>
    /// This collection is useful for scenarios where the collection is either typically small, or typically large.
    /// This is because the <see cref="TypeInstanceIdCompactSet"/> switches between two different internal representations: 
    /// a "compact" array-based representation, or a hash-set-based representation.  The former uses less memory
    /// for small sets, the latter offers constant rather than linear performance for operations like <see cref="Contains"/>
    /// on large sets.
    /// </para>
    /// <para>
    /// This collection also has a special optimization for sizes of 0 or 1, since a large number of sets in most applications
    /// have these sizes.
    /// </para>
    /// <para>
    /// This is an internal type, its public API is available through <see cref="ICollection{T}"/>.
    /// </para>
    /// </remarks>
   internal struct TypeInstanceIdCompactSet : ICollection<TypeInstanceId>
    {
        /// <summary>
        /// Since the struct is copied by value, a copy made before an Add or Remove keeps the old
        /// field value, though it still shares any mutable set object with the original.
        /// </summary>
        private object set;

        internal bool Add(BallooningHint hint, TypeInstanceId item)
        {
            if (this.set == null)
            {
                // One item is stored boxed in the field itself, so no collection is allocated for
                // it.
                this.set = item;
                return true;
            }
            else if(this.set is TypeInstanceId)
            {
                TypeInstanceId oldItem = (TypeInstanceId)this.set;
                // Adding the item already held changes nothing and returns false.
                if(oldItem != item)
                {
                    // The second distinct item moves the set to a two-item BinarySet holding the
                    // old item first.
                    this.set = new CompactSet<TypeInstanceId>.BinarySet() { A = oldItem, B = item };
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if(this.set is CompactSet<TypeInstanceId>.CompactSetArray arraySet)
            {
                // The array set picks its own next representation and returns it through newSet.
                // That value may be the same object or a replacement, and it is stored only when
                // the item was actually added.
                if(arraySet.Add(item, out object newSet))
                {
                    this.set = newSet;
                    return true;
                }
                else
                {
                    return false;
                }                
            }
            else if(this.set is HashSet<TypeInstanceId> set)
            {
                if(set.Add(item))
                {
                    // Conversion is checked only after a successful insert and only when a hint is
                    // passed. The public Add overloads pass null, so through them a HashSet never
                    // becomes a DynamicHashSet. The DynamicHashSet is built from the existing
                    // HashSet.
                    if(hint != null && DynamicHashSet.CheckAndMaybeConvert(hint, set.Count))
                    {
                        this.set = new DynamicHashSet(hint, set);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // This cast has no type test, so it relies on the earlier branches having ruled
                // out null, a single item, an array set and a HashSet.
                return ((DynamicHashSet)this.set).Add(item);
            }
        }

        public bool Remove(TypeInstanceId item)
        {
            if(this.set == null)
            {
                return false;
            } else if(this.set is TypeInstanceId)
            {
                // Removing the only item returns the set to null, so Count and enumeration then
                // take their empty branches.
                if((TypeInstanceId)this.set == item)
                {
                    this.set = null;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if(this.set is CompactSet<TypeInstanceId>.CompactSetArray arraySet)
            {
                // As in Add, the array set returns the representation to keep after the removal.
                if(arraySet.Remove(item, out object newSet))
                {
                    this.set = newSet;
                    return true;
                }
                else 
                {
                    return false;
                }
            }
            else if(this.set is HashSet<TypeInstanceId> set)
            {
                // Removal never goes back to a compact form; the HashSet stays even when it is
                // left with one item or none.
                bool result = set.Remove(item);
                return result;
            }
            else
            {
                return ((DynamicHashSet)this.set).Remove(item);
            }
        }

        public IEnumerator<TypeInstanceId> GetEnumerator()
        {
            if (this.set == null)
            {
                return ((IEnumerable<TypeInstanceId>)ArrayUtilities<TypeInstanceId>.Empty).GetEnumerator();
            }
            else if(this.set is TypeInstanceId)
            {
                // Each call allocates a one-element array to enumerate the boxed item.
                return ((IEnumerable<TypeInstanceId>)new [] {(TypeInstanceId)this.set}).GetEnumerator();
            }
            else if(this.set is CompactSet<TypeInstanceId>.CompactSetArray arraySet)
            {
                return arraySet.GetEnumerator();
            }
            else if(this.set is HashSet<TypeInstanceId> set)
            {
                return set.GetEnumerator();
            }
            else
            {
                return ((DynamicHashSet)this.set).GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Add(TypeInstanceId item)
        {
            // With no hint, a large set stays a plain HashSet.
            return Add(null, item);
        }

        void ICollection<TypeInstanceId>.Add(TypeInstanceId item)
        {
            // ICollection's Add returns void, so whether the item was new is discarded.
            Add(null, item);
        }

        public void Clear()
        {
            // Dropping the reference empties this set, while a set object shared with a copy is
            // left as it was.
            this.set = null;
        }

        public bool Contains(TypeInstanceId item)
        {
            if(this.set == null)
            {
                return false;
            }
            else if(this.set is TypeInstanceId)
            {
                return (TypeInstanceId)this.set == item;
            }
            else if(this.set is CompactSet<TypeInstanceId>.CompactSetArray arraySet)
            {
                return arraySet.Contains(item);
            }
            else if(this.set is HashSet<TypeInstanceId> set)
            {
                return set.Contains(item);
            }
            else
            {
                return ((DynamicHashSet)this.set).Contains(item);
            }
        }

        public void CopyTo(TypeInstanceId[] array, int arrayIndex)
        {
            // An empty set writes nothing, and a single item writes only array[arrayIndex].
            if(this.set != null)
            {
                if(this.set is TypeInstanceId)
                {
                    array[arrayIndex] = (TypeInstanceId)this.set;
                } 
                else if(this.set is CompactSet<TypeInstanceId>.CompactSetArray arraySet)
                {
                     arraySet.CopyTo(array, arrayIndex);
                } 
                else if(this.set is HashSet<TypeInstanceId> set)
                {
                    set.CopyTo(array, arrayIndex);
                } 
                else
                {
                    ((DynamicHashSet)this.set).CopyTo(array, arrayIndex);
                }
            }
        }
        
        public int Count
        {
            get
            {
                if(this.set  == null)
                {
                    return 0;
                }
                else if(this.set is TypeInstanceId)
                {
                    return 1;
                }
                else if(this.set is CompactSet<TypeInstanceId>.CompactSetArray arraySet)
                {
                    return arraySet.Count;
                }
                else if(this.set is HashSet<TypeInstanceId> set)
                {
                    return set.Count;
                }
                else
                {
                    return ((DynamicHashSet)this.set).Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                // Add, Remove and Clear all change the set, so it is never read-only.
                return false;
            }
        }        
    }
}
