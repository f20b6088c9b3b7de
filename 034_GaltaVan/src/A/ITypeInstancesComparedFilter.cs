namespace A {
    /// <summary>
    /// Adds a way to update compared-filter info on top of the base filter.
    /// </summary>
    internal interface ITypeInstancesComparedFilter : GaltaVan.Profiler.Memory.ITypeInstancesFilter {
        void UpdateComparedFilterInfo(GaltaVan.Profiler.Memory.ComparedFilterInfo filterInfo);
    }
}
