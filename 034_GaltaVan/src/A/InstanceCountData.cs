/*
 * Plain mutable counters: total, new, removed and disposed instances as uint, plus total and new
 * bytes as long.
 */
namespace A {
	internal struct InstanceCountData {
		internal uint InstanceCount;
		internal uint NewInstanceCount;
		internal uint RemovedInstanceCount;
		internal long TotalBytes;
		internal long NewBytes;
		internal uint DisposedInstanceCount;
	}
}
