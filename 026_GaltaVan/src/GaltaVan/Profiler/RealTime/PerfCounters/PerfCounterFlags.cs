namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    /// <summary>
    /// Counter type bit fields. Each group is read through its own mask, for example type &amp;
    /// PERF_SIZE_MASK.
    /// </summary>
    static class PerfCounterFlags
    {
        internal const int PERF_SIZE_DWORD = 0x00000000;
        internal const int PERF_SIZE_LARGE = 0x00000100;
        internal const int PERF_SIZE_ZERO = 0x00000200;
        internal const int PERF_SIZE_VARIABLE_LEN = 0x00000300;
        /* bit field for size if above are not enough*/
        internal const int PERF_SIZE_MASK = 0x00000300;

        internal const int PERF_TYPE_NUMBER = 0x00000000;   // a number (at least one is supplied)
        internal const int PERF_TYPE_COUNTER = 0x00000400;   // an increasing numeric value
        internal const int PERF_TYPE_TEXT = 0x00000800;   // a text field
        internal const int PERF_TYPE_ZERO = 0x00000C00;   // displays a zero

        internal const int PERF_TYPE_MASK = 0x00000C00;
        internal const int PERF_NUMBER_HEX = 0x00000000;   // display as HEX value
        /// <summary>
        /// This shares 0x00010000 with PERF_COUNTER_RATE and PERF_TEXT_ASCII, so its meaning
        /// depends on the type field picked out by PERF_TYPE_MASK.
        /// </summary>
        internal const int PERF_NUMBER_DECIMAL = 0x00010000;   // display as a decimal integer

        internal const int PERF_NUMBER_DEC_1000 = 0x00020000;   // display as a decimal/1000

        internal const int PERF_NUMBER_MASK = 0x00030000;

        internal const int PERF_COUNTER_VALUE = 0x00000000;   // show as number
        internal const int PERF_COUNTER_RATE = 0x00010000;   // show as difference, first
        // derivative of raw data first.
        internal const int PERF_COUNTER_FRACTION = 0x00020000;   // show as average: d(Data0/Base)/dt
        internal const int PERF_COUNTER_BASE = 0x00030000;   // used as a base for the
        // previous counter.
        internal const int PERF_COUNTER_ELAPSED = 0x00040000;   // show as the difference
        // between the data and the
        // current clock time
        internal const int PERF_COUNTER_QUEUELEN = 0x00050000;   // show as the average queue
        // length over time, d(data0)/dt
        internal const int PERF_COUNTER_HISTOGRAM = 0x00060000;   // Counter begins or ends a histogram
        internal const int PERF_COUNTER_PRECISION = 0x00070000;   // Special case for 100 nS counter

        internal const int PERF_COUNTER_MASK = 0x00070000;

        internal const int PERF_TEXT_UNICODE = 0x00000000;   // a unicode text string
        internal const int PERF_TEXT_ASCII = 0x00010000;   // an ascii text string

        internal const int PERF_TEXT_MASK = 0x00010000;
        internal const int PERF_TIMER_TICK = 0x00000000;   // system performance ticks
        internal const int PERF_TIMER_100NS = 0x00100000;   // 100 Nanosecond timer ticks
        internal const int PERF_OBJECT_TIMER = 0x00200000;   // Special case for object timer

        internal const int PERF_TIMER_MASK = 0x00300000;

        internal const int PERF_DELTA_COUNTER = 0x00400000;   // Use previous value for delta-> emulated

        internal const int PERF_DELTA_BASE = 0x00800000;   // used as a base for the
        // previous counter

        internal const int PERF_INVERSE_COUNTER = 0x01000000;   // Display as (max-value) instead of value

        internal const int PERF_MULTI_COUNTER = 0x02000000;   // 'emulated'

        /// <summary>
        /// 0x00400000 | 0x00800000 | 0x01000000 | 0x02000000 = 0x03C00000, which covers the four
        /// calculation modifier flags above.
        /// </summary>
        internal const int PERF_CALC_MASK = 0x03C00000;

        internal const int PERF_DISPLAY_NO_SUFFIX = 0x00000000;
        internal const int PERF_DISPLAY_PER_SEC = 0x10000000;   // suffix "/sec"
        internal const int PERF_DISPLAY_PERCENT = 0x20000000;   // suffix "% " is displayed if none of the
        // display flags are set, no display suffix

        // (for compatibility with early
        // test versions)
        internal const int PERF_DISPLAY_SECONDS = 0x30000000;   // suffix " secs" is appended
        internal const int PERF_DISPLAY_NOSHOW = 0x40000000;// causes counter not to be displayed
        // in normal display. Use this where a 
        // counter is being displayed in a special 
        // way?
        internal const int PERF_DISPLAY_MASK = 0x70000000;

    }
}
