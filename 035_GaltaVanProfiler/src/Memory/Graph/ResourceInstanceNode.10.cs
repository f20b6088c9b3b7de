namespace GaltaVan.Profiler.Memory.Graph
{
	using GaltaVan.Profiler.Memory.ResourceTracker;

	/// <summary>
	/// Represnets an instance of a resource, e.g. a GDI+ bitmap instance.
	/// </summary>
	public partial class ResourceInstanceNode : InstanceGraphNode
	{
		/// <summary>
		/// Gets the resource id which identifies this instance.
		/// </summary>
		public ResourceInstanceId ResourceInstanceId
		{
			// Returns the stored id as is; the getter does no lookup, validation or null check.
			get { return this.resourceId; }
		}
	}
}
