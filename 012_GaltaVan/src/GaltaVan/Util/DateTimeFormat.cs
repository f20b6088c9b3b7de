namespace GaltaVan.Util
{
    /// <summary>
    /// How a date and time is written; the values index TimeConvert's format tables, from the
    /// numeric form ("M/d/yy") to the one with the day's name ("dddd, MMMM dd, yyyy").
    /// </summary>
    public enum DateTimeFormat
    {
        Short = 0,
        Medium = 1,
        Long = 2,
        Full = 3,
        SmartDate,
        AbsoluteTime,
        Fixed13
    }
}
