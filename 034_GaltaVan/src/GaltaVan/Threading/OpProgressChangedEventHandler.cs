/*
 * Event handler signature that receives the sender and an OpProgressChangedEventArgs.
 */
namespace GaltaVan.Threading
{
	public delegate void OpProgressChangedEventHandler(object source, OpProgressChangedEventArgs e);
}
