using System;
using System.Linq;

using GaltaVan.NetMemProfiler;

namespace GaltaVan.NetMemProfiler.Presenters
{
	/// <summary>
	/// Event arguments for event used to update the <see cref="IgnoredIssueItem"/> tooltip, that can be
	/// shown from a IssuesControl.
	/// </summary>
	internal class IgnoredIssueToolTipEventArgs : EventArgs
	{
		/// <summary>
		/// Handlers fill ToolTip for this item; it stays null if no handler sets it.
		/// </summary>
		internal readonly IgnoredIssueItem Item;

		internal string ToolTip;

		internal IgnoredIssueToolTipEventArgs(IgnoredIssueItem item)
		{
			Item = item;
		}
	}
}
