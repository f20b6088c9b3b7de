/*
 * Pairs a set of ModifierFlags with a single byte value.
 */
namespace A
{
    #region Using Directives

    #endregion

    internal struct ModifiedValue
    {
        internal ModifierFlags Modifiers;
        internal byte Value;
    }
}
