/*
 * Handler signature for the DocumentFormShown event of IDocumentFormShower.
 */
namespace GaltaVan.UI
{
	public delegate void DocumentFormShownEventHandler(object source, DocumentFormShownEventArgs e);
}
