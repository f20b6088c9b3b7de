/*
 * Lets an owner, an instance id and a filter be enumerated as TypeInstanceId values through the
 * owner's ES.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace A
{
	internal struct InstanceIdEnumerable : IEnumerable<TypeInstanceId>, IEnumerable
	{
		private BM owner;
		private TypeInstanceId instanceId;
		private ReferencesFilter filter;

		internal InstanceIdEnumerable(BM owner, TypeInstanceId instanceId, ReferencesFilter filter)
		{
			this.owner = owner;
			this.instanceId = instanceId;
			this.filter = filter;
		}

		/// <summary>
		/// foreach binds to this public method and gets BM.TM itself; the two interface versions
		/// below return the same enumerator typed as an interface.
		/// </summary>
		public BM.TM GetEnumerator()
		{
			return this.owner.ES(this.instanceId, this.filter);
		}

		IEnumerator<TypeInstanceId> System.Collections.Generic.IEnumerable<GaltaVan.Profiler.Memory.TypeInstanceId>.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
