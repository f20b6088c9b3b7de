/*
 * Wraps an owner, an instance id and a filter in a struct that can be enumerated as TypeInstanceId
 * values. Nothing is computed up front: each GetEnumerator call asks the owner's TS for a new
 * enumerator with the stored id and filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace A
{
	internal struct InstanceIdSequence : IEnumerable<TypeInstanceId>, IEnumerable
	{
		private BM owner;
		private TypeInstanceId instanceId;
		private ReferencesFilter filter;

		internal InstanceIdSequence(BM owner, TypeInstanceId instanceId, ReferencesFilter filter)
		{
			this.owner = owner;
			this.instanceId = instanceId;
			this.filter = filter;
		}

		public IEnumerator<TypeInstanceId> GetEnumerator()
		{
			return this.owner.TS(this.instanceId, this.filter);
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
