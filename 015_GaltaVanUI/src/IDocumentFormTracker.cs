/*
 * Tracks document forms: it exposes the active one, raises DocumentFormActivated when one is
 * activated, and maps any child control to the document form that contains it.
 */
using System.Windows.Forms;

namespace GaltaVan.UI
{
	public interface IDocumentFormTracker
	{
		// -----------------------------------------------------------------
		// Interface
		// -----------------------------------------------------------------
		event DocumentFormActivatedEventHandler DocumentFormActivated;

		// -----------------------------------------------------------------
		// Interface
		// -----------------------------------------------------------------
		Form ActiveForm
		{
			get;
		}

		// -----------------------------------------------------------------
		// Interface
		// -----------------------------------------------------------------
		Form GetDocumentFormFromChild(Control child);
	}
}
