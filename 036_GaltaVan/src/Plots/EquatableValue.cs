namespace Plots
{

	public abstract class EquatableValue
	{
		public abstract global::AxisKind Key
		{
			get;
		}

		public abstract bool Equals(global::Plots.EquatableValue other);

		public override bool Equals(object obj)
		{
			// Two values are equal only if their exact runtime types match before the typed Equals
			// runs, so a subclass never equals its base type.
			return obj != null && obj.GetType() == this.GetType() && this.Equals((global::Plots.EquatableValue)obj);
		}

		public override int GetHashCode()
		{
			// The hash stays reference-based. Subclasses that override value equality must also
			// override GetHashCode for use as hash keys.
			return base.GetHashCode();
		}

		protected EquatableValue()
		{
		}
	}
}
