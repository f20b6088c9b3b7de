using System;
using System.Collections.Immutable;
using System.ComponentModel;

namespace GaltaVan.Util
{
    /// <summary>
    /// An SI unit prefix, held as its power of ten (kilo is 3, milli is -3). Undefined means that no
    /// prefix was given; Error, that the given one was not a prefix. Neither is Valid. The default
    /// value is None.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(PrefixConverter))]
    public struct Prefix : IEquatable<Prefix>
    {
        private const byte StateValid = 0, StateUndefined = 1, StateError = 2;

        private static readonly string Chars = "yzafpn\u00b5mcdhkMGTPEZY";
        private static readonly int[] CharExponents = { -24, -21, -18, -15, -12, -9, -6, -3, -2, -1, 2, 3, 6, 9, 12, 15, 18, 21, 24 };

        private readonly int exponent;
        private readonly byte state;

        private Prefix(int exponent, byte state)
        {
            this.exponent = exponent;
            this.state = state;
        }

        public static readonly Prefix None = new Prefix(0, StateValid);
        public static readonly Prefix Undefined = new Prefix(0, StateUndefined);
        public static readonly Prefix Error = new Prefix(0, StateError);

        public static readonly Prefix Atto = new Prefix(-18, StateValid);
        public static readonly Prefix Femto = new Prefix(-15, StateValid);
        public static readonly Prefix Nano = new Prefix(-9, StateValid);
        public static readonly Prefix Micro = new Prefix(-6, StateValid);
        public static readonly Prefix Milli = new Prefix(-3, StateValid);
        public static readonly Prefix Kilo = new Prefix(3, StateValid);

        /// <summary>
        /// The prefixes a thousand apart, from yocto to yotta, in ascending order.
        /// </summary>
        public static readonly Prefix[] THOUSAND_PREFIXES = CreateThousandPrefixes();

        /// <summary>
        /// The list allowing no prefix but None, for units that take none (e.g. %).
        /// </summary>
        public static readonly Prefix[] NONE_PREFIX = { None };

        /// <summary>
        /// Natural logarithm of the base of <see cref="Exponent"/>.
        /// </summary>
        public static readonly double LogExponentBase = Math.Log(10);

        private static Prefix[] CreateThousandPrefixes()
        {
            Prefix[] prefixes = new Prefix[17];
            for (int i = 0; i < prefixes.Length; i++)
                prefixes[i] = new Prefix(3 * i - 24, StateValid);
            return prefixes;
        }

        public bool Valid
        {
            get { return state == StateValid; }
        }

        /// <summary>
        /// The power of ten of the prefix; 0 for None.
        /// </summary>
        public int Exponent
        {
            get { return exponent; }
        }

        /// <summary>
        /// The factor that turns a value without prefix into one with this prefix: 0.001 for kilo.
        /// </summary>
        public double Multiplier
        {
            get { return GetMultiplier(this); }
        }

        /// <summary>
        /// The prefix character, or '\0' when there is none.
        /// </summary>
        public char Char
        {
            get
            {
                if (!Valid)
                    return '\0';
                int i = Array.IndexOf(CharExponents, exponent);
                return i < 0 ? '\0' : Chars[i];
            }
        }

        public static double GetMultiplier(Prefix prefix)
        {
            if (!prefix.Valid)
                throw new ArgumentException("Illegal prefix: " + prefix.ToString());

            return Math.Pow(10, -prefix.exponent);
        }

        /// <summary>
        /// The prefix symbol, e.g. "k"; empty for None, Undefined and Error.
        /// </summary>
        public static string GetStr(Prefix prefix)
        {
            char c = prefix.Char;
            return c == '\0' ? string.Empty : c.ToString();
        }

        /// <summary>
        /// '\0' gives Undefined; a character that is no prefix gives Error. Micro is also read from
        /// 'u' and the Greek mu.
        /// </summary>
        public static Prefix FromChar(char c)
        {
            if (c == '\0')
                return Undefined;
            if (c == 'u' || c == '\u03bc')
                c = '\u00b5';
            int i = Chars.IndexOf(c);
            return i < 0 ? Error : new Prefix(CharExponents[i], StateValid);
        }

