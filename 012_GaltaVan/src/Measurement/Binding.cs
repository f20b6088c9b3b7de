/*
 * Holds three independent pieces. The first is a list struct that keeps zero items as null, one
 * non-null item bare, and more items in an array or a List<T>, changing form as items come and go.
 * The second is three Unit subclasses whose term arrays can be formatted, merged, sorted and
 * rewritten into shorter combinations of registry units. The last is a Stream that forwards its
 * overrides to an inner stream. In the compound unit, symbol text is cached per style, and each
 * step that rewrites the term array clears that cache. Simplification merges terms, searches the
 * registry for a combination with the same exponent vector, then checks the scale factor and tries
 * to absorb any leftover into one term's prefix.
 */
using Sc = GaltaVan.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Measurement
{
    public partial struct CompactList<T> : IList<T>
    {
        /// <summary>
        /// A one-item collection is read through its enumerator because ICollection&lt;T&gt; has no
        /// indexer. A null item goes into a one-element array because a null i means an empty list
        /// everywhere else; for example, Count returns 0 for it. Any other count, zero included, is
        /// handed to CollectionHelpers.T, and a null collection gives an empty list.
        /// </summary>
        public CompactList(ICollection<T> items)
        {
            if (items != null) {
                if (items.Count == 1) {
                    i = null;
                    System.Collections.Generic.IEnumerator<T> enumerator = items.GetEnumerator();
                    enumerator.MoveNext();
                    T item = enumerator.Current;
                    i = item != null ? (object) item : new T[]{item};
                } else
                    i = CollectionHelpers.T<T>(items);
            }
            else
                i = null;
        }


        /// <summary>
        /// The array and List&lt;T&gt; forms are returned as they are, so writes to the result
        /// reach this list. A single item is wrapped in a new array on every call, so edits to that
        /// array do not reach i.
        /// </summary>
        public IList<T> AsList {
            get {
                IList<T> list = i as IList<T>;
                if (list != null)
                    return list;
                if (i != null)
                    return new T[]{(T) i};
                return Sc.ArrayUtilities<T>.Empty;
            }
        }


        /// <summary>
        /// Once the List&lt;T&gt; and array forms are ruled out, i holds the single item. It is
        /// compared with aa, so a match can only be at index 0.
        /// </summary>
        public int IndexOf(T item)
        {
            if (i != null) {
                List<T> list = i as List<T>;
                if (list != null)
                    return list.IndexOf(item);
                T[] array = i as T[];
                if (array != null)
                    return System.Array.IndexOf<T>(array, item);
                if (!aa.Equals((T) i, item))
                    return -1;
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Insertion is not supported in any form. A null item only changes the exception message.
        /// </summary>
        public void Insert(int index, T item)
        {
            if (item == null)
                throw new NotSupportedException("Cannot add null items");
            throw new NotSupportedException();
        }

        /// <summary>
        /// The array is passed by ref to CollectionHelpers.L and stored back, since the call may
        /// replace it. For a single item only index 0 has an effect; other indexes, and any index
        /// on an empty list, are ignored without throwing.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (i != null) {
                List<T> list = i as List<T>;
                if (list != null)
                    list.RemoveAt(index);
                else {
                    T[] array = i as T[];
                    if (array != null) {
                        CollectionHelpers.L<T>(ref array, index);
                        i = array;
                    } else if (index == 0)
                        i = null;
                }
            }
        }

        public T this[int index]
        {
            // The List<T> and array forms raise their own range errors. A single item answers only
            // index 0, and an empty list throws for every index.
            get {
                if (i != null) {
                    List<T> list = i as List<T>;
                    if (list != null)
                        return list[index];
                    T[] array = i as T[];
                    if (array != null)
                        return array[index];
                    if (index == 0)
                        return (T) i;
                }
                throw new ArgumentOutOfRangeException("index");
            }
            set {
                if (i != null) {
                    List<T> list = i as List<T>;
                    if (list != null) {
                        list[index] = value;
                        return;
                    }
                    T[] array = i as T[];
                    if (array != null) {
                        array[index] = value;
                        return;
                    }
                    if (index == 0) {
                        // A null value is boxed into a one-element array rather than stored bare,
                        // because a bare null would read back as an empty list.
                        i = value != null ? (object) value : new T[]{value};
                        return;
                    }
                }
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Growth path: empty becomes a bare item (or a one-element array for null), a single item
        /// becomes a two-element array, arrays shorter than 4 go through CollectionHelpers.F, and
        /// an array of 4 or more becomes a List&lt;T&gt;. Example: adding a fifth item to a
        /// four-element array copies the four into a new List, appends the fifth, and later adds go
        /// straight to that list.
        /// </summary>
        public void Add(T item)
        {
            if (i == null) {
                if (item != null)
                    i = item;
                else
                    i = new T[]{item};
            } else {
                List<T> list = i as List<T>;
                if (list != null)
                    list.Add(item);
                else {
                    T[] array = i as T[];
                    if (array != null) {
                        if (array.Length >= 4) {
                            List<T> grown = new List<T>(array);
                            grown.Add(item);
                            i = grown;
                        } else
                            i = CollectionHelpers.F<T>(array, item);
                    } else
                        i = new T[]{(T) i, item};
                }
            }
        }

        /// <summary>
        /// Follows the same growth rules as Add but returns a new CompactList instead of changing
        /// i. The List&lt;T&gt; form is copied before appending so the two lists do not share one
        /// List.
        /// </summary>
        public CompactList<T> WithAdded(T item)
        {
            if (i == null) {
                if (item != null)
                    return new CompactList<T>{
                        i = item
                    };
                else return new CompactList<T>{i = new T[]{item}};
            } else {
                List<T> list = i as List<T>;
                if (list != null) {
                    List<T> copy = new List<T>(list);
                    copy.Add(item);
                    return new CompactList<T>{i = copy};
                } else {
                    T[] array = i as T[];
                    if (array != null) {
                        if (array.Length >= 4) {
                            List<T> grown = new List<T>(array);
                            grown.Add(item);
                            return new CompactList<T>{i = grown};
                        } else return new CompactList<T>{i = CollectionHelpers.F<T>(array, item)};
                    } else return new CompactList<T>{i = new T[]{(T) i, item}};
                }
            }
        }

        public void Clear()
        {
            i = null;
        }

        /// <summary>
        /// The single-item form compares with aa, the default comparer set in the static
        /// constructor.
        /// </summary>
        public bool Contains(T item)
        {
            if (i != null) {
                List<T> list = i as List<T>;
                if (list != null)
                    return list.Contains(item);
                T[] array = i as T[];
                if (array != null)
                    return System.Array.IndexOf<T>(array, item) >= 0;
                return aa.Equals((T) i, item);
            }
            return false;
        }

        /// <summary>
        /// target needs room for Count items from targetIndex on. A single item fills one slot, and
        /// an empty list writes nothing.
        /// </summary>
        public void CopyTo(T[] target, int targetIndex)
        {
            if (i != null) {
                List<T> list = i as List<T>;
                if (list != null)
                    list.CopyTo(target, targetIndex);
                else {
                    T[] array = i as T[];
                    if (array != null)
                        System.Array.Copy(array, 0, target, targetIndex, array.Length);
                    else
                        target[targetIndex] = (T) i;
                }
            }
        }

        /// <summary>
        /// Counts are 0 for null, 1 for a bare item, otherwise the array length or list count.
        /// </summary>
        public int Count {
            get {
                if (i != null) {
                    List<T> list = i as List<T>;
                    if (list != null)
                        return list.Count;
                    T[] array = i as T[];
                    if (array != null)
                        return array.Length;
                    return 1;
                } else
                    return 0;
            }
        }

        public bool IsReadOnly {
            get {
                return false;
            }
        }

        /// <summary>
        /// The array goes by ref to CollectionHelpers.R and is stored back, as in RemoveAt.
        /// Removing a matching bare item sets i to null, which is the empty list.
        /// </summary>
        public bool Remove(T item)
        {
            if (i != null) {
                List<T> list = i as List<T>;
                if (list != null)
                    return list.Remove(item);
                T[] array = i as T[];
                if (array != null) {
                    bool removed = CollectionHelpers.R<T>(ref array, item);
                    i = array;
                    return removed;
                }
                if (aa.Equals((T) i, item)) {
                    i = null;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each item goes through Add, so one call can move the storage through several forms, for
        /// example bare item, then array, then List&lt;T&gt;.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items) {
                Add(item);
            }
        }

        /// <summary>
        /// The bare-item form uses SingleEnumerator, so enumerating it allocates no array.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            if (i != null) {
                List<T> list = i as List<T>;
                if (list != null)
                    return list.GetEnumerator();
                T[] array = i as T[];
                if (array != null)
                    return ((IList<T>)array).GetEnumerator();
                return new SingleEnumerator((T) i);
            }
            return ((IList<T>)Sc.ArrayUtilities<T>.Empty).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Runs once per closed T. aa serves IndexOf, Contains and Remove for the bare-item form.
        /// </summary>
        static CompactList()
        {
            CompactList<T>.b = default(CompactList<T>);
            aa = EqualityComparer<T>.Default;
        }

        private partial struct SingleEnumerator : IEnumerator<T>
        {
            /// <summary>
            /// V is -1 before the first MoveNext and 0 after it; no third state marks having passed
            /// the item.
            /// </summary>
            internal SingleEnumerator(T item)
            {
                e = item;
                V = -1;
            }

            /// <summary>
            /// Throws before the first MoveNext. After a second MoveNext returns false, V stays 0,
            /// so Current still returns e.
            /// </summary>
            public T Current {
                get {
                    if (V != 0)
                        throw new System.InvalidOperationException();
                    return e;
                }
            }

            public void Dispose(){}

            object IEnumerator.Current {
                get {
                    return Current;
                }
            }

            /// <summary>
            /// Returns true exactly once after construction or after each Reset.
            /// </summary>
            public bool MoveNext()
            {
                if (V == -1) {
                    V = 0;
                    return true;
                } else
                    return false;
            }

            public void Reset()
            {
                V = -1;
            }
        }
    }
	internal sealed partial class PrefixedUnit : Unit
	{
    /// <summary>
    /// The base gets a factor of 1 and a nine-entry vector with a single 1 at baseIndex. N is NONE,
    /// so formatting adds no prefix text.
    /// </summary>
    internal PrefixedUnit(string symbol, string description, string name, Dimension dimension, int baseIndex)
        : base(1, PrefixedUnit.UnitVector(baseIndex), true, false, name, dimension)
    {
        ak = symbol;
        N = GaltaVan.Util.Prefix.NONE;
    }
    /// <summary>
    /// Throws ArgumentException when prefix.f_ is false. ak and N are assigned before that check.
    /// </summary>
    internal PrefixedUnit(string symbol, string description, string name, Dimension dimension, GaltaVan.Util.Prefix prefix, int baseIndex)
        : base(1, PrefixedUnit.UnitVector(baseIndex), true, false, name, dimension)
    {
        ak = symbol;
        N = prefix;
        if (!prefix.f_)
        {
            throw new System.ArgumentException("Prefix must be valid");
        }
    }
    /// <summary>
    /// Example: index 2 gives [0,0,1,0,0,0,0,0,0]. An index outside 0 to 8 throws
    /// IndexOutOfRangeException.
    /// </summary>
    private static double[] UnitVector(int index)
    {
        double[] components = new double[9];
        components[index] = 1;
        return components;
    }
    /// <summary>
    /// Puts the text Prefix.c gives for N in front of ak only when withPrefix is set and N is not
    /// NONE. style is not read.
    /// </summary>
    public override string FormatSymbol(bool withPrefix, FormatStyle style)
    {
        if (withPrefix && N != GaltaVan.Util.Prefix.NONE)
        {
            return GaltaVan.Util.Prefix.c(N) + ak;
        }
        return ak;
    }
    /// <summary>
    /// Builds the same text as FormatSymbol.
    /// </summary>
    public override string FormatAlternate(bool withPrefix, FormatStyle style)
    {
        if (withPrefix && N != GaltaVan.Util.Prefix.NONE)
        {
            return GaltaVan.Util.Prefix.c(N) + ak;
        }
        return ak;
    }
    /// <summary>
    /// A prefixed copy wraps this unit as one term that carries the new prefix, so its factor is 1.
    /// </summary>
    public override Unit WithPrefix(GaltaVan.Util.Prefix prefix)
    {
        // Asking for the prefix already held as G returns this instance unchanged instead of
        // wrapping it.
        if (prefix == G)
        {
            return this;
        }
        string symbol = ak;
        string description = "";
        string name = this.i;
        UnitPower[] terms = new UnitPower[1];
        terms[0] = new UnitPower(this, 1.0, prefix);
        return new PlainUnit(symbol, description, name, terms, 1);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override double Scale()
    {
        return 1;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override GaltaVan.Util.Prefix UnitPrefix()
    {
        return N;
    }
    public override GaltaVan.Util.Prefix[] SupportedPrefixes()
    {
        return GaltaVan.Util.Prefix.THOUSAND_PREFIXES;
    }
}
    internal sealed partial class PlainUnit : Unit
    {
    /// <summary>
    /// The base factor is Unit.B(terms) multiplied by factor, and Unit.Y(terms) supplies the
    /// vector. A null prefixes array falls back to THOUSAND_PREFIXES.
    /// </summary>
    internal PlainUnit(string symbol, string description, string name, Dimension dimension, UnitPower[] terms, double factor, GaltaVan.Util.Prefix[] prefixes)
        : base(Unit.B(terms) * factor, Unit.Y(terms), true, false, name, dimension)
    {
        K = symbol;
        if (prefixes == null)
        {
            r = GaltaVan.Util.Prefix.THOUSAND_PREFIXES;
            return;
        }
        r = prefixes;
    }
    /// <summary>
    /// Each shorter constructor forwards to the seven-argument one, filling Dimension.Undefined, a
    /// factor of 1 and null prefixes where arguments are missing.
    /// </summary>
    internal PlainUnit(string symbol, string description, string name, UnitPower[] terms, double factor)
        : this(symbol, description, name, Dimension.Undefined, terms, factor, null)
    {
    }
    internal PlainUnit(string symbol, string description, string name, Dimension dimension, UnitPower[] terms)
        : this(symbol, description, name, dimension, terms, 1, null)
    {
    }
    internal PlainUnit(string symbol, string description, string name, UnitPower[] terms, double factor, GaltaVan.Util.Prefix[] prefixes)
        : this(symbol, description, name, Dimension.Undefined, terms, factor, prefixes)
    {
    }
    internal PlainUnit(string symbol, string description, string name, UnitPower[] terms, GaltaVan.Util.Prefix[] prefixes)
        : this(symbol, description, name, Dimension.Undefined, terms, 1, prefixes)
    {
    }
    /// <summary>
    /// Returns the stored K whatever withPrefix and style are, so prefixes never show in this
    /// unit's own text.
    /// </summary>
    public override string FormatSymbol(bool withPrefix, FormatStyle style)
    {
        return K;
    }
    public override string FormatAlternate(bool withPrefix, FormatStyle style)
    {
        return K;
    }
    /// <summary>
    /// Wraps this unit as the single term of a new named CompoundUnit; the requested prefix sits on
    /// that term.
    /// </summary>
    public override Unit WithPrefix(GaltaVan.Util.Prefix prefix)
    {
        if (prefix == G)
        {
            return this;
        }
        string name = this.i;
        UnitPower[] terms = new UnitPower[1];
        terms[0] = new UnitPower(this, 1.0, prefix);
        return new CompoundUnit(name, terms);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override double Scale()
    {
        return 1;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override GaltaVan.Util.Prefix UnitPrefix()
    {
        return GaltaVan.Util.Prefix.NONE;
    }
    public override GaltaVan.Util.Prefix[] SupportedPrefixes()
    {
        return r;
    }
}
    internal sealed partial class CompoundUnit : Unit
    {
    /// <summary>
    /// The three constructors differ only in isNamed and the name. Each passes ComputeFlag(terms),
    /// which returns false, and default(Dimension), and keeps the terms array by reference.
    /// </summary>
    internal CompoundUnit(string name, UnitPower[] terms, bool isNamed)
        : base(Unit.B(terms), Unit.Y(terms), isNamed, ComputeFlag(terms), name, default(Dimension))
    {
        a = terms;
    }
    internal CompoundUnit(string name, UnitPower[] terms)
        : base(Unit.B(terms), Unit.Y(terms), true, ComputeFlag(terms), name, default(Dimension))
    {
        a = terms;
    }
    /// <summary>
    /// Builds an unnamed unit with an empty name string.
    /// </summary>
    internal CompoundUnit(UnitPower[] terms)
        : base(Unit.B(terms), Unit.Y(terms), false, ComputeFlag(terms), "", default(Dimension))
    {
        a = terms;
    }
    static bool ComputeFlag(UnitPower[] terms)
    {
        return false;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsEmpty()
    {
        return a.Length == 0;
    }
    /// <summary>
    /// Only the first term gets the new prefix; the other term objects are shared with this unit.
    /// Example: [A^1 with prefix P, B^-1] and prefix Q give [A^1 with prefix Q, B^-1]. The result
    /// is unnamed but keeps the name string base.i.
    /// </summary>
    public override Unit WithPrefix(GaltaVan.Util.Prefix prefix)
    {
        if (prefix == G)
        {
            return this;
        }
        UnitPower[] terms = new UnitPower[a.Length];
        for (int index = 0; index < terms.Length; index++)
        {
            UnitPower term = a[index];
            if (index == 0)
            {
                terms[0] = new UnitPower(term.x, term.g, prefix);
            }
            else
            {
                terms[index] = term;
            }
        }
        return new CompoundUnit(base.i, terms, false);
    }
    /// <summary>
    /// Walks the terms in stored order, which SortTerms leaves as positive exponents then negative
    /// ones, and joins them with a bullet (rich) or "*" (plain). A run of negative terms may become
    /// a divisor group. Example, default style, plain: [A^1, B^-1, C^-2] gives "A/(pB*pC^2)", where
    /// p is each later term's prefix text.
    /// </summary>
    string BuildSymbol(bool rich, FormatStyle style)
    {
        GaltaVan.Util.Prefix prefix = GaltaVan.Util.Prefix.NONE;
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        bool groupOpen = false;
        bool inDenominator = false;
        bool groupDenominator = false;
        for (int index = 0; index < a.Length; index++)
        {
            UnitPower term = a[index];
            double exponent;
            bool asDivisor = false;
            if (term.g < 0)
            {
                if (!inDenominator)
                {
                    // A denominator run counts as grouped only when the term after its first
                    // negative term is also negative. A lone negative term gets a bare "/", not
                    // "/(".
                    groupDenominator = (index < a.Length - 1 && a[index + 1].g < 0);
                    inDenominator = true;
                }
                if (style == default(FormatStyle))
                {
                    asDivisor = true;
                }
                else
                {
                    if (style == FormatStyle.I && !groupDenominator)
                    {
                        asDivisor = true;
                    }
                }
            }
            else
            {
                inDenominator = false;
                groupDenominator = false;
            }
            if (!asDivisor)
            {
                // A positive term after a divisor group closes the open parenthesis before its
                // separator.
                if (groupOpen)
                {
                    builder.Append(")");
                    groupOpen = false;
                }
                if (index > 0)
                {
                    if (rich)
                    {
                        builder.Append("\\bullet ");
                    }
                    else
                    {
                        builder.Append("*");
                    }
                }
                exponent = term.g;
            }
            else
            {
                if (groupOpen)
                {
                    if (rich)
                    {
                        builder.Append("\\bullet ");
                    }
                    else
                    {
                        builder.Append("*");
                    }
                }
                else
                {
                    // With nothing written yet, a "1" goes first so the output reads "1/B" rather
                    // than starting with "/".
                    if (builder.Length == 0)
                    {
                        builder.Append("1");
                    }
                    if (groupDenominator)
                    {
                        builder.Append("/(");
                        groupOpen = true;
                    }
                    else
                    {
                        builder.Append("/");
                    }
                }
                // Divisor terms print the magnitude of their exponent, because the "/" already
                // carries the sign.
                exponent = -term.g;
            }
            if (index > 0 || exponent < 0)
            {
                prefix = GaltaVan.Util.Prefix.NONE;
                if (term.I != GaltaVan.Util.Prefix.Undefined)
                {
                    prefix = term.I;
                }
                else
                {
                    prefix = term.x.G;
                }
                builder.Append(GaltaVan.Util.Prefix.c(prefix));
            }
            if (rich)
            {
                builder.Append(term.x.n(false));
            }
            else
            {
                builder.Append(term.x.V(false));
            }
            // Exponents other than 1 use format G3, so 0.5 prints as 0.5 and 2 as 2. Rich text
            // writes them as a "{\super ...}" group, plain text after "^".
            if (exponent != 1)
            {
                if (rich)
                {
                    builder.Append("{\\super ");
                    builder.Append(exponent.ToString("G3"));
                    builder.Append("}");
                }
                else
                {
                    builder.Append("^");
                    builder.Append(exponent.ToString("G3"));
                }
            }
        }
        if (groupOpen)
        {
            builder.Append(')');
        }
        return builder.ToString();
    }
    public override string FormatSymbol(bool withPrefix, FormatStyle style)
    {
        if (an == null || l != style)
        {
            an = this.BuildSymbol(true, style);
            l = style;
        }
        if (withPrefix && G != GaltaVan.Util.Prefix.NONE)
        {
            return GaltaVan.Util.Prefix.c(G) + an;
        }
        return an;
    }
    /// <summary>
    /// Same cache scheme for the plain text, using al and am.
    /// </summary>
    public override string FormatAlternate(bool withPrefix, FormatStyle style)
    {
        if (al == null || am != style)
        {
            al = this.BuildSymbol(false, style);
            am = style;
        }
        if (withPrefix && G != GaltaVan.Util.Prefix.Undefined)
        {
            return GaltaVan.Util.Prefix.c(G) + al;
        }
        return al;
    }
    /// <summary>
    /// Example: terms [A^2, B^-1] give 2. A first term with exponent 0 or below, or an empty term
    /// list, gives 0.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public override double Scale()
    {
        if (a.Length == 0)
        {
            return 0.0;
        }
        if (!(a[0].g > 0))
        {
            return 0.0;
        }
        return a[0].g;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override GaltaVan.Util.Prefix UnitPrefix()
    {
        if (a.Length == 0)
        {
            return GaltaVan.Util.Prefix.NONE;
        }
        if (a[0].I != GaltaVan.Util.Prefix.Undefined)
        {
            return a[0].I;
        }
        return a[0].x.G;
    }
    /// <summary>
    /// The prefix list comes from the first term's unit only when that term has a positive
    /// exponent. Otherwise the result is a new empty array.
    /// </summary>
    public override GaltaVan.Util.Prefix[] SupportedPrefixes()
    {
        if (a.Length > 0 && a[0].g > 0)
        {
            return a[0].x.SupportedPrefixes();
        }
        return new GaltaVan.Util.Prefix[0];
    }
    /// <summary>
    /// Appends each distinct non-Undefined dimension of the term units after the first count
    /// entries, using a linear search for duplicates. Returns the new count.
    /// </summary>
    int CollectDimensions(Dimension[] dimensions, int count)
    {
        for (int index = 0; index < a.Length; index++)
        {
            Dimension dimension = a[index].x.R();
            if (dimension != Dimension.Undefined)
            {
                int position;
                for (position = 0; position < count && dimensions[position] != dimension; position++)
                {
                }
                if (position >= count)
                {
                    dimensions[count++] = dimension;
                }
            }
        }
        return count;
    }
    /// <summary>
    /// The buffer has Unit.ae.Length slots. This unit's own dimension comes first when defined,
    /// then the terms' dimensions, and the result is trimmed to the filled length.
    /// </summary>
    Dimension[] GetDimensions()
    {
        Dimension[] buffer = new Dimension[Unit.ae.Length];
        int count = 0;
        if (R() != Dimension.Undefined)
        {
            buffer[count++] = R();
        }
        count = this.CollectDimensions(buffer, count);
        Dimension[] dimensions = new Dimension[count];
        for (int index = 0; index < count; index++)
        {
            dimensions[index] = buffer[index];
        }
        return dimensions;
    }
    /// <summary>
    /// Moves each term whose unit has c() different from 1 into a separate list and takes it out of
    /// the factor and vector, leaving factor and components for the rest. Example: a term whose
    /// unit has c() = 1000 and exponent 2 divides factor by 1e6 and subtracts twice that unit's
    /// vector.
    /// </summary>
    UnitPower[] SplitScaledTerms(out double factor, out double[] components)
    {
        factor = c();
        components = new double[9];
        for (int index = 0; index < 9; index++)
        {
            components[index] = this.T()[index];
        }
        System.Collections.ArrayList scaled = new System.Collections.ArrayList();
        for (int index = 0; index < a.Length; index++)
        {
            if (a[index].x.c() != 1)
            {
                scaled.Add(a[index]);
                factor /= System.Math.Pow(a[index].x.c(), a[index].g);
                for (int component = 0; component < 9; component++)
                {
                    components[component] -= a[index].x.T()[component] * a[index].g;
                }
            }
        }
        // Terms on the same unit object are merged by adding exponents into the earlier term
        // object, and a merged term whose exponent reaches 0 is dropped.
        for (int index = 0; index < scaled.Count - 1; index++)
        {
            UnitPower term = (UnitPower)scaled[index];
            for (int other = index + 1; other < scaled.Count; other++)
            {
                UnitPower otherTerm = (UnitPower)scaled[other];
                if (ReferenceEquals(term.x, otherTerm.x))
                {
                    term.g += otherTerm.g;
                    scaled.RemoveAt(other);
                    other--;
                }
            }
            if (term.g == 0)
            {
                scaled.RemoveAt(index);
                index--;
            }
        }
        UnitPower[] result = new UnitPower[scaled.Count];
        scaled.CopyTo(result);
        return result;
    }
    internal static int CountNonZero(double[] values)
    {
        int count = 0;
        for (int index = 0; index < values.Length; index++)
        {
            if (values[index] != 0.0)
            {
                count++;
            }
        }
        return count;
    }
    /// <summary>
    /// Builds one term per non-zero entry, using the registry unit at the same index in
    /// UnitRegistry.ac. Example: [1,0,-2,0,...] gives [ac[0]^1, ac[2]^-2].
    /// </summary>
    internal static UnitPower[] ToComponents(double[] values)
    {
        int count = CompoundUnit.CountNonZero(values);
        UnitPower[] terms = new UnitPower[count];
        int position = 0;
        for (int index = 0; index < values.Length; index++)
        {
            if (values[index] != 0.0)
            {
                terms[position++] = new UnitPower(UnitRegistry.ac[index], values[index]);
            }
        }
        return terms;
    }
    /// <summary>
    /// Writes source minus subtrahend times factor into target and returns how many entries are
    /// non-zero. Example: source [2,1,0], subtrahend [1,1,0], factor 1 gives [1,0,0] and returns 1.
    /// </summary>
    internal static int SubtractScaled(double[] source, double[] subtrahend, double[] target, double factor)
    {
        int nonZero = 0;
        int index = source.Length;
        while (--index >= 0)
        {
            double value = source[index] - subtrahend[index] * factor;
            if (value != 0.0)
            {
                nonZero++;
            }
            target[index] = value;
        }
        return nonZero;
    }
    /// <summary>
    /// Divisors cost one more than the same positive power. Example: 2 costs 4, -2 costs 5, 0 costs
    /// 0.
    /// </summary>
    static double ExponentCost(double exponent)
    {
        if (exponent < 0)
        {
            return -exponent * 2.0 + 1.0;
        }
        return exponent * 2.0;
    }
    static double TotalCost(double[] exponents)
    {
        double cost = 0.0;
        for (int index = 0; index < exponents.Length; index++)
        {
            cost += CompoundUnit.ExponentCost(exponents[index]);
        }
        return cost;
    }
    static double TermsCost(UnitPower[] terms)
    {
        double cost = 0.0;
        for (int index = 0; index < terms.Length; index++)
        {
            cost += CompoundUnit.ExponentCost(terms[index].g);
        }
        return cost;
    }
    /// <summary>
    /// Only registry units with c() equal to 1, a defined dimension, and that dimension marked in
    /// allowed can enter a decomposition.
    /// </summary>
    static bool IsCandidate(PlainUnit unit, bool[] allowed)
    {
        Dimension dimension = unit.R();
        return unit.c() == 1 && dimension != Dimension.Undefined && allowed[(int)dimension];
    }
    /// <summary>
    /// Recursively looks for the fewest terms whose weighted vectors add up to remaining. It tries
    /// each candidate from start on at powers +1, -1, +2, -2, +3, -3, and breaks ties between equal
    /// counts by ExponentCost. Returns null when nothing fits within maxTerms.
    /// </summary>
    static UnitPower[] FindDecomposition(int start, double[] remaining, int maxDepth, int maxTerms, bool[] allowed)
    {
        if (maxTerms <= 0)
        {
            return null;
        }
        // bestCount counts the terms after the first one. The starting option writes remaining out
        // as raw components, which counts as found when its non-zero entries fit in maxTerms.
        int bestCount = maxTerms - 1;
        int bestIndex = -1;
        double bestPower = 0.0;
        bool found = false;
        double bestCost = CompoundUnit.TotalCost(remaining);
        int nonZero = CompoundUnit.CountNonZero(remaining);
        if (nonZero <= maxTerms)
        {
            found = true;
            bestCount = nonZero - 1;
        }
        UnitPower[] bestRest = null;
        if (maxDepth > 0)
        {
            double[] rest = new double[UnitRegistry.ac.Count];
            for (int index = start; index < UnitRegistry.i.Count; index++)
            {
                if (CompoundUnit.IsCandidate(UnitRegistry.i[index], allowed))
                {
                    for (int magnitude = 1; magnitude <= 3; magnitude++)
                    {
                        for (int sign = 1; sign >= -1; sign -= 2)
                        {
                            // rest is scratch space reused for each candidate and power. A
                            // recursive call reads it as its own remaining but writes into a rest
                            // array of its own.
                            int left = CompoundUnit.SubtractScaled(remaining, UnitRegistry.i[index].T(), rest, magnitude * sign);
                            if (left == 0)
                            {
                                // An exact single-unit match sets both limits to 1. Later
                                // candidates then recurse with maxTerms 0 and get null, so only a
                                // cheaper exact single match can replace this one.
                                maxDepth = 1;
                                maxTerms = 1;
                                double cost = CompoundUnit.ExponentCost(magnitude * sign);
                                // The new match wins when nothing was found yet, when the best so
                                // far uses more than one term, or when it costs less.
                                if (!found || bestCount > 0 || bestCost > cost)
                                {
                                    found = true;
                                    bestIndex = index;
                                    bestPower = magnitude * sign;
                                    bestCost = cost;
                                    bestCount = 0;
                                }
                            }
                            else
                            {
                                // Limits only ever shrink. A branch with left non-zero entries is
                                // capped at left + 1 terms, and that cap also holds for every
                                // candidate tried after it.
                                maxDepth = System.Math.Min(maxDepth, left + 1);
                                maxTerms = System.Math.Min(maxTerms, left + 1);
                                // Searching from index + 1 uses each registry unit at most once in
                                // a chain, in registry order.
                                UnitPower[] sub = CompoundUnit.FindDecomposition(index + 1, rest, maxDepth - 1, maxTerms - 1, allowed);
                                if (sub != null)
                                {
                                    if (!found || sub.Length < bestCount)
                                    {
                                        bestCount = sub.Length;
                                        bestCost = CompoundUnit.TermsCost(sub) + CompoundUnit.ExponentCost(magnitude * sign);
                                        bestRest = sub;
                                        bestIndex = index;
                                        found = true;
                                        bestPower = magnitude * sign;
                                    }
                                    else
                                    {
                                        if (sub.Length == bestCount)
                                        {
                                            double cost = CompoundUnit.TermsCost(sub) + CompoundUnit.ExponentCost(magnitude * sign);
                                            if (cost < bestCost)
                                            {
                                                bestCount = sub.Length;
                                                bestCost = cost;
                                                bestRest = sub;
                                                bestIndex = index;
                                                found = true;
                                                bestPower = magnitude * sign;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // With no unit chosen, the raw components are returned if they fit the maxTerms left after
        // pruning; otherwise null.
        if (!found || bestIndex < 0)
        {
            if (found || CompoundUnit.CountNonZero(remaining) <= maxTerms)
            {
                return CompoundUnit.ToComponents(remaining);
            }
        }
        else
        {
            // The chosen unit at bestPower comes first, followed by the bestCount terms of the
            // sub-result.
            UnitPower[] terms = new UnitPower[bestCount + 1];
            terms[0] = new UnitPower(UnitRegistry.i[bestIndex], bestPower);
            for (int position = 1; position <= bestCount; position++)
            {
                terms[position] = bestRest[position - 1];
            }
            return terms;
        }
        return null;
    }
    /// <summary>
    /// Merges and sorts first, then looks for a shorter term list with the same vector. The new
    /// terms are written only when the combined scale factor matches exactly or can be moved into
    /// one term's prefix. A second pass after SplitScaledTerms is tried at most once.
    /// </summary>
    void Simplify()
    {
        this.MergeTerms();
        UnitPower[] scaledTerms = new UnitPower[0];
        double factor = this.c();
        double[] components = this.T();
        bool retry;
        bool splitDone = false;
        do
        {
            retry = false;
            // Terms set aside by the split are not counted, and the search depth never exceeds 4.
            int maxTerms = a.Length - scaledTerms.Length;
            int maxDepth = System.Math.Min(maxTerms, 4);
            bool[] allowed = new bool[Unit.ae.Length];
            Dimension[] dimensions = this.GetDimensions();
            // When the only dimension found is the default one, every dimension in ae[0] is
            // allowed. Otherwise the allowed set is the union of the ae lists for each non-default
            // dimension found.
            if (dimensions.Length == 1 && dimensions[0] == default(Dimension))
            {
                for (int index = 0; index < Unit.ae[0].Length; index++)
                {
                    allowed[(int)Unit.ae[0][index]] = true;
                }
            }
            else
            {
                for (int index = 0; index < dimensions.Length; index++)
                {
                    if (dimensions[index] != default(Dimension))
                    {
                        for (int related = 0; related < Unit.ae[(int)dimensions[index]].Length; related++)
                        {
                            Dimension dimension = Unit.ae[(int)dimensions[index]][related];
                            allowed[(int)dimension] = true;
                        }
                    }
                }
            }
            UnitPower[] found = CompoundUnit.FindDecomposition(0, components, maxDepth, maxTerms, allowed);
            if (found != null)
            {
                UnitPower[] remaining = (UnitPower[])a.Clone();
                UnitPower[] result = new UnitPower[found.Length];
                double totalFactor = 1.0;
                for (int index = 0; index < found.Length; index++)
                {
                    UnitPower target = found[index];
                    bool matched = false;
                    // Each found term is matched against an original term not yet used, trying
                    // powers 1 and 2 through candidate.x.N. A matched term keeps its original unit
                    // and prefix, takes the found exponent's sign, and is marked used by nulling
                    // it in remaining.
                    for (int position = 0; position < a.Length && !matched; position++)
                    {
                        for (int power = 1; power < 3; power++)
                        {
                            UnitPower candidate = remaining[position];
                            if (candidate != null && candidate.x.N(target.x, System.Math.Abs(power / target.g)))
                            {
                                remaining[position] = null;
                                int exponent = (target.g >= 0) ? power : (-power);
                                result[index] = new UnitPower(candidate.x, exponent, candidate.I);
                                // The term's scale is its unit's c(), divided by Prefix.k of the
                                // gap between its own prefix and the unit's G when it has its own
                                // prefix, then raised to the exponent. These are multiplied into
                                // totalFactor.
                                double termFactor = candidate.x.c();
                                if (candidate.I != GaltaVan.Util.Prefix.Undefined)
                                {
                                    GaltaVan.Util.Prefix difference = candidate.I - candidate.x.G;
                                    termFactor *= (1.0 / GaltaVan.Util.Prefix.k(difference));
                                }
                                if (termFactor != 1.0 && exponent != 1)
                                {
                                    termFactor = System.Math.Pow(termFactor, exponent);
                                }
                                totalFactor *= termFactor;
                                matched = true;
                                break;
                            }
                        }
                    }
                    // A found term with no match is kept as the search returned it, adding nothing
                    // to totalFactor.
                    if (!matched)
                    {
                        result[index] = target;
                    }
                }
                // The factor is exact when the ratio lies within 1e-15 of 1. Otherwise the loop
                // below tries to turn the ratio into a prefix change on one term.
                double ratio = factor / totalFactor;
                bool exact = System.Math.Abs(ratio - 1.0) < 1E-15;
                if (!exact)
                {
                    // For each term in order, Prefix.B proposes a prefix from the ratio, exponent,
                    // current prefix and supported prefixes. The first term whose reciprocal of
                    // Prefix.W matches the ratio within 1e-10 takes that prefix.
                    for (int index = 0; index < result.Length; index++)
                    {
                        UnitPower term = result[index];
                        GaltaVan.Util.Prefix current = (term.I != GaltaVan.Util.Prefix.Undefined) ? term.I : term.x.G;
                        GaltaVan.Util.Prefix best = GaltaVan.Util.Prefix.B(ratio, term.g, current, term.x.SupportedPrefixes());
                        double scale = GaltaVan.Util.Prefix.W(best, term.g, current);
                        scale = 1 / scale;
                        if (System.Math.Abs(scale - ratio) < 1E-10)
                        {
                            result[index] = new UnitPower(term.x, term.g, best);
                            exact = true;
                            break;
                        }
                    }
                }
                // A still-inexact result triggers one retry on the terms with unit factor 1 only,
                // with factor and components reduced by SplitScaledTerms. If the retry is also
                // inexact, a stays unchanged.
                if (!exact && !splitDone)
                {
                    retry = true;
                    splitDone = true;
                    scaledTerms = this.SplitScaledTerms(out factor, out components);
                }
                // Scaled terms that were set aside go first, followed by the new result, and
                // SortTerms restores the positive-then-negative order.
                if (exact)
                {
                    a = new UnitPower[scaledTerms.Length + result.Length];
                    for (int index = 0; index < scaledTerms.Length; index++)
                    {
                        a[index] = scaledTerms[index];
                    }
                    for (int index = 0; index < result.Length; index++)
                    {
                        a[index + scaledTerms.Length] = result[index];
                    }
                    this.SortTerms();
                }
            }
        }
        while (retry);
        al = null;
        an = null;
    }
    /// <summary>
    /// From a CompoundUnit, the terms are copied into a new array, but the term objects themselves
    /// are shared. Any other unit becomes a single UnitPower built from it.
    /// </summary>
    void AssignFrom(Unit unit)
    {
        if (unit is CompoundUnit)
        {
            CompoundUnit compound = (CompoundUnit)unit;
            a = new UnitPower[compound.a.Length];
            for (int index = 0; index < a.Length; index++)
            {
                a[index] = compound.a[index];
            }
            return;
        }
        a = new UnitPower[]{ new UnitPower(unit) };
    }
    /// <summary>
    /// Keeps relative order inside each group and drops exponent-0 terms. Example: [A^-1, B^2, C^0,
    /// D^1] becomes [B^2, D^1, A^-1].
    /// </summary>
    void SortTerms()
    {
        UnitPower[] sorted = new UnitPower[a.Length];
        int count = 0;
        for (int index = 0; index < a.Length; index++)
        {
            if (a[index].g > 0)
            {
                sorted[count++] = a[index];
            }
        }
        for (int index = 0; index < a.Length; index++)
        {
            if (a[index].g < 0)
            {
                sorted[count++] = a[index];
            }
        }
        if (count < sorted.Length)
        {
            System.Array.Resize<UnitPower>(ref sorted, count);
        }
        a = sorted;
        al = null;
        an = null;
    }
    /// <summary>
    /// Merges terms that share both the same unit object and the same I, then drops zero sums. The
    /// merged exponent is written into the earlier term object.
    /// </summary>
    void MergeTerms()
    {
        System.Collections.ArrayList terms = new System.Collections.ArrayList();
        terms.AddRange(this.a);
        for (int index = 0; index < terms.Count - 1; index++)
        {
            UnitPower term = (UnitPower)terms[index];
            for (int other = index + 1; other < terms.Count; other++)
            {
                UnitPower otherTerm = (UnitPower)terms[other];
                if (ReferenceEquals(term.x, otherTerm.x) && term.I == otherTerm.I)
                {
                    term.g += otherTerm.g;
                    terms.RemoveAt(other);
                    other--;
                }
            }
            if (term.g == 0)
            {
                terms.RemoveAt(index);
                index--;
            }
        }
        a = (UnitPower[])terms.ToArray(typeof(UnitPower));
        SortTerms();
    }
    public override void ApplyOperation(UnitOperation operation)
    {
        if (c_)
        {
            return;
        }
        switch (operation)
        {
        case UnitOperation.G:
            Simplify();
            return;
        // Searches UnitRegistry.K and then UnitRegistry.F for the first unit whose x(this) is
        // true, and copies that unit's terms into this one.
        case UnitOperation.I:
        {
            Unit match = null;
            for (int index = 0; match == null && index < UnitRegistry.K.Count; index++)
            {
                Unit candidate = UnitRegistry.K[index];
                if (candidate.x(this))
                {
                    match = candidate;
                }
            }
            for (int index = 0; match == null && index < UnitRegistry.F.Count; index++)
            {
                Unit candidate = UnitRegistry.F[index];
                if (candidate.x(this))
                {
                    match = candidate;
                }
            }
            if (match != null)
            {
                this.AssignFrom(match);
                al = null;
                an = null;
                return;
            }
            break;
        }
        case UnitOperation.W:
            MergeTerms();
            return;
        case UnitOperation.N:
            SortTerms();
            break;
        default:
            return;
        }
    }
    /// <summary>
    /// Returns the live term array, so changes made through it change this unit and bypass the
    /// symbol caches.
    /// </summary>
    internal UnitPower[] GetTerms()
    {
        return a;
    }
}
    public partial class StreamWrapper : System.IO.Stream
{
    /// <summary>
    /// Every override below forwards to B with no buffering or checks of its own, so capability
    /// flags, position and exceptions all come from B.
    /// </summary>
    public StreamWrapper(System.IO.Stream stream)
    {
        B = stream;
    }
    public System.IO.Stream InnerStream {
        get {
            return B;
        }
    }
    public override bool CanRead {
        get {
            return B.CanRead;
        }
    }
    public override bool CanSeek {
        get {
            return B.CanSeek;
        }
    }
    public override bool CanWrite {
        get {
            return B.CanWrite;
        }
    }
    public override long Length {
        get {
            return B.Length;
        }
    }
    public override long Position {
        get {
            return B.Position;
        }
        set {
            B.Position = value;
        }
    }
    /// <summary>
    /// Closes only the inner stream.
    /// </summary>
    public override void Close()
    {
        B.Close();
    }
    public override System.IAsyncResult BeginRead(byte[] buffer, int offset, int count, System.AsyncCallback callback, object state)
    {
        return B.BeginRead(buffer, offset, count, callback, state);
    }
    public override System.IAsyncResult BeginWrite(byte[] buffer, int offset, int count, System.AsyncCallback callback, object state)
    {
        return B.BeginWrite(buffer, offset, count, callback, state);
    }
    public override int EndRead(System.IAsyncResult asyncResult)
    {
        return B.EndRead(asyncResult);
    }
    public override void EndWrite(System.IAsyncResult asyncResult)
    {
        B.EndWrite(asyncResult);
    }
    public override void Flush()
    {
        B.Flush();
    }
    public override int Read(byte[] buffer, int offset, int count)
    {
        return B.Read(buffer, offset, count);
    }
    public override int ReadByte()
    {
        return B.ReadByte();
    }
    public override long Seek(long offset, System.IO.SeekOrigin origin)
    {
        return B.Seek(offset, origin);
    }
    public override void SetLength(long value)
    {
        B.SetLength(value);
    }
    public override void Write(byte[] buffer, int offset, int count)
    {
        B.Write(buffer, offset, count);
    }
    public override void WriteByte(byte value)
    {
        B.WriteByte(value);
    }
    /// <summary>
    /// Closes the current inner stream before storing the new one. Passing the stream already held
    /// closes it and keeps it.
    /// </summary>
    protected void ReplaceStream(System.IO.Stream stream)
    {
        if (B != null) {
            B.Close();
        }
        B = stream;
    }
}
}
