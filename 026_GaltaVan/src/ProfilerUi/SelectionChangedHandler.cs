namespace ProfilerUi
{
    /// <summary>
    /// Raised when the selection changes, with the memory leaks now selected.
    /// </summary>
    public delegate void SelectionChangedHandler(object sender, MemoryLeakCollection leaks);
}
