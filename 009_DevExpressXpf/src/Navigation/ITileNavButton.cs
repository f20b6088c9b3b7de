/*
 * Tile nav button contract: owning button collection and a main-button flag.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Navigation
{
	interface ITileNavButton
	{
		NavButtonCollection OwnerCollection { get; set; }
		bool IsMain { get; }
	}
}
