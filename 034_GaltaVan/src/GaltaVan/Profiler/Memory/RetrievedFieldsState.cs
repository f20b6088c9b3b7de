/*
 * State of retrieved fields: Normal 0, MissingFields 1, IsTruncated 2.
 */
namespace GaltaVan.Profiler.Memory
{
    public enum RetrievedFieldsState
    {
        Normal, 

        MissingFields, 

        IsTruncated
    }
}
