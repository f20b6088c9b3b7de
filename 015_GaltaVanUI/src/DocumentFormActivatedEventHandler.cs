/*
 * Handler signature for the DocumentFormActivated event of IDocumentFormTracker.
 */
namespace GaltaVan.UI
{
	public delegate void DocumentFormActivatedEventHandler(object source, DocumentFormActivatedEventArgs e);
}
