/*
 * Holds a BM that can be dropped once: after Invalidate, IsValid is false and both ThrowIfInvalid
 * and the InstanceInfo getter throw InvalidOperationException. A caller holding this wrapper
 * therefore sees the loss instead of reaching a stale object.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class InstanceInfoReference
	{
		private BM instanceInfo;

		internal InstanceInfoReference(BM instanceInfo)
		{
			this.instanceInfo = instanceInfo;
		}

		internal bool IsValid
		{
			get
			{
				return this.instanceInfo != null;
			}
		}

		internal void Invalidate()
		{
			this.instanceInfo = null;
		}

		internal void ThrowIfInvalid()
		{
			if (this.instanceInfo == null)
			{
				throw new InvalidOperationException("The instance information is no longer valid.");
			}
		}

		internal BM InstanceInfo
		{
			get
			{
				if (this.instanceInfo != null)
				{
					return this.instanceInfo;
				}

				throw new InvalidOperationException("The instance information is no longer valid.");
			}
		}
	}
}
