/*
 * SmallList<T> keeps a whole list in the one field aa. That field is null when the list is empty,
 * the bare item when it holds one non-null item, a T[] for a few items, or a List<T> once the list
 * grows, and every member first tests which of these shapes aa has. Add and Append move the list
 * up through the shapes, while Remove, RemoveAt and Clear bring it down. PrefixedUnit and
 * ConstantUnit both derive from qz: PrefixedUnit has factor 1.0 along one of nine dimensions and
 * an optional prefix, its WithPrefix builds a ConstantUnit, and ConstantUnit's WithPrefix builds
 * an Nq. Copies of a SmallList refer to the same T[] or List<T>, so a write through one copy's
 * indexer shows in the other, while a bare item is not shared.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GaltaVan.Collections;

namespace Units
{
    public partial struct SmallList<T> : System.Collections.Generic.IList<T>
    {
        /// <summary>
        /// A null list gives an empty SmallList, a one-item list is stored bare unless the item is
        /// null, and anything else is handed to cS.b.
        /// </summary>
        public SmallList(System.Collections.Generic.IList<T> items)
        {
            if (items != null)
            {
                // The null check keeps a null item out of the bare shape, because a null aa would
                // read back as an empty list.
                if (items.Count == 1 && items[0] != null)
                {
                    aa = items[0];
                }
                else
                {
                    // Zero items, two or more items, or a single null item all come here, and aa
                    // holds whatever cS.b returns.
                    aa = cS.b(items);
                }
            }
            else
            {
                aa = null;
            }
        }

        /// <summary>
        /// Items returns the stored List&lt;T&gt; or T[] itself, so writes through it change this
        /// SmallList. For a bare item it builds a new one-element array on each call, so writes to
        /// that array are lost, and an empty list gives ArrayUtilities&lt;T&gt;.Empty.
        /// </summary>
        public System.Collections.Generic.IList<T> Items
        {
            get
            {
                // Both T[] and List<T> implement IList<T>, so this one cast covers both multi-item
                // shapes.
                System.Collections.Generic.IList<T> list = aa as System.Collections.Generic.IList<T>;
                if (list != null)
                {
                    return list;
                }
                if (aa != null)
                {
                    return new T[1] { (T)aa };
                }
                return ArrayUtilities<T>.Empty;
            }
        }

        /// <summary>
        /// IndexOf hands off to List&lt;T&gt;.IndexOf or Array.IndexOf. For a bare item it compares
        /// with the comparer z and gives 0 on a match, and it gives -1 otherwise, as it does on an
        /// empty list.
        /// </summary>
        public int IndexOf(T item)
        {
            if (aa != null)
            {
                System.Collections.Generic.List<T> list = aa as System.Collections.Generic.List<T>;
                if (list != null)
                {
                    return list.IndexOf(item);
                }
                T[] array = aa as T[];
                if (array != null)
                {
                    return System.Array.IndexOf(array, item);
                }
                if (!SmallList<T>.z.Equals((T)aa, item))
                {
                    return -1;
                }
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Every call throws NotSupportedException, and a null item gets its own message.
        /// </summary>
        public void Insert(int index, T item)
        {
            if ((object)item == null)
            {
                throw new NotSupportedException("Cannot add null items");
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// RemoveAt does nothing on an empty list. For a bare item only index 0 clears aa, and any
        /// other index is ignored without an error.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (aa == null)
            {
                return;
            }
            System.Collections.Generic.List<T> list = aa as System.Collections.Generic.List<T>;
            if (list != null)
            {
                list.RemoveAt(index);
                return;
            }
            T[] array = aa as T[];
            if (array != null)
            {
                // cS.P takes the array by ref, so the array it leaves behind is written back into
                // aa. A short array is not turned back into a bare item here.
                cS.P(ref array, index);
                aa = array;
            }
            else if (index == 0)
            {
                aa = null;
            }
        }

        /// <summary>
        /// The getter indexes a List&lt;T&gt; or T[] directly, so an out-of-range index there
        /// throws from those types. Only the empty and bare-item shapes throw
        /// ArgumentOutOfRangeException from here, the bare item for any index but 0.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (aa != null)
                {
                    System.Collections.Generic.List<T> list = aa as System.Collections.Generic.List<T>;
                    if (list != null)
                    {
                        return list[index];
                    }
                    T[] array = aa as T[];
                    if (array != null)
                    {
                        return array[index];
                    }
                    if (index == 0)
                    {
                        return (T)aa;
                    }
                }
                throw new ArgumentOutOfRangeException("index");
            }
            // The setter writes into a List<T> or T[] in place without changing its shape. On an
            // empty list every index throws, because there is no slot to write.
            set
            {
                if (aa != null)
                {
                    System.Collections.Generic.List<T> list = aa as System.Collections.Generic.List<T>;
                    if (list != null)
                    {
                        list[index] = value;
                        return;
                    }
                    else
                    {
                        T[] array = aa as T[];
                        if (array != null)
                        {
                            array[index] = value;
                            return;
                        }
                        else if (index == 0)
                        {
                            // Setting index 0 on a bare item replaces it bare; a null value is
                            // wrapped in an array, because a null aa means empty.
                            aa = (object)value != null ? (object)value : new T[1] { value };
                            return;
                        }
                    }
                }
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Add promotes the shape one step at a time: empty becomes a bare item (or a one-element
        /// array for null), a bare item becomes a two-element array, a shorter array becomes
        /// whatever cS.B returns, and an array of four or more becomes a List&lt;T&gt;. For
        /// example, with an array of four items Add copies them into a new List&lt;T&gt; and adds
        /// the fifth there.
        /// </summary>
        public void Add(T item)
        {
            if (aa == null)
            {
                if ((object)item != null)
                {
                    aa = item;
                }
                else
                {
                    aa = new T[1] { item };
                }
                return;
            }
            System.Collections.Generic.List<T> list = aa as System.Collections.Generic.List<T>;
            if (list != null)
            {
                list.Add(item);
                return;
            }
            T[] array = aa as T[];
            if (array != null)
            {
                if (array.Length >= 4)
                {
                    System.Collections.Generic.List<T> list2 = new System.Collections.Generic.List<T>(array);
                    list2.Add(item);
                    aa = list2;
                }
                else
                {
                    aa = cS.B(array, item);
                }
            }
            else
            {
                // Here aa is a bare item, so it and the new item, which may be null, become a
                // two-element array.
                aa = new T[2] { (T)aa, item };
            }
        }

        /// <summary>
        /// Append follows the same steps as Add but returns a new SmallList and never assigns this
        /// one's aa. A List&lt;T&gt; is copied first so the result does not share it, while in the
        /// array case the result holds whatever cS.B returns.
        /// </summary>
        public SmallList<T> Append(T item)
        {
            if (aa == null)
            {
                if ((object)item != null)
                {
                    return new SmallList<T>
                    {
                        aa = item
                    };
                }
                return new SmallList<T>
                {
                    aa = new T[1] { item }
                };
            }
            System.Collections.Generic.List<T> list = aa as System.Collections.Generic.List<T>;
            if (list != null)
            {
                System.Collections.Generic.List<T> list2 = new System.Collections.Generic.List<T>(list);
                list2.Add(item);
                return new SmallList<T>
                {
                    aa = list2
                };
            }
            T[] array = aa as T[];
            if (array != null)
            {
                if (array.Length >= 4)
                {
                    System.Collections.Generic.List<T> list3 = new System.Collections.Generic.List<T>(array);
                    list3.Add(item);
                    return new SmallList<T>
                    {
                        aa = list3
                    };
                }
                return new SmallList<T>
                {
                    aa = cS.B(array, item)
                };
            }
            return new SmallList<T>
            {
                aa = new T[2] { (T)aa, item }
            };
        }

        /// <summary>
        /// Clear only drops the reference, so a List&lt;T&gt; or array that another copy of this
        /// struct refers to keeps its items.
        /// </summary>
        public void Clear()
        {
            aa = null;
        }

        /// <summary>
        /// Contains makes the same three-way test as IndexOf. List&lt;T&gt;.Contains, Array.IndexOf
        /// and z all compare with the default equality for T.
        /// </summary>
        public bool Contains(T item)
        {
            if (aa != null)
            {
                System.Collections.Generic.List<T> list = aa as System.Collections.Generic.List<T>;
                if (list != null)
                {
                    return list.Contains(item);
                }
                T[] array = aa as T[];
                if (array != null)
                {
                    return System.Array.IndexOf(array, item) >= 0;
                }
                return SmallList<T>.z.Equals((T)aa, item);
            }
            return false;
        }

        /// <summary>
        /// CopyTo writes Count items starting at arrayIndex and writes nothing for an empty list. A
        /// destination without room makes the List&lt;T&gt;.CopyTo call, Array.Copy or the single
        /// indexed write throw.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (aa != null)
            {
                System.Collections.Generic.List<T> list = aa as System.Collections.Generic.List<T>;
                if (list != null)
                {
                    list.CopyTo(array, arrayIndex);
                    return;
                }
                T[] items = aa as T[];
                if (items != null)
                {
                    System.Array.Copy((System.Array)items, 0, (System.Array)array, arrayIndex, items.Length);
                }
                else
                {
                    array[arrayIndex] = (T)aa;
                }
            }
        }

        /// <summary>
        /// Count is 0 for a null aa and 1 for a bare item, which is why a null item is never stored
        /// bare.
        /// </summary>
        public int Count
        {
            get
            {
                if (aa != null)
                {
                    System.Collections.Generic.List<T> list = aa as System.Collections.Generic.List<T>;
                    if (list != null)
                    {
                        return list.Count;
                    }
                    T[] array = aa as T[];
                    if (array != null)
                    {
                        return array.Length;
                    }
                    return 1;
                }
                return 0;
            }
        }

        public bool IsReadOnly => false;

        /// <summary>
        /// Remove returns whether an item was removed. A matching bare item leaves aa null, which
        /// means empty.
        /// </summary>
        public bool Remove(T item)
        {
            if (aa != null)
            {
                System.Collections.Generic.List<T> list = aa as System.Collections.Generic.List<T>;
                if (list != null)
                {
                    return list.Remove(item);
                }
                T[] array = aa as T[];
                if (array != null)
                {
                    // cS.v works on the array by ref, and the array it leaves is stored back so
                    // that aa follows any replacement.
                    bool result = cS.v(ref array, item);
                    aa = array;
                    return result;
                }
                if (SmallList<T>.z.Equals((T)aa, item))
                {
                    aa = null;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// AddRange calls Add once per item, so a long sequence passes through each shape Add would
        /// reach, one item at a time.
        /// </summary>
        public void AddRange(System.Collections.Generic.IEnumerable<T> items)
        {
            System.Collections.Generic.IEnumerable<T> enumerable = items;
            foreach (T item in enumerable)
            {
                Add(item);
            }
        }

        /// <summary>
        /// GetEnumerator returns the List&lt;T&gt; or array enumerator boxed as
        /// IEnumerator&lt;T&gt;, a SingleListEnumerator for a bare item, and the enumerator of
        /// ArrayUtilities&lt;T&gt;.Empty when empty. Changing a List&lt;T&gt; while enumerating it
        /// makes its enumerator throw.
        /// </summary>
        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            if (aa != null)
            {
                System.Collections.Generic.List<T> list = aa as System.Collections.Generic.List<T>;
                if (list != null)
                {
                    return list.GetEnumerator();
                }
                T[] array = aa as T[];
                if (array != null)
                {
                    System.Collections.Generic.IList<T> list2 = array;
                    return list2.GetEnumerator();
                }
                return new SingleListEnumerator((T)aa);
            }
            System.Collections.Generic.IList<T> list3 = ArrayUtilities<T>.Empty;
            return list3.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// O is set to the default value, which is an empty list because aa starts null. z is set
        /// to EqualityComparer&lt;T&gt;.Default for the bare-item comparisons.
        /// </summary>
        static SmallList()
        {
            SmallList<T>.O = default(SmallList<T>);
            SmallList<T>.z = System.Collections.Generic.EqualityComparer<T>.Default;
        }

        private partial struct SingleListEnumerator : System.Collections.Generic.IEnumerator<T>, IDisposable, System.Collections.IEnumerator
        {
            /// <summary>
            /// Current throws InvalidOperationException before the first MoveNext. Because d stays
            /// 0 after the end, Current still returns the value then.
            /// </summary>
            public T Current
            {
                get
                {
                    if (d != 0)
                    {
                        throw new System.InvalidOperationException();
                    }
                    return u;
                }
            }

            /// <summary>
            /// The enumerator yields its one value once. d starts at -1, the first MoveNext sets it
            /// to 0 and returns true, later calls return false and leave it at 0, and Reset puts it
            /// back to -1.
            /// </summary>
            internal SingleListEnumerator(T value)
            {
                u = value;
                d = -1;
            }

            public void Dispose()
            {
            }

            object System.Collections.IEnumerator.Current => Current;

            public bool MoveNext()
            {
                if (d == -1)
                {
                    d = 0;
                    return true;
                }
                return false;
            }

            public void Reset()
            {
                d = -1;
            }
        }
    }

    internal sealed partial class PrefixedUnit : qz
    {
        /// <summary>
        /// PrefixedUnit is a unit with factor 1.0 whose dimension array has a single 1.0 at the
        /// position given by dimension. This constructor sets the prefix X to NONE.
        /// </summary>
        internal PrefixedUnit(string symbol, string name, string unabbreviatedName, NN kind, int dimension)
          : base(1.0, CreateDimensions(dimension), true, false, unabbreviatedName, kind)
        {
            A = symbol;
            X = GaltaVan.Util.Prefix.NONE;
        }
        /// <summary>
        /// This constructor stores the prefix and then throws ArgumentException when prefix.v is
        /// false. A and X are already set by then, but the object is never handed out.
        /// </summary>
        internal PrefixedUnit(string symbol, string name, string unabbreviatedName, NN kind, GaltaVan.Util.Prefix prefix, int dimension)
          : base(1.0, CreateDimensions(dimension), true, false, unabbreviatedName, kind)
        {
            A = symbol;
            X = prefix;
            if (!prefix.v)
            {
                throw new System.ArgumentException("Prefix must be valid");
            }
        }

        /// <summary>
        /// CreateDimensions builds nine zeros and sets one of them to 1.0, so index must be 0 to 8.
        /// For index 2 the result is {0, 0, 1, 0, 0, 0, 0, 0, 0}. Any other index throws
        /// IndexOutOfRangeException while the base constructor's arguments are still being built.
        /// </summary>
        private static double[] CreateDimensions(int index)
        {
            double[] array = new double[9];
            array[index] = 1.0;
            return array;
        }

        /// <summary>
        /// FormatName and FormatSymbol give the same text: the symbol A, preceded by the string
        /// from Prefix.s when withPrefix is true and X is not NONE. The form argument does not
        /// change the result.
        /// </summary>
        public override string FormatName(bool withPrefix, NM form)
        {
            if (withPrefix && X != GaltaVan.Util.Prefix.NONE)
            {
                return GaltaVan.Util.Prefix.s(X) + A;
            }
            return A;
        }

        public override string FormatSymbol(bool withPrefix, NM form)
        {
            if (withPrefix && X != GaltaVan.Util.Prefix.NONE)
            {
                return GaltaVan.Util.Prefix.s(X) + A;
            }
            return A;
        }

        /// <summary>
        /// WithPrefix returns this when the prefix equals b. Otherwise it makes one qz.Lf from this
        /// unit, 1.0 and the prefix, and returns a ConstantUnit with the same symbol, an empty name
        /// and the factor from Prefix.Q(prefix, 1.0, b).
        /// </summary>
        public override qz WithPrefix(GaltaVan.Util.Prefix prefix)
        {
            if (prefix == b)
            {
                return this;
            }
            string symbol = A;
            string name = "";
            string bUnabbreviated = b_;
            qz.Lf[] units = new qz.Lf[1]
            {
        new qz.Lf(this, 1.0, prefix)
            };
            return new ConstantUnit(symbol, name, bUnabbreviated, units, GaltaVan.Util.Prefix.Q(prefix, 1.0, b));
        }

        /// <summary>
        /// A PrefixedUnit reports factor 1.0, its own prefix X, and THOUSAND_PREFIXES as its
        /// allowed prefixes.
        /// </summary>
        [SpecialName]
        public override double GetFactor() => 1.0;

        [SpecialName]
        public override GaltaVan.Util.Prefix GetPrefix() => X;

        public override GaltaVan.Util.Prefix[] GetPrefixes() => GaltaVan.Util.Prefix.THOUSAND_PREFIXES;
    }

    internal sealed partial class ConstantUnit : qz
    {
        /// <summary>
        /// The value passed to qz as the factor is qz.j(units) times factor, and the dimensions
        /// come from qz.v(units). The symbol is kept in y, and a null prefixes array falls back to
        /// THOUSAND_PREFIXES.
        /// </summary>
        internal ConstantUnit(string symbol, string name, string unabbreviatedName, NN kind, qz.Lf[] units, double factor, GaltaVan.Util.Prefix[] prefixes)
          : base(qz.j(units) * factor, qz.v(units), true, false, unabbreviatedName, kind)
        {
            y = symbol;
            if (prefixes == null)
            {
                k = GaltaVan.Util.Prefix.THOUSAND_PREFIXES;
            }
            else
            {
                k = prefixes;
            }
        }
        /// <summary>
        /// The shorter constructors all chain to the full one. They supply (NN)(-1) when no kind is
        /// given, 1.0 when no factor is given, and null, and so THOUSAND_PREFIXES, when no prefixes
        /// are given.
        /// </summary>
        internal ConstantUnit(string symbol, string name, string unabbreviatedName, qz.Lf[] units, double factor)
          : this(symbol, name, unabbreviatedName, (NN)(-1), units, factor, null)
        {
        }
        internal ConstantUnit(string symbol, string name, string unabbreviatedName, NN kind, qz.Lf[] units)
          : this(symbol, name, unabbreviatedName, kind, units, 1.0, null)
        {
        }
        internal ConstantUnit(string symbol, string name, string unabbreviatedName, qz.Lf[] units, double factor, GaltaVan.Util.Prefix[] prefixes)
          : this(symbol, name, unabbreviatedName, (NN)(-1), units, factor, prefixes)
        {
        }
        internal ConstantUnit(string symbol, string name, string unabbreviatedName, qz.Lf[] units, GaltaVan.Util.Prefix[] prefixes)
          : this(symbol, name, unabbreviatedName, (NN)(-1), units, 1.0, prefixes)
        {
        }

        /// <summary>
        /// Both format methods return y whatever withPrefix and form are.
        /// </summary>
        public override string FormatName(bool withPrefix, NM form) => y;

        public override string FormatSymbol(bool withPrefix, NM form) => y;

        /// <summary>
        /// As in PrefixedUnit, a prefix equal to b returns this. Any other prefix builds an Nq from
        /// the unabbreviated name b_ and one Lf term holding this unit and that prefix.
        /// </summary>
        public override qz WithPrefix(GaltaVan.Util.Prefix prefix)
        {
            if (prefix == b)
            {
                return this;
            }
            string bUnabbreviated = b_;
            qz.Lf[] units = new qz.Lf[1]
            {
        new qz.Lf(this, 1.0, prefix)
            };
            return new Nq(bUnabbreviated, units);
        }

        /// <summary>
        /// GetFactor and GetPrefix return the fixed values 1.0 and NONE, not the scaling given to
        /// the base constructor. GetPrefixes returns the array chosen in the constructor.
        /// </summary>
        [SpecialName]
        public override double GetFactor() => 1.0;

        [SpecialName]
        public override GaltaVan.Util.Prefix GetPrefix() => GaltaVan.Util.Prefix.NONE;

        public override GaltaVan.Util.Prefix[] GetPrefixes() => k;
    }
}
