namespace GaltaVan.Util.StdMath {
	/// <summary>
	/// All useful constants may be constructed from this class.
	/// </summary>
	public class NumericConstant : Parameter {
		protected double _value;

		/// <summary>
		/// The value is fixed once constructed, though subclasses can still change the protected
		/// field.
		/// </summary>
		public NumericConstant(double _value) {
			this._value = _value;
		}
		public double Value {
			get {
				return _value;
			}
		}
	}
}
