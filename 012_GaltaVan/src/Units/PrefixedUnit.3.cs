using System;
using GaltaVan.Util;

namespace Units
{
	/// <summary>Unit along a single base dimension, with an optional prefix.</summary>
	sealed partial class PrefixedUnit : Unit
	{
		// use this constructor for prefixed atomic units
		internal PrefixedUnit(string s, string ts, string es, BaseDimension q, int d)
			: base(1.0, makedims(d), true, false, es, q)
		{
			this.symbol = s;
			this.prefix = Prefix.NONE;
		}

		internal PrefixedUnit(string s, string ts, string es, BaseDimension q, Prefix p, int d)
			: base(1.0, makedims(d), true, false, es, q)
		{
			symbol = s;
			prefix = p;
			if (!p.IsValid)
			{
				throw new ArgumentException("Prefix must be valid");
			}
		}

		private static double[] makedims(int p)
		{
			double[] ds = new double[9];
			// Sets power 1 in the single base dimension d (0 to 8); every other exponent stays
			// zero.
			ds[p] = 1.0;
			return ds;
		}

		#region Unit overrides

		/// <summary>Return string of symbol including prefix (if any).</summary>
		public override string GetName(bool useprefixes, UnitNameStyle p)
		{
			if (useprefixes && prefix != Prefix.NONE)
			{
				return Prefix.GetSymbol(prefix) + symbol;
			}
			else
			{
				return symbol;
			}
		}

		/// <summary>Return full name of unit, including prefix (if any).</summary>
		public override string GetPluralName(bool useprefixes, UnitNameStyle p)
		{
			if (useprefixes && prefix != Prefix.NONE)
			{
				return Prefix.GetSymbol(prefix) + symbol;
			}
			else
			{
				return symbol;
			}
		}

		// functional: return prefixed value
		public override double Magnitude()
		{
			return 1.0;
		}

		// functional: return definition
		public override Prefix DefaultPrefix()
		{
			return prefix;
		}

		// mixed: which prefixes are allowed - always the standard ones
		public override Prefix[] GetSupportedPrefixes()
		{
			// Every prefixed unit offers the same thousand-step prefix set, whatever its base
			// dimension.
			return Prefix.THOUSAND_PREFIXES;
		}

		#endregion
	}
}
