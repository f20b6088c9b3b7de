namespace GaltaVan.Util
{
    /// <summary>
    /// A unit of time, from nanoseconds up to years. The values are consecutive, so that
    /// TimeConvert can index its tables by them and step from one unit to the next.
    /// </summary>
    public enum TimeBase
    {
        NanoSeconds = 0,
        MicroSeconds = 1,
        MilliSeconds = 2,
        SECONDS = 3,
        MINUTES = 4,
        HOURS = 5,
        DAYS = 6,
        MONTHS = 7,
        YEARS = 8,

        Seconds = SECONDS,
        Second = SECONDS,
        Msec = MilliSeconds,
        Days = DAYS,
        Month = MONTHS,
        SECOND = SECONDS, MINUTE = MINUTES, HOUR = HOURS, DAY = DAYS, MONTH = MONTHS, YEAR = YEARS,
        Minutes = MINUTES, Hours = HOURS, Months = MONTHS, Years = YEARS,
        Default = SECONDS
    }
}
