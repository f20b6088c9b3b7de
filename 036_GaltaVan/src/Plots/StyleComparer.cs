/*
 * Counts any two instances of the same runtime type as equal, keyed to AxisKind.P.
 */
namespace Plots {
	public class StyleComparer : EquatableValue {
		public StyleComparer() {}

		public override AxisKind Key { get { return AxisKind.P; } }

		public override bool Equals(EquatableValue a) {
			return a.GetType() == this.GetType();
		}
	}
}
