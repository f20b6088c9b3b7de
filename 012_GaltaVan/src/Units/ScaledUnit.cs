using GaltaVan.Util;

namespace Units
{
	/// <summary>Unit defined as a scaled product of other units.</summary>
	sealed partial class ScaledUnit : Unit
	{
		internal ScaledUnit(string s, string ts, string es, BaseDimension q, UnitTerm[] p, double s0,
		                    Prefix[] bp)
			: base(reduceBaseUnitFactors(p) * s0, combineDimensions(p), true, false, es, q)
		{
			name = s;

			if (bp == null)
			{
				// A null prefix list falls back to the thousand-step prefixes.
				basePrefixes = Prefix.THOUSAND_PREFIXES;
			}
			else
			{
				basePrefixes = bp;
			}
		}

		internal ScaledUnit(string s, string ts, string es, UnitTerm[] p, double s0)
			: this(s, ts, es, BaseDimension.Unknown, p, s0, null)
		{
		}

		internal ScaledUnit(string s, string ts, string es, BaseDimension q, UnitTerm[] p)
			: this(s, ts, es, q, p, 1.0, null)
		{
		}

		// use this constructor for derived units
		internal ScaledUnit(string s, string ts, string es, UnitTerm[] p, double s0, Prefix[] bp)
			: this(s, ts, es, BaseDimension.Unknown, p, s0, bp)
		{
		}

		// use this constructor for derived units
		internal ScaledUnit(string s, string ts, string es, UnitTerm[] p, Prefix[] bp)
			: this(s, ts, es, BaseDimension.Unknown, p, 1.0, bp)
		{
		}

		#region Unit overrides

		/// <summary>Get symbol, possibly with prefix.</summary>
		public override string GetName(bool useprefixes, UnitNameStyle style)
		{
			// Both names ignore prefixes and style and return the fixed name.
			return name;
		}

		/// <summary>Get name, possibly with prefix.</summary>
		public override string GetPluralName(bool useprefixes, UnitNameStyle style)
		{
			return name;
		}

		// mixed: functional: get prefixed value
		public override double Magnitude()
		{
			return 1.0;
		}

		// mixed: functional: get prefix
		public override Prefix DefaultPrefix()
		{
			return Prefix.NONE;
		}

		// mixed: which prefixes are allowed
		public override Prefix[] GetSupportedPrefixes()
		{
			return basePrefixes;
		}

		#endregion
	}
}
