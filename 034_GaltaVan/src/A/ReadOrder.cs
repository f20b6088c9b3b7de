/*
 * Read order: Sequential is zero and Random is one.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    internal enum ReadOrder
    {
        Sequential, Random
    }
}
