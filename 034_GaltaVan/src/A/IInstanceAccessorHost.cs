/*
 * A host receives a TypeInstanceAccessor through SetAccessor, which returns an int.
 */
namespace A
{
    internal interface IInstanceAccessorHost
    {
        int SetAccessor(GaltaVan.Profiler.Memory.TypeInstanceAccessor accessor);
    }
}
