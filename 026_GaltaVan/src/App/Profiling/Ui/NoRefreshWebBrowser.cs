/*
 * Wraps WebBrowser so that calls to Refresh do nothing.
 */
using System.Windows.Forms;

namespace App.Profiling.Ui
{
	internal sealed class NoRefreshWebBrowser : WebBrowser
	{
		internal bool RefreshDisabled;

		/// <summary>
		/// The body is empty and never calls the base Refresh.
		/// </summary>
		public override void Refresh()
		{
		}
	}
}
