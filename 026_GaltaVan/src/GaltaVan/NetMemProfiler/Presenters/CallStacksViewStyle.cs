using GaltaVan.Profiler.Memory;
using GaltaVan.Mvvm;


namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The styles of the call stacks view.
    /// </summary>
    public enum CallStacksViewStyle
    {
        /// <summary>
        /// The primary, call stacks view as usual.
        /// </summary>
        CallStacks,

        /// <summary>
        /// The first level of frames in all call stacks, ie. method locations.
        /// </summary>
        FlatMethods,

        /// <summary>
        /// The first level of frames in all call stacks, ie. method locations as hierarchy.
        /// </summary>
        HierarchialMethods
    }
}
