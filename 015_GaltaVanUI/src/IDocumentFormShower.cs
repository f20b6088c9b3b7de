/*
 * Shows document forms, reports each one through DocumentFormShown, and lists the forms currently
 * shown.
 */
using GaltaVan;
using System.Windows.Forms;

namespace GaltaVan.UI
{
	public interface IDocumentFormShower
	{
		event DocumentFormShownEventHandler DocumentFormShown;

		void ShowDocumentForm(Form documentForm);

		Form[] GetShownDocumentForms();
	}
}
