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
			// Equal values always share the same runtime type, so hashing on the type keeps
			// hash-based lookups consistent with Equals.
			return GetType().GetHashCode();
		}

		protected EquatableValue()
		{
		}
	}
}
