/*
 * Alignment choices where None is zero and DWord carries the value four.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum AlignmentKind
    {
        None, DWord = 4
    }
}
