/*
 * Result-code constants; Code100 and Code200 are uint, Code300 and Code400 are int.
 */
using System.ServiceModel;

namespace NetMemProfiler.Core.Internal
{
    internal static class ProfilerResultCodes
    {
        /// <summary>
        /// 0x800007D2 exceeds int.MaxValue; unchecked keeps the bits and gives a negative int.
        /// </summary>
        internal const int ErrorHResult = unchecked((int)0x800007D2);
        internal const uint Code100 = 100;
        internal const uint Code200 = 200;
        internal const int Code300 = 300;
        internal const int Code400 = 400;
    }
}
