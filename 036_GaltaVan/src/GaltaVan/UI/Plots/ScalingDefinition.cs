namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Used for creating scalers to use for axes that shares axis range.
	/// </summary>
    public abstract class ScalingDefinition
	{
        protected ScalingDefinition() { }

        public abstract ScalingType ScalingType { get; }

        public abstract bool Equals(ScalingDefinition other);

        /// <summary>
        /// Equality requires the same runtime type before the typed Equals is called, so subclasses
        /// never compare equal to a base type.
        /// </summary>
        public override bool Equals(object other)
        {
            return other != null && other.GetType() == GetType() && Equals((ScalingDefinition)other);
        }

        public override int GetHashCode()
        {
            // Equal definitions always share the same runtime type, so hashing on the type keeps
            // hash-based lookups consistent with Equals.
            return GetType().GetHashCode();
        }
	}

    public class LinearScalingDefinition : ScalingDefinition
    {
        public LinearScalingDefinition() { }

        public override ScalingType ScalingType
        {
            get { return ScalingType.Linear; }
        }

        public override bool Equals(ScalingDefinition other)
        {
            // Linear definitions have no parameters, so any two of this exact type are equal.
            return other != null && other.GetType() == GetType();
        }
    }
}
