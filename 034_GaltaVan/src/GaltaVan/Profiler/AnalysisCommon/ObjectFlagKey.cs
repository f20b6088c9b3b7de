/*
 * Pairs an object reference with a boolean as a dictionary key, so each object can hold two
 * separate entries, one per flag value.
 */
using System;

namespace GaltaVan.Profiler.AnalysisCommon
{
  internal struct ObjectFlagKey : IEquatable<ObjectFlagKey>
  {
    internal readonly object Instance;
    internal readonly bool Flag;
    internal ObjectFlagKey(object instance, bool flag)
    {
      this.Instance = instance;
      this.Flag = flag;
    }
    public bool Equals(ObjectFlagKey other)
    {
      // Equality uses reference identity, so two distinct objects that compare equal by value
      // still make different keys.
      if (object.ReferenceEquals(other.Instance, this.Instance))
        return other.Flag == this.Flag;
      return false;
    }
    public override bool Equals(object obj)
    {
      if (obj is ObjectFlagKey)
        return this.Equals((ObjectFlagKey) obj);
      return false;
    }
    public override int GetHashCode()
    {
      // Keys that are equal share the same instance, so they always get the same hash.
      return this.Instance.GetHashCode() + this.Flag.GetHashCode();
    }
  }
}
