/*
 * None and Default share zero, and Minimal and Low share one, so Level2 is two.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum DetailLevel
    {
        None = 0, Default = 0, Minimal = 1, Low = 1, Level2, Level3, Level4, Level5, Level6, Level7, Level8, Level9
    }
}
