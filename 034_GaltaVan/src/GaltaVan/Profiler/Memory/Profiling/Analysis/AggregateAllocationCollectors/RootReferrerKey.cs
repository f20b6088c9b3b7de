/*
 * Wraps a RootReferrer so it can key a hash collection, comparing keys through the referrer's
 * Matches method instead of by reference.
 */
using System;

namespace GaltaVan.Profiler.Memory.Profiling.Analysis.AggregateAllocationCollectors {
   internal struct RootReferrerKey : System.IEquatable<RootReferrerKey>{
      readonly GaltaVan.Profiler.Memory.RootReferrer rootReferrer;

      internal RootReferrerKey(GaltaVan.Profiler.Memory.RootReferrer rootReferrer) {
         this.rootReferrer = rootReferrer;
      }

      public bool Equals(RootReferrerKey other) {
         // A key with a null referrer equals only another key whose referrer is also null.
         if (this.rootReferrer==null) return other.rootReferrer==null;
         return this.rootReferrer.Matches(other.rootReferrer);
      }

      public override bool Equals(object obj) {
         return obj is RootReferrerKey && Equals((RootReferrerKey)obj);
      }
      public override int GetHashCode() {
         // All null-referrer keys share hash 0.
         if (this.rootReferrer==null) return 0;
         return this.rootReferrer.GetHashCode();
      }
   }
}
