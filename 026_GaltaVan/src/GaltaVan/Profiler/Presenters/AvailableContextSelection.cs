namespace GaltaVan.Profiler.Presenters
{
    /// <summary>
    /// How many contexts may be chosen. The view treats SingleOrAll like Multiple.
    /// </summary>
    public enum AvailableContextSelection
    {
        /// <summary>
        /// Only a single context should be selected.
        /// </summary>
        Single,

        /// <summary>
        /// Multiple contexts may be selected.
        /// </summary>
        Multiple,

        /// <summary>
        /// Either a single or all contexts should be selected. Equivalent to <see cref="Multiple"/>in the view.
        /// </summary>
        SingleOrAll
    }
}