        public static bool IsPrefixChar(char c)
        {
            return FromChar(c).Valid;
        }

        /// <summary>
        /// The allowed prefix with the largest exponent not above the given one; the smallest allowed
        /// prefix when all lie above; None when none is allowed.
        /// </summary>
        public static Prefix FromExponent(int exponent, ImmutableArray<Prefix> allowedPrefixes)
        {
            if (allowedPrefixes.IsDefaultOrEmpty)
                return None;

            Prefix best = Undefined;
            Prefix smallest = allowedPrefixes[0];
            foreach (Prefix p in allowedPrefixes)
            {
                if (p.exponent < smallest.exponent)
                    smallest = p;
                if (p.exponent <= exponent && (!best.Valid || p.exponent > best.exponent))
                    best = p;
            }
            return best.Valid ? best : smallest;
        }

        /// <summary>
        /// Picks the prefix for a value from its magnitude. A valid preferred prefix is kept when it
        /// lies within 4 powers of ten of the computed one; zero gives the preferred prefix, or None.
        /// </summary>
        public static Prefix CalcPrefix(double value, Prefix preferredPrefix, ImmutableArray<Prefix> allowedPrefixes)
        {
            int exp;
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
            {
                exp = preferredPrefix.Valid ? preferredPrefix.exponent : 0;
            }
            else
            {
                exp = (int)Math.Floor(Math.Log(Math.Abs(value)) / LogExponentBase);
                if (preferredPrefix.Valid && Math.Abs(preferredPrefix.exponent - exp) <= 4)
                    exp = preferredPrefix.exponent;
            }
            return FromExponent(exp, allowedPrefixes);
        }

        /// <summary>
        /// The prefix that, on a factor raised to power and now carrying currentPrefix, takes up the
        /// multiplier: 1 / GetMultiplier(result, power, currentPrefix) is multiplier when one fits.
        /// </summary>
        public static Prefix CalcPrefix(double multiplier, double power, Prefix currentPrefix, ImmutableArray<Prefix> allowedPrefixes)
        {
            int exp = (int)Math.Round(Math.Log(multiplier) / LogExponentBase / power);
            return FromExponent(currentPrefix.exponent + exp, allowedPrefixes);
        }

        /// <summary>
        /// The multiplier from a factor raised to power with unitPrefix to the same factor with prefix:
        /// 10^((unitPrefix - prefix) * power).
        /// </summary>
        public static double GetMultiplier(Prefix prefix, double power, Prefix unitPrefix)
        {
            return Math.Pow(10, (unitPrefix.exponent - prefix.exponent) * power);
        }

        public static Prefix CalcPrefix(double value, Prefix preferredPrefix)
        {
            return CalcPrefix(value, preferredPrefix, ImmutableArray.Create(THOUSAND_PREFIXES));
        }

        public static Prefix CalcPrefix(double value, ImmutableArray<Prefix> allowedPrefixes)
        {
            return CalcPrefix(value, Undefined, allowedPrefixes);
        }

        public static Prefix CalcPrefix(double value)
        {
            return CalcPrefix(value, Undefined);
        }

        /// <summary>
        /// The prefix whose exponent is the difference of the two; invalid when either is.
        /// </summary>
        public static Prefix operator -(Prefix a, Prefix b)
        {
            if (!a.Valid)
                return a;
            if (!b.Valid)
                return b;
            return new Prefix(a.exponent - b.exponent, StateValid);
        }

        public static bool operator ==(Prefix a, Prefix b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Prefix a, Prefix b)
        {
            return !a.Equals(b);
        }

        public bool Equals(Prefix other)
        {
            return state == other.state && exponent == other.exponent;
        }

        public override bool Equals(object obj)
        {
            return obj is Prefix && Equals((Prefix)obj);
        }

        public override int GetHashCode()
        {
            return (exponent << 2) | state;
        }

        public override string ToString()
        {
            return GetStr(this);
        }
    }
}
