/*
 * Pairs a physical quantity name with an optional Unit and provides symbol strings, value equality
 * and an emptiness test. A null quantity name is stored as an empty string, so the name is never
 * null. The unit may be null, and then both symbol strings come back empty.
 */
using System;

namespace GaltaVan.Util
{
	/// <summary>
	/// QuantifiedUnit represents a combination of a physical quantity, e.g. pressure and a unit, e.g. Pa.
	/// 
	/// It is useful for displaying labels for graphs, for example.
	/// </summary>
	public sealed class QuantifiedUnit
	{
		/// <summary>
		/// IsEmpty is true for this instance, because its name is empty and its unit is null.
		/// </summary>
		public static readonly QuantifiedUnit Empty = new QuantifiedUnit("", (Unit)null);

		private string physicalQuantity;
		
		private Unit unit;

		public QuantifiedUnit(string physicalQuantity, string unitStr) {
			this.physicalQuantity = physicalQuantity != null ? physicalQuantity : "";
			this.unit = Unit.Create(unitStr);
		}

		public QuantifiedUnit(string physicalQuantity, Unit unit) {
			this.physicalQuantity = physicalQuantity != null ? physicalQuantity : "";
			this.unit = unit;
		}

		public Unit Unit {
			get {
				return this.unit;
			}
		}

		public string GetSymbolString(bool includePrefix)
		{
			return (this.unit != null) ? this.unit.GetSymbolString(includePrefix) : "";
		}

		public string GetRtfSymbolString(bool includePrefix) {
			return (this.unit != null) ? this.unit.GetRtfSymbolString(includePrefix) : "";
		}

		public string PhysicalQuantity
		{
			get
			{
				return this.physicalQuantity;
			}
		}

		#region Overriden object members

		public override bool Equals(object other) {
			QuantifiedUnit qu = other as QuantifiedUnit;
			// Names are compared ordinally, and units through object.Equals, so two null units
			// count as equal.
			return (qu != null) && (this.physicalQuantity == qu.physicalQuantity) && object.Equals(this.unit, qu.unit);
		}

		public override int GetHashCode() {
			// The name is never null, so only the unit needs a null check here.
			return this.physicalQuantity.GetHashCode() + (unit != null ? unit.GetHashCode() : 0);
		}

		public override string ToString()
		{
			// With a null unit, the result ends in a comma and a space, e.g. "Pressure, ".
			return String.Format("{0}, {1}", this.physicalQuantity, this.GetSymbolString(true));
		}

		#endregion

		public bool IsEmpty {
			get {
				return physicalQuantity.Length == 0 && unit == null;
			}
		}
	}
}
