namespace A
{
    #region Using Directives


    #endregion

    /// <summary>
    /// Uint entry kinds: None is zero, Primary is one and Secondary is two.
    /// </summary>
    internal enum EntryKind : uint
    {
        None = 0, Primary, Secondary
    }
}
