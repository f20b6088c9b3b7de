/*
 * Single-method contract that takes a type instance accessor and scores it as an integer.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.Internal
{
    internal interface ITypeInstanceEvaluator
    {
		int Evaluate(TypeInstanceAccessor instance);
    }
}
