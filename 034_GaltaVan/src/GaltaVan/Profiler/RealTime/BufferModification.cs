/*
 * Shared real-time types: how a buffer changed (not at all, appended, or changed), a generic id
 * source, and the data-changed event handler signature.
 */
namespace GaltaVan.Profiler.RealTime
{
    public enum BufferModification
    {
        None,
        Appended,
        Changed,
    }

    public interface IIdProvider<T>
    {
        T GetNewId();
    }

    public delegate void RealTimeDataChangedEventHandler(object sender, RealTimeDataChangedEventArgs e);
}
