/*
 * Delegate mapping a work key to a new work key of the same type.
 */
namespace GaltaVan.NetMemProfiler.Core
{
    internal delegate TWorkKey ProcessWorkFunc<TWorkKey>(TWorkKey workKey);
}
