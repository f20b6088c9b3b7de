namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The sub views of the call stacks and methods page.
    /// </summary>
    public enum CallStacksAndMethodsSubView
    {
        CallStacks,
        Methods
    }
}
