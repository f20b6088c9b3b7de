/*
 * Builds a grid instances view around an InstancePathView: the constructor wraps the path in a
 * GridTreePathView, which hooks the path's tree events, sets the path's two visibility states and
 * turns on its refresh button, and GridPath exposes that wrapper.
 */
using DevExpress.XtraEditors;

using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler
{
	#region FlatGridInstancesView class

	internal sealed class FlatGridInstancesView<TItemData> : GridInstancesView, IInstancesView<TItemData>, IEditorLocker
	{
		private readonly GridTreePathView<TItemData> _gridPathDetailsView;

		internal FlatGridInstancesView(InstancePathView path, ControlNavigator navigator)
			: base(navigator)
		{
			_gridPathDetailsView = new GridTreePathView<TItemData>(path);

			path.SetVisibility(ViewVisibility.Hidden, ViewVisibility.Visible);

			path.AllowRefreshingButton = true;
		}

		#region IPathView<t> Members

		public TreePathView<TItemData> GridPath
		{
			get { return _gridPathDetailsView; }
		}

		#endregion

	}
	#endregion
}
