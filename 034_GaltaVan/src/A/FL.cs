using System;

namespace A
{
    internal static class FL
    {
        /// <summary>
        /// Converts an elapsed time read from a real time report, in ticks, to a TimeSpan.
        /// </summary>
        internal static TimeSpan YN(long ticks)
        {
            return new TimeSpan(ticks);
        }
    }
}
