/*
 * Delegate that takes an instance id and returns a ReferenceWalkerAction.
 */
namespace GaltaVan.Profiler.Memory
{
    public delegate ReferenceWalkerAction ReferenceWalkerCallback(TypeInstanceId instanceId);
}
