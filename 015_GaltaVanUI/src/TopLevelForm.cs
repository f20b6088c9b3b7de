/*
 * Each instance registers itself and its control tree with DisplayStateTracker on construction.
 */
namespace GaltaVan.UI
{
	using System.Windows.Forms;

	using DevExpress.XtraEditors;

	public class TopLevelForm : XtraForm
	{
		public TopLevelForm()
		{
			DisplayStateTracker.TrackForm( this );
		}
	}
}
