using System.Windows.Forms;

namespace GaltaVan.UI
{
	// -----------------------------------------------------------------
	// TrimDirection
	// -----------------------------------------------------------------
	public enum TrimDirection
	{
		None,
		Horizontal,
		Vertical,
		Both
	}

	/// <summary>
	/// Implemented by controls that can shrink themselves to fit their content.
	/// </summary>
	public interface ITrimmableControl
	{
		void trim();
	}
}
