namespace A
{
    /// <summary>
    /// The single root kind of a collapsed root node; NoneOrMixed stands for none or mixed.
    /// </summary>
    internal enum CollapsedRootKind
    {
        NoneOrMixed,
        Methods,
        StaticFields,
        GcHandles,
        RefCountedGcHandles,
        WeakGcHandles,
        OtherRoots,
        FinalizerQueues
    }
}
