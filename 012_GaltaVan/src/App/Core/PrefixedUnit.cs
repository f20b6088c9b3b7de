using System;

using GaltaVan.Diagnostics;
using GaltaVan.Util;


namespace App.Core
{
	
	/// <summary>
	/// An internal class used to construct base units with an optional prefix.
	/// </summary>
	internal sealed class PrefixedUnit : Unit {
		private string m_name;
		private GaltaVan.Util.Prefix m_prefixUsed;

		internal PrefixedUnit(string name, string pluralName, string symbolName, UnitKind id, int whichPow) :
			base(1.0, BuildExponent(whichPow), true, false, symbolName, id) {
			m_name = name;
			m_prefixUsed = GaltaVan.Util.Prefix.NONE;
		}
		
		/// <summary>
		/// Constructs a SI base unit.
		/// </summary>
		internal PrefixedUnit(string name, string pluralName, string symbolName, UnitKind id, GaltaVan.Util.Prefix pr, int whichPow) 
			: base(1.0, BuildExponent(whichPow), true, false, symbolName, id) 
		{
			m_name = name;
			m_prefixUsed = pr;
			//since this is a base class, the prefix must be valid.
			if (!pr.M) {
				throw new System.ArgumentException("Prefix must be valid");
			}
		}

		private static double[] BuildExponent(int whichPow) {
			double[] retVal = new double[9];
			// whichPow must be 0 to 8, otherwise the array index throws while the base constructor
			// runs.
			retVal[whichPow] = 1;
			return retVal;
		}
		
		
		/// <summary>
		/// Returns the name, preceded by the prefix symbol if prefixes are used.
		/// </summary>
		public override string FormatSymbol(bool usePrefixes, UnitFormatOptions uf) {
			// NONE is excluded so an unprefixed unit prints its bare name even when prefixes are
			// on.
			if (usePrefixes && m_prefixUsed != GaltaVan.Util.Prefix.NONE)
				return GaltaVan.Util.Prefix.bW(m_prefixUsed) + m_name;
			
			return m_name;
		}
		
		/// <summary>
		/// Returns the name, preceded by the prefix symbol if prefixes are used.
		/// </summary>
		public override string FormatAlias(bool usePrefixes, UnitFormatOptions uf) {
            if (usePrefixes && m_prefixUsed != GaltaVan.Util.Prefix.NONE)
                return GaltaVan.Util.Prefix.bW(m_prefixUsed) + m_name;

            return m_name;
        }

        /// <summary>
		/// The multiplier is always 1.0, since base units don't need
		/// conversion factors.
		/// </summary>
        public override double Multiplier()
        {
			return 1.0;
		}
		
        public override GaltaVan.Util.Prefix Prefix()
        {
			return m_prefixUsed;
		}
		
		public override GaltaVan.Util.Prefix[] PrefixOptions() {
			return GaltaVan.Util.Prefix.THOUSAND_PREFIXES;
		}
	}
}
