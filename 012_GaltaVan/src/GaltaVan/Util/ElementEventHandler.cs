/*
 * Signature for handlers that take an ElementEventArgs index and value.
 */
namespace GaltaVan.Util
{
  public delegate void ElementEventHandler(object sender, ElementEventArgs e);
} // namespace GaltaVan.Util
