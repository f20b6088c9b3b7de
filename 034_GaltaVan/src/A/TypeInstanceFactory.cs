/*
 * Delegate that builds a TResult from a type instance id and an inclusion flag.
 */
namespace A
{
    #region Using Directives

    using GaltaVan.Profiler.Memory;

    #endregion


    internal delegate TResult TypeInstanceFactory<TResult>(TypeInstanceId instanceId, bool isIncluded);
}
