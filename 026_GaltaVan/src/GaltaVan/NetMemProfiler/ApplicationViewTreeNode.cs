/*
 * A view tree node that carries a ProfiledApplicationHandle, fixed at construction and read back
 * through Handle, so tree code can map the node to its application.
 */
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.UI;
using GaltaVan.Util;

namespace GaltaVan.NetMemProfiler
{
	#region Support classes

	/// <summary>
	/// Application node in a view tree.
	/// </summary>
	internal sealed class ApplicationViewTreeNode : ViewTreeNode
	{
		private readonly ProfiledApplicationHandle _handle;

		internal ApplicationViewTreeNode(ProfiledApplicationHandle handle)
		{
			_handle = handle;
		}

		internal ProfiledApplicationHandle Handle
		{
			get { return _handle; }
		}
	}
	
	#endregion
}
