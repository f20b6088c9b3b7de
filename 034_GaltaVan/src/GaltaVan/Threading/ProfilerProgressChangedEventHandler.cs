/*
 * Event handler signature that receives the sender and a ProfilerProgressChangedEventArgs.
 */
namespace GaltaVan.Threading
{
	public delegate void ProfilerProgressChangedEventHandler(object source, ProfilerProgressChangedEventArgs e);

}
