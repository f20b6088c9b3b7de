/*
 * Turns a type instance accessor into an integer result.
 */
namespace GaltaVan.Profiler.Memory {
    internal interface ITypeInstanceEvaluator {
        int Evaluate(GaltaVan.Profiler.Memory.TypeInstanceAccessor accessor);
    }
}
