/*
 * Contract for objects that expose the id of their associated call stack.
 */
namespace A
{
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler;

    internal interface ICallStackOwner
    {
        GaltaVan.Profiler.CallStackId CallStackId { get; }
    }
}
