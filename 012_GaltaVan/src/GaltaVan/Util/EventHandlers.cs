/*
 * Declares delegate types for absolute-time, lock-state and locks-released notifications.
 */
namespace GaltaVan.Util
{
	public delegate void AbsTimeEventHandler(object source, AbsTimeEventArgs e);

	public delegate void LockStateEventHandler(object sender, LockStateEventArgs e);

	public delegate void LocksReleasedEventHandler(object source, LocksReleasedEventArgs e);
}
