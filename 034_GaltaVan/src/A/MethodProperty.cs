/*
 * Method kinds numbered from zero, with Vanilla first and PureIntroducing at six.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum MethodProperty
    {
        Vanilla, Virtual, Static, Friend, Introducing, PureVirtual, PureIntroducing
    }
}
