/*
 * Contract for a details presenter that holds a selected resource and a selected resource
 * instance, raises a separate event when either changes, and exposes the instances the user can
 * navigate between.
 */
using System;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Metadata.Native;

namespace GaltaVan.NetMemProfiler.ResourceTracker.Presenters
{
	public interface IResourceInstanceDetailsPresenter : IDetailsPresenter, IDisposable
	{
		event EventHandler? SelectedResourceChanged;

		event EventHandler? SelectedInstanceChanged;

		ResourceInstanceBase SelectedInstance { get; set; }

		/// <summary>
		/// Sets the instance together with its navigation collection in one call, which the
		/// SelectedInstance setter cannot do.
		/// </summary>
		void SetSelectedInstance( ResourceInstanceBase instance, ResourceInstanceIdCollection navigationInstances );

		UnmanagedResource? SelectedResource { get; set; }

		/// <summary>
		/// Gets the collection of objects that the user may navigate between.
		/// </summary>
		ResourceInstanceIdCollection NavigationInstances { get; }
	}
}
