/*
 * Supplies a RetrievedFieldDataCollection through its one method.
 */
namespace GaltaVan.Profiler.Memory
{
    public interface IFieldDataProvider
    {
        RetrievedFieldDataCollection GetFieldDataCollection();
    }
}
