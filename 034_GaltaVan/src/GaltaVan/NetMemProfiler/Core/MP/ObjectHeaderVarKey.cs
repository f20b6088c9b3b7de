/*
 * Pairs an object with a boolean as a value key, matching the object by identity and the flag by
 * value.
 */
namespace GaltaVan.NetMemProfiler.Core.MP
{
    internal struct ObjectHeaderVarKey : System.IEquatable<ObjectHeaderVarKey>
    {
        internal readonly object Target;
        internal readonly bool Flag;

        internal ObjectHeaderVarKey(object target, bool flag)
        {
            this.Target = target;
            this.Flag = flag;
        }

        public bool Equals(ObjectHeaderVarKey other)
        {
            // Object == compares references, so distinct targets that override Equals stay
            // different keys.
            return other.Target == this.Target && other.Flag == this.Flag;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectHeaderVarKey && this.Equals((ObjectHeaderVarKey)obj);
        }

        public override int GetHashCode()
        {
            // A null Target throws here.
            return this.Target.GetHashCode() + this.Flag.GetHashCode();
        }
    }

}
