/*
 * Twelve independent bits from 1 to 2048 that combine with bitwise or; for example, 5 means
 * Feature1 plus Feature3.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    [Flags]
    internal enum FeatureFlags : uint
    {
        Feature1 = 1,
        Feature2 = 2,
        Feature3 = 4,
        Feature4 = 8,
        Feature5 = 16,
        Feature6 = 32,
        Feature7 = 64,
        Feature8 = 128,
        Feature9 = 256,
        Feature10 = 512,
        Feature11 = 1024,
        Feature12 = 2048
    }
}
