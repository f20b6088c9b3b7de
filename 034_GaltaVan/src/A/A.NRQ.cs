/*
 * Pairs an owner, an instance id and a filter so they can be walked with foreach or LINQ as
 * InstanceFieldReference values.
 */
using System.Collections;
using System.Collections.Generic;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata.Managed;

namespace A
{
	internal struct InstanceFieldReferenceEnumerable : IEnumerable<InstanceFieldReference>, IEnumerable
	{
		private BM owner;
		private TypeInstanceId instanceId;
		private ReferencesFilter filter;

		internal InstanceFieldReferenceEnumerable(BM owner, TypeInstanceId instanceId, ReferencesFilter filter)
		{
			this.owner = owner;
			this.instanceId = instanceId;
			this.filter = filter;
		}

		IEnumerator<InstanceFieldReference> System.Collections.Generic.IEnumerable<InstanceFieldReference>.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Each call goes back to the owner's FS with the stored id and filter, so enumerating
		/// twice produces two separate enumerators rather than replaying a cached list.
		/// </summary>
		public IEnumerator<InstanceFieldReference> GetEnumerator()
		{
			return this.owner.FS(this.instanceId, this.filter);
		}
	}
}
