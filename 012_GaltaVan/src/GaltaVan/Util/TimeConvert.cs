using System;
using System.Globalization;
using System.Resources;
using System.Text;

namespace GaltaVan.Util
{
    /// <summary>
    /// Static class containing methods resolving different conversion issues of the DateTime object.
    /// </summary>
    public sealed class TimeConvert
    {
        /// <summary>
        /// 60 seconds in a minute.
        /// </summary>
        public const int SecondsPerMinute = 60;
        /// <summary>
        /// 3600 seconds in an hour.
        /// </summary>
        public const int SecondsPerHour = 3600;
        /// <summary>
        /// 86400 seconds in a day.
        /// </summary>
        public const int SecondsPerDay = 86400;
        /// <summary>
        /// Culture the cached tables were last resolved for. All cached tables below are valid only
        /// for this culture and are dropped together whenever a different culture is requested.
        /// </summary>
        static CultureInfo CurCultureInfo;

        /// <summary>
        /// Resets every cached table when the requested culture differs from the last one, so each
        /// table is rebuilt on its next request. Callers hold the type lock, which keeps the reset
        /// and the following rebuild from interleaving across threads. The comparison uses
        /// reference inequality on CultureInfo, so two distinct instances for the same culture
        /// still count as a change and clear the cache. mediumRelStr is not reset here, so once set
        /// it is kept across culture changes.
        /// </summary>
        private static void CheckCultureInfo( CultureInfo cultureInfo )
        {
            if (CurCultureInfo!=cultureInfo)
            {
                CurCultureInfo = cultureInfo;
                timeLongStr = null;
                timeShortStr = null;
                dateTimeFormats = null;
                shortRelStr = null;
                longRelStr = null;
                colonStrs = null;
            }
        }

        /// <summary>
        /// Private constructor: the type only exposes static members and is never instantiated.
        /// </summary>
        private TimeConvert()
        {
        }
        /// <summary>
        /// Local wall-clock time of the 1970-01-01 epoch, computed once when the type is
        /// initialised. Every double/DateTime conversion below is an offset from this value, so the
        /// result follows the time zone offset in force at the epoch rather than at the converted
        /// date. Because it is static readonly, a time zone change while the process runs is not
        /// picked up.
        /// </summary>
        static readonly DateTime LocalNow = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, CultureInfo.InvariantCulture.Calendar));

        private static string[] timeLongStr;
        private static string[] timeShortStr;

        /// <summary>
        /// Indexed as [DateTimeFormat][minimum TimeBase][8 - maximum TimeBase]. The last index
        /// counts down from years: 0 is a full date, and higher indexes drop the year, then the
        /// month, and so on.
        /// </summary>
        private static string[][][] dateTimeFormats;

        private static string[] colonStrs;

        private static string[] shortRelStr;

        private static string[][] longRelStr;

        private static string[] mediumRelStr;

        /// <summary>
        /// Resource manager bound to this type's resources. None of the table setters read from it;
        /// they all fall back to the built-in tables below.
        /// </summary>
        static ResourceManager RM = new ResourceManager( typeof( TimeConvert) );

        /// <summary>
        /// One block per DateTimeFormat value, in enum order. Inside a block, row N is the format
        /// for minimum precision N, so rows must stay in TimeBase order. Rows get shorter as
        /// precision coarsens, and indexing past a row's end throws IndexOutOfRangeException. Every
        /// block has 9 rows, one per TimeBase. The last three blocks, SmartDate
        /// (abbreviated month, for a time read against today), AbsoluteTime (numeric, for time
        /// axis ticks) and Fixed13 (fixed-width, zero-padded fields), write fractions with "f".
        /// </summary>
        static string[][][] englishDateTimeFormats =
            {
                new string[] []  
                {
                    new string[] { "M/d/yy H:mm:ss.000000000", "M/d H:mm:ss.000000000", "M/d H:mm:ss.000000000", "H:mm:ss.000000000" },
                    new string[] { "M/d/yy H:mm:ss.000000", "M/d H:mm:ss.000000", "M/d H:mm:ss.000000", "H:mm:ss.000000" },
                    new string[] { "M/d/yy H:mm:ss.000", "M/d H:mm:ss.000", "M/d H:mm:ss.000", "H:mm:ss.000" },
                    new string[] { "M/d/yy H:mm:ss", "M/d H:mm:ss", "M/d H:mm:ss", "H:mm:ss" },
                    new string[] { "M/d/yy H:mm", "M/d H:mm", "M/d H:mm", "H:mm" },
                    new string[] { "M/d/yy H:mm", "M/d H:mm", "M/d H:mm", "H:mm" },
                    new string[] { "M/d/yy", "M/d", "M/d"},
                    new string[] { "M/d/yy", "M/d" },
                    new string[] { "yy" }
                },
                new string[] []  
                {
                    new string[] { "MMM dd, yyyy H:mm:ss.000000000", "MMM dd H:mm:ss.000000000", "MMM dd H:mm:ss", "H:mm:ss.000000000" },
                    new string[] { "MMM dd, yyyy H:mm:ss.000000", "MMM dd H:mm:ss.000000", "MMM dd H:mm:ss.000000", "H:mm:ss.000000" },
                    new string[] { "MMM dd, yyyy H:mm:ss.000", "MMM dd H:mm:ss.000", "MMM dd H:mm:ss.000", "H:mm:ss.000" },
                    new string[] { "MMM dd, yyyy H:mm:ss", "MMM dd H:mm:ss", "MMM dd H:mm:ss", "H:mm:ss" },
                    new string[] { "MMM dd, yyyy H:mm", "MMM dd H:mm", "MMM dd H:mm", "H:mm" },
                    new string[] { "MMM dd, yyyy H:mm", "MMM dd H:mm", "MMM dd H:mm", "H:mm" },
                    new string[] { "MMM dd, yyyy", "MMM dd", "MMM dd" },
                    new string[] { "MMM, yyyy", "MMM" },
                    new string[] { "yyyy" }
                },
                new string[] []  
                {
                    new string[] { "MMMM dd, yyyy H:mm:ss.000000000", "MMMM dd H:mm:ss.000000000", "MMMM dd H:mm:ss", "H:mm:ss.000000000" },
                    new string[] { "MMMM dd, yyyy H:mm:ss.000000", "MMMM dd H:mm:ss.000000", "MMMM dd H:mm:ss.000000", "H:mm:ss.000000" },
                    new string[] { "MMMM dd, yyyy H:mm:ss.000", "MMMM dd H:mm:ss.000", "MMMM dd H:mm:ss.000", "H:mm:ss.000" },
                    new string[] { "MMMM dd, yyyy H:mm:ss", "MMMM dd H:mm:ss", "MMMM dd H:mm:ss", "H:mm:ss" },
                    new string[] { "MMMM dd, yyyy H:mm", "MMMM dd H:mm", "MMMM dd H:mm", "H:mm" },
                    new string[] { "MMMM dd, yyyy H:mm", "MMMM dd H:mm", "MMMM dd H:mm", "H:mm" },
                    new string[] { "MMMM dd, yyyy", "MMMM dd", "MMMM dd" },
                    new string[] { "MMMM, yyyy", "MMMM" },
                    new string[] { "yyyy" }
                },
                new string[] []  
                {
                    new string[] { "dddd, MMMM dd, yyyy H:mm:ss.000000000", "dddd, MMMM dd H:mm:ss.000000000", "dddd, MMMM dd H:mm:ss.000000000", "H:mm:ss.000000000" },
                    new string[] { "dddd, MMMM dd, yyyy H:mm:ss.000000", "dddd, MMMM dd H:mm:ss.000000", "dddd, MMMM dd H:mm:ss.000000", "H:mm:ss.000000" },
                    new string[] { "dddd, MMMM dd, yyyy H:mm:ss.000", "dddd, MMMM dd H:mm:ss.000", "dddd, MMMM dd H:mm:ss.000", "H:mm:ss.000" },
                    new string[] { "dddd, MMMM dd, yyyy H:mm:ss", "dddd, MMMM dd H:mm:ss", "dddd, MMMM dd H:mm:ss", "H:mm:ss" },
                    new string[] { "dddd, MMMM dd, yyyy H:mm", "dddd, MMMM dd H:mm", "dddd, MMMM dd H:mm", "H:mm" },
                    new string[] { "dddd, MMMM dd, yyyy H:mm", "dddd, MMMM dd H:mm", "dddd, MMMM dd H:mm", "H:mm" },
                    new string[] { "dddd, MMMM dd, yyyy", "dddd, MMMM dd", "dddd, MMMM dd" },
                    new string[] { "MMMM, yyyy", "MMMM" },
                    new string[] { "yyyy" }
                },
                new string[] []  
                {
                    new string[] { "MMM d, yyyy H:mm:ss.fffffff", "MMM d H:mm:ss.fffffff", "MMM d H:mm:ss.fffffff", "H:mm:ss.fffffff" },
                    new string[] { "MMM d, yyyy H:mm:ss.ffffff", "MMM d H:mm:ss.ffffff", "MMM d H:mm:ss.ffffff", "H:mm:ss.ffffff" },
                    new string[] { "MMM d, yyyy H:mm:ss.fff", "MMM d H:mm:ss.fff", "MMM d H:mm:ss.fff", "H:mm:ss.fff" },
                    new string[] { "MMM d, yyyy H:mm:ss", "MMM d H:mm:ss", "MMM d H:mm:ss", "H:mm:ss" },
                    new string[] { "MMM d, yyyy H:mm", "MMM d H:mm", "MMM d H:mm", "H:mm" },
                    new string[] { "MMM d, yyyy H:mm", "MMM d H:mm", "MMM d H:mm", "H:mm" },
                    new string[] { "MMM d, yyyy", "MMM d", "MMM d" },
                    new string[] { "MMM yyyy", "MMM" },
                    new string[] { "yyyy" }
                },
                new string[] []  
                {
                    new string[] { "yyyy-MM-dd HH:mm:ss.fffffff", "MM-dd HH:mm:ss.fffffff", "MM-dd HH:mm:ss.fffffff", "HH:mm:ss.fffffff" },
                    new string[] { "yyyy-MM-dd HH:mm:ss.ffffff", "MM-dd HH:mm:ss.ffffff", "MM-dd HH:mm:ss.ffffff", "HH:mm:ss.ffffff" },
                    new string[] { "yyyy-MM-dd HH:mm:ss.fff", "MM-dd HH:mm:ss.fff", "MM-dd HH:mm:ss.fff", "HH:mm:ss.fff" },
                    new string[] { "yyyy-MM-dd HH:mm:ss", "MM-dd HH:mm:ss", "MM-dd HH:mm:ss", "HH:mm:ss" },
                    new string[] { "yyyy-MM-dd HH:mm", "MM-dd HH:mm", "MM-dd HH:mm", "HH:mm" },
                    new string[] { "yyyy-MM-dd HH:mm", "MM-dd HH:mm", "MM-dd HH:mm", "HH:mm" },
                    new string[] { "yyyy-MM-dd", "MM-dd", "MM-dd" },
                    new string[] { "yyyy-MM", "MMM" },
                    new string[] { "yyyy" }
                },
                new string[] []  
                {
                    new string[] { "MM/dd/yy HH:mm:ss.fffffff", "MM/dd HH:mm:ss.fffffff", "MM/dd HH:mm:ss.fffffff", "HH:mm:ss.fffffff" },
                    new string[] { "MM/dd/yy HH:mm:ss.ffffff", "MM/dd HH:mm:ss.ffffff", "MM/dd HH:mm:ss.ffffff", "HH:mm:ss.ffffff" },
                    new string[] { "MM/dd/yy HH:mm:ss.fff", "MM/dd HH:mm:ss.fff", "MM/dd HH:mm:ss.fff", "HH:mm:ss.fff" },
                    new string[] { "MM/dd/yy HH:mm:ss", "MM/dd HH:mm:ss", "MM/dd HH:mm:ss", "HH:mm:ss" },
                    new string[] { "MM/dd/yy HH:mm", "MM/dd HH:mm", "MM/dd HH:mm", "HH:mm" },
                    new string[] { "MM/dd/yy HH:mm", "MM/dd HH:mm", "MM/dd HH:mm", "HH:mm" },
                    new string[] { "MM/dd/yy", "MM/dd", "MM/dd" },
                    new string[] { "MM/yyyy", "MM" },
                    new string[] { "yyyy" }
                }
            };

        /// <summary>
        /// Indexed by (int)TimeBase, so entries must follow TimeBase order from nanoseconds up to
        /// years.
        /// </summary>
        static string[] englishTimeShortStr = new string[] { "ns", "\u00b5s", "ms", "s", "min", "hour", "day", "month", "year" };
        static string[] englishTimeLongStr = new string[] { "nanoseconds", "microseconds", "milliseconds", "seconds", "minutes",
                                                                "hours", "days", "months", "years" };
        /// <summary>
        /// Declared alongside the English table but never selected by any setter below.
        /// </summary>
        static string[] swedishTimeLongStr = new string[] { "nanosekunder", "mikrosekunder", "millisekunder", "sekunder", "minuter",
                                                                  "timmar", "dagar", "m\u00e5nader", "\u00e5r" };

        /// <summary>
        /// Relative-time tables cover only nanoseconds through days: 7 entries, indexes 0-6.
        /// Passing MONTHS or YEARS, or any value above days, overflows the array.
        /// </summary>
        static readonly string[] shortRelativeStr = new string[] { "ns", "\u00b5s", "ms", "s", "min", "h", "d" };
        static readonly string[] mediumRelativeStr = new string[] { "nsec", "\u00b5sec", "msec", "sec", "min", "hour", "day" };

        static string[][] englishLongRelativeStr = new string[][] {
                new string [] { "nanosecond", "nanoseconds" },
                new string [] { "microsecond", "microseconds" },
                new string [] { "millisecond", "milliseconds" },
                new string [] { "second", "seconds" },
                new string [] { "minute", "minutes" },
                new string [] { "hour", "hours" },
                new string [] { "day", "days" },
        };


        /// <summary>
        /// Only the minute and hour positions, indexes 4 and 5, carry a separator. Every other unit
        /// maps to an empty string.
        /// </summary>
        static string[] colonRelativeStr = new string[] { "", "", "", "", ":", ":", "" };


        /// <summary>
        /// Each Set* helper follows the same pattern: take the type lock, drop the caches if the
        /// culture changed, then fill the one table it owns. They always hand back the shared array
        /// instance, so callers must not modify it.
        /// </summary>
        private static string[] SetTimeLongStr(CultureInfo cultureInfo)
        {
            lock (typeof(TimeConvert))
            {
                CheckCultureInfo(cultureInfo);
                if (timeLongStr == null)
                    timeLongStr = englishTimeLongStr;
                return timeLongStr;
            }
        }

        /// <summary>
        /// Gets a long localized description of the specified <see cref="TimeBase"/>.
        /// </summary>
        /// <param name="timeBase">The time base.</param>
        /// <param name="cultureInfo">The culture info specifiying the culture whose current calendar to use.</param>
        /// <returns>A string containing the name.</returns>
        public static string GetLongTimeString(TimeBase timeBase, CultureInfo cultureInfo)
        {
            // Indexes directly by the enum value with no range check, so a TimeBase outside 0-8
            // throws IndexOutOfRangeException.
            return SetTimeLongStr(cultureInfo)[(int)timeBase];
        }
        /// <summary>
        /// Gets a long localized description of the specified <see cref="TimeBase"/>,
        /// using the culture of the current UI thread.
        /// </summary>
        /// <param name="timeBase">The time base.</param>        
        /// <returns>A string containing the name.</returns>
        public static string GetLongTimeString(TimeBase timeBase)
        {
            return SetTimeLongStr(CultureInfo.CurrentUICulture)[(int)timeBase];
        }

        private static string[] SetTimeShortStr(CultureInfo cultureInfo)
        {
            lock (typeof(TimeConvert))
            {
                CheckCultureInfo(cultureInfo);
                if (timeShortStr == null)
                    timeShortStr = englishTimeShortStr;
                return timeShortStr;
            }
        }

        /// <summary>
        /// Gets a short localized description of the specified <see cref="TimeBase"/>.
        /// </summary>
        /// <param name="timeBase">The time base.</param>
        /// <param name="cultureInfo">The culture info specifiying the culture to use.</param>
        /// <returns>A string containing the name.</returns>
        public static string GetShortTimeString(TimeBase timeBase, CultureInfo cultureInfo)
        {
            return SetTimeShortStr(cultureInfo)[(int)timeBase];
        }

        /// <summary>
        /// Gets a short localized description of the specified <see cref="TimeBase"/>,
        /// using the culture of the current UI thread.
        /// </summary>
        /// <param name="timeBase">The time base.</param>
        /// <returns>A string containing the name.</returns>
        public static string GetShortTimeString(TimeBase timeBase)
        {
            return SetTimeShortStr(CultureInfo.CurrentUICulture)[(int) timeBase];
        }

        private static string[][][] setDateTimeFormatsStr(CultureInfo cultureInfo)
        {
            lock (typeof(TimeConvert))
            {
                CheckCultureInfo(cultureInfo);
                if (dateTimeFormats == null)
                    dateTimeFormats = englishDateTimeFormats;
                return dateTimeFormats;
            }
        }

        /// <summary>
        /// Gets a localized ".NET time format string" for a <see cref="DateTime"/> object,
        /// with a given maximum precision.
        /// </summary>
        /// <param name="format">The format of the string (time string, date string or date and time string).</param>
        /// <param name="maxTimeBase">The maximum precision (inclusive), e.g. year or year-month or a full precision DateTime string.</param>
        /// <param name="minTimeBase">The minimum precision to display, e.g. seconds or hours.</param>
        /// <param name="cultureInfo">The culture info specifiying the culture whose current calendar to use.</param>
        /// <returns>A localized .NET time format string, valid for use in <see cref="DateTime"/> related methods
        /// in the <see cref="String"/> class and related classes.</returns>
        public static string GetTimeFormatString(DateTimeFormat format, TimeBase maxTimeBase, TimeBase minTimeBase, CultureInfo cultureInfo)
        {
            // maxTimeBase must not be finer than minTimeBase. Anything else would address a column
            // with fewer date parts than the precision asks for.
            if (maxTimeBase < minTimeBase)
                throw new ArgumentOutOfRangeException("maxTimeBase", "maxTimeBase must be greater than or equal to minTimeBase");

            // The column is 8 minus maxTimeBase. For example, maxTimeBase YEARS (8) gives column
            // 0, a full date, and maxTimeBase DAYS (6) gives column 2, month and day with no year.
            // If the requested column is past the end of the row, the lookup throws
            // IndexOutOfRangeException rather than ArgumentOutOfRangeException.
            return setDateTimeFormatsStr(cultureInfo)[(int)format][(int)minTimeBase][8 - (int)maxTimeBase];
        }

        /// <summary>
        /// Gets a localized ".NET time format string" for a <see cref="DateTime"/> object,
        /// with a given time format and culture info.
        /// </summary>
        /// <param name="timeFormat">The time format.</param>
        /// <param name="cultureInfo">The culture info specifiying the culture whose current calendar to use.</param>
        /// <returns>A localized .NET time format string, valid for use in <see cref="DateTime"/> related methods
        /// in the <see cref="String"/> class and related classes.</returns>
        public static string GetTimeFormatString(TimeFormat timeFormat, CultureInfo cultureInfo)
        {
            // A TimeFormat's precision becomes the minimum time base for the lookup.
            return GetTimeFormatString(timeFormat.format, timeFormat.maxTimeBase, timeFormat.precision, cultureInfo);
        }

        /// <summary>
        /// Gets a localized ".NET time format string" for a <see cref="DateTime"/> object,
        /// with a given maximum precision, with the formatting conventions of the current UI culture.
        /// </summary>
        /// <param name="format">The format of the string (time string, date string or date and time string).</param>
        /// <param name="maxTimeBase">The maximum precision (inclusive), e.g. year or year-month or a full precision DateTime string.</param>
        /// <param name="minTimeBase">The minimum precision to display, e.g. seconds or hours.</param>        
        /// <returns>A localized .NET time format string, valid for use in <see cref="DateTime"/> related methods
        /// in the String class and related classes.</returns>
        public static string GetTimeFormatString(DateTimeFormat format, TimeBase maxTimeBase, TimeBase minTimeBase)
        {
            if (maxTimeBase < minTimeBase)
                throw new ArgumentOutOfRangeException("maxTimeBase", "maxTimeBase must be greater than or equal to minTimeBase");

            // Same lookup as the culture overload, but resolved against the current UI culture. A
            // thread switching culture therefore also resets the shared caches.
            return setDateTimeFormatsStr(CultureInfo.CurrentUICulture)[(int)format][(int)minTimeBase][8 - (int)maxTimeBase];
        }

        /// <summary>
        /// Gets a floating point multiplier (in seconds) for the specified <see cref="TimeBase"/>. The supported bases are
        /// nanoseconds, microseconds, milliseconds, <see cref="TimeBase.SECONDS"/>,
        /// <see cref="TimeBase.MINUTES"/>, <see cref="TimeBase.HOURS"/> and <see cref="TimeBase.DAYS"/>.
        /// </summary>
        /// <param name="timeBase">The time base type.</param>
        /// <returns>Returns the multiplier.</returns>
        public static double GetTimeBaseMultiplier(TimeBase timeBase)
        {
            // Returns seconds per unit: MINUTES gives 60, HOURS 3600, DAYS 86400. Units of
            // variable length, months and years, have no fixed multiplier and throw.
            switch (timeBase)
            {
                case TimeBase.NanoSeconds:
                    return 1e-9;
                case TimeBase.MicroSeconds:
                    return 1e-6;
                case TimeBase.MilliSeconds:
                    return 1e-3;
                case TimeBase.SECONDS:
                    return (double)1;
                case TimeBase.MINUTES:
                    return (double)SecondsPerMinute;
                case TimeBase.HOURS:
                    return (double)SecondsPerHour;
                case TimeBase.DAYS:
                    return (double)SecondsPerDay;
                default:
                    throw new ArgumentOutOfRangeException( "timeBase", "Only seconds, minutes, hours and days have a defined multiplier" );
            }
        }

        private static string[] SetShortRelTimeStr(CultureInfo cultureInfo)
        {
            lock (typeof(TimeConvert))
            {
                CheckCultureInfo(cultureInfo);
                if (shortRelStr == null)
                    shortRelStr = shortRelativeStr;
                return shortRelStr;
            }
        }

        /// <summary>
        /// Gets the name of a specified <see cref="TimeBase"/> (e.g. minutes) in a short format, in the 
        /// specified culture.
        /// </summary>
        /// <param name="timeBase">The <see cref="TimeBase"/>, e.g. minutes.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns>The short name, e.g. min.</returns>
        public static string GetShortRelativeTimeName(TimeBase timeBase, CultureInfo cultureInfo)
        {
            return SetShortRelTimeStr(cultureInfo)[(int)timeBase];
        }

        /// <summary>
        /// Gets the name of a specified <see cref="TimeBase"/> (e.g. minutes) in a short format, in the 
        /// current UI culture.
        /// </summary>
        /// <param name="timeBase">The <see cref="TimeBase"/>, e.g. minutes.</param>
        /// <returns>The short name, e.g. min.</returns>
        public static string GetShortRelativeTimeName(TimeBase timeBase)
        {
            return SetShortRelTimeStr(CultureInfo.CurrentUICulture)[(int)timeBase];
        }

        private static string[] SetMediumRelTimeStr(CultureInfo cultureInfo)
        {
            lock (typeof(TimeConvert))
            {
                CheckCultureInfo(cultureInfo);
                if (mediumRelStr == null)
                    mediumRelStr = mediumRelativeStr;
                return mediumRelStr;
            }
        }

        /// <summary>
        /// Gets the name of a specified <see cref="TimeBase"/> (e.g. minutes) in a medium format, in the 
        /// specified culture.
        /// </summary>
        /// <param name="timeBase">The <see cref="TimeBase"/>, e.g. minutes.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns>The medium name, e.g. min.</returns>
        public static string GetMediumRelativeTimeName(TimeBase timeBase, CultureInfo cultureInfo)
        {
            return SetMediumRelTimeStr(cultureInfo)[(int)timeBase];
        }

        /// <summary>
        /// Gets the name of a specified <see cref="TimeBase"/> (e.g. minutes) in a medium format, in the 
        /// current UI culture.
        /// </summary>
        /// <param name="timeBase">The <see cref="TimeBase"/>, e.g. minutes.</param>
        /// <returns>The medium name, e.g. min.</returns>
        public static string GetMediumRelativeTimeName(TimeBase timeBase)
        {
            return SetMediumRelTimeStr(CultureInfo.CurrentUICulture)[(int)timeBase];
        }

        private static string[][] SetRelTimeNameStr(CultureInfo cultureInfo)
        {
            lock (typeof(TimeConvert))
            {
                CheckCultureInfo(cultureInfo);
                if (longRelStr == null)
                    longRelStr = englishLongRelativeStr;
                return longRelStr;
            }
        }

        /// <summary>
        /// Gets the name of a specified <see cref="TimeBase"/> (e.g. minutes) in a long format, in the 
        /// specified culture.
        /// </summary>
        /// <param name="timeBase">The <see cref="TimeBase"/>, e.g. minutes.</param>
        /// <param name="number">If set to <see cref="NounNumber.Singular"/>, the name is singular, otherwise the name is plural.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns>The name, e.g. "minute".</returns>
        public static string GetLongRelativeTimeName(TimeBase timeBase, NounNumber number, CultureInfo cultureInfo)
        {
            // First index is the unit, 0-6. Second is the NounNumber value, which must be 0 or 1
            // because each entry holds only a singular and a plural form.
            return SetRelTimeNameStr(cultureInfo)[(int)timeBase][(int)number];
        }

        /// <summary>
        /// Gets the name of a specified <see cref="TimeBase"/> (e.g. minutes) in a long format, in the 
        /// current UI's culture.
        /// </summary>
        /// <param name="timeBase">The <see cref="TimeBase"/>, e.g. minutes.</param>
        /// <param name="number">If set to <see cref="NounNumber.Singular"/>, the name is singular, otherwise the name is plural.</param>
        /// <returns>The name, e.g. "minute".</returns>
        public static string GetLongRelativeTimeName(TimeBase timeBase, NounNumber number)
        {
            return SetRelTimeNameStr(CultureInfo.CurrentUICulture)[(int)timeBase][(int)number];
        }

        private static string[] SetRelTimeColonStr(CultureInfo cultureInfo)
        {
            lock (typeof(TimeConvert))
            {
                CheckCultureInfo(cultureInfo);
                if (colonStrs == null)
                    colonStrs = colonRelativeStr;
                return colonStrs;
            }
        }

        /// <summary>
        /// Gets the colon name of a specified <see cref="TimeBase"/> (e.g. minutes), in the specified culture.
        /// </summary>
        /// <param name="timeBase">The <see cref="TimeBase"/>, e.g. minutes.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns>The colon name, e.g. ":".</returns>
        public static string GetColonRelativeTimeName(TimeBase timeBase, CultureInfo cultureInfo)
        {
            return SetRelTimeColonStr(cultureInfo)[(int)timeBase];
        }

        /// <summary>
        /// Gets the colon name of a specified <see cref="TimeBase"/> (e.g. minutes), in the current
        /// UI culture.
        /// </summary>
        /// <param name="timeBase">The <see cref="TimeBase"/>, e.g. minutes.</param>
        /// <returns>The colon name, e.g. ":".</returns>
        public static string GetColonRelativeTimeName(TimeBase timeBase)
        {
            return SetRelTimeColonStr(CultureInfo.CurrentUICulture)[(int)timeBase];
        }

        /// <summary>
        /// Gets the name of the specified relative time <see cref="TimeBase"/>, e.g. "min" or ":" for <see cref="TimeBase.MINUTES"/>, in the specified culture.
        /// </summary>
        /// <param name="type">The the name type: ":" <see cref="RelateTimeNameType.Colon"/>, "min" <see cref="RelateTimeNameType.Short"/>, "minute" <see cref="RelateTimeNameType.Long"/> or "min" <see cref="RelateTimeNameType.Medium"/>.</param>
        /// <param name="timeBase">The time base.</param>
        /// <param name="number">For types <see cref="RelateTimeNameType.Colon"/>, <see cref="RelateTimeNameType.Medium"/> and <see cref="RelateTimeNameType.Short"/> the number is ignored.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns>The name, e.g. "min" or ":".</returns>
        public static string GetRelativeTimeName( RelateTimeNameType type, TimeBase timeBase, NounNumber number, CultureInfo cultureInfo)
        {
            // Only the Long form uses number. The other forms have one spelling per unit.
            switch ( type )
            {
                case RelateTimeNameType.Colon:
                    return GetColonRelativeTimeName( timeBase, cultureInfo );
                case RelateTimeNameType.Long:
                    return GetLongRelativeTimeName( timeBase, number, cultureInfo );
                case RelateTimeNameType.Medium:
                    return GetMediumRelativeTimeName( timeBase, cultureInfo );
                case RelateTimeNameType.Short:
                    return GetShortRelativeTimeName( timeBase, cultureInfo );
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Gets the name of the specified relative time <see cref="TimeBase"/>, e.g. "min" or ":" for <see cref="TimeBase.MINUTES"/>, in the current UI's culture.
        /// </summary>
        /// <param name="type">The the name type: ":" <see cref="RelateTimeNameType.Colon"/>, "min" <see cref="RelateTimeNameType.Short"/>, "minute" <see cref="RelateTimeNameType.Long"/> or "min" <see cref="RelateTimeNameType.Medium"/></param>
        /// <param name="timeBase">The time base.</param>
        /// <param name="number">For types <see cref="RelateTimeNameType.Colon"/>, <see cref="RelateTimeNameType.Medium"/> and <see cref="RelateTimeNameType.Short"/> the number is ignored.</param>
        /// <returns>The name, e.g. "min" or ":".</returns>
        public static string GetRelativeTimeName( RelateTimeNameType type, TimeBase timeBase, NounNumber number)
        {
            return GetRelativeTimeName( type, timeBase, number, CultureInfo.CurrentUICulture );
        }

        /// <summary>
        /// Converts a <see cref="Double"/> to a year, using the culture info of the current UI culture.   
        /// </summary>
        /// <param name="time">The time and date, as the number of seconds since January 1, 1970 12:00 am UTC.</param>
        /// <returns>The year.</returns>
        public static int doubleToYear(double time)
        {
            return doubleToYear(time, CultureInfo.CurrentUICulture.Calendar);
        }
        /// <summary>
        /// Converts a <see cref="Double"/> to a year, using the specified <see cref="Calendar"/>.   
        /// </summary>
        /// <param name="time">The time and date, as the number of seconds since January 1, 1970 12:00 am UTC.</param>
        /// <param name="cal">The calendar to use.</param>
        /// <returns>The year.</returns>
        public static int doubleToYear( double time, Calendar cal )
        {
            // Year is read from the local time, so an instant near midnight on New Year can give a
            // different year than its UTC value.
            DateTime t = DoubleToLocalDateTime( time );
            return cal.GetYear( t );
        }

        /// <summary>
        /// Converts a year to a <see cref="Double"/>, using the culture info of the current UI culture.   
        /// </summary>
        /// <param name="year">The year to convert.</param>
        /// <returns>The double value corresponding to the supplied year.</returns>
        public static double yearToDouble(int year)
        {
            return yearToDouble( year, CultureInfo.CurrentUICulture.Calendar );
        }

        /// <summary>
        /// Converts a year to a <see cref="Double"/>, using the specified <see cref="Calendar"/>.   
        /// </summary>
        /// <param name="year">The year to convert.</param>
        /// <param name="calendar">The calendar to use.</param>
        /// <returns>The double value corresponding to the supplied year.</returns>
        public static double yearToDouble(int year, Calendar calendar )
        {
            // Builds January 1 of the year in the given calendar, so year is in that calendar's
            // numbering. The year must be in the calendar's valid range, or the DateTime
            // constructor throws.
            DateTime jan1 = new DateTime( year, 1, 1, calendar );
            // A tick is 100 ns, so dividing by 1e7 gives seconds. For example, 15,000,000 ticks
            // gives 1.5 s.
            return ((jan1 - TimeConvert.LocalNow).Ticks / 10000000.0);
        }
        
        /// <summary>
        /// Converts a <see cref="DateTime"/> object to <see cref="Double"/>.
        /// </summary>
        /// <param name="dt">The DateTime object.</param>
        /// <returns>The number of seconds since January 1, 1970 12:00am UTC.</returns>
        public static double LocalDateTimeToDouble( DateTime dt)
        {
            // The Kind of dt is ignored; dt is taken as local wall-clock time and measured against
            // the local epoch.
            return (((dt - TimeConvert.LocalNow).Ticks) / 10000000.0);
        }

        /// <summary>
        /// Converts a <see cref="DateTime"/> object to <see cref="Double"/>.
        /// </summary>
        /// <param name="dt">The DateTime object.</param>
        /// <param name="precision">The minimum time base to which to truncate the supplied value before conversion.</param>
        /// <param name="cal">The calendar to use.</param>
        public static double LocalDateTimeToDouble(DateTime dt, TimeBase precision, Calendar cal )
        {
            // Truncates toward the start of the chosen unit before converting. For example,
            // 14:37:52.4 at MINUTES becomes 14:37:00.
            switch (precision)
            {
                case TimeBase.SECONDS:
                    // The DateTime is rebuilt from the calendar's parts, read back in the same
                    // calendar.
                    return LocalDateTimeToDouble( new DateTime( cal.GetYear(dt), 
                        cal.GetMonth(dt), cal.GetDayOfMonth(dt),
                        cal.GetHour(dt), cal.GetMinute(dt),
                        cal.GetSecond(dt), 0, cal));
                case TimeBase.MINUTES:
                    return LocalDateTimeToDouble( new DateTime( cal.GetYear(dt), 
                        cal.GetMonth(dt), cal.GetDayOfMonth(dt),
                        cal.GetHour(dt), cal.GetMinute(dt),
                        0, 0, cal));
                case TimeBase.HOURS:
                    return LocalDateTimeToDouble( new DateTime( cal.GetYear(dt), 
                        cal.GetMonth(dt), cal.GetDayOfMonth(dt),
                        cal.GetHour(dt), 0, 0, 0, cal));
                case TimeBase.DAYS:
                    return LocalDateTimeToDouble( new DateTime( cal.GetYear(dt), 
                        cal.GetMonth(dt), cal.GetDayOfMonth(dt), cal));
                case TimeBase.MONTHS:
                    return LocalDateTimeToDouble( new DateTime( cal.GetYear(dt), 
                        cal.GetMonth(dt), 1, cal));
                case TimeBase.YEARS:
                    return LocalDateTimeToDouble( new DateTime ( cal.GetYear(dt), 
                        1, 1, cal));
                // Units finer than a second, such as milliseconds, are not supported here and
                // throw.
                default:
                    throw new ArgumentOutOfRangeException( "precision", "Illegal TimeBase supplied" );
            }
        }
        /// <summary>
        /// Converts a <see cref="DateTime"/> object to <see cref="Double"/> using the culture info of the current UI culture.
        /// </summary>
        /// <param name="dt">The DateTime object.</param>
        /// <param name="precision">The minimum time base to which to truncate the supplied value before conversion.</param>
        public static double LocalDateTimeToDouble(DateTime dt, TimeBase precision )
        {
            return LocalDateTimeToDouble( dt, precision, CultureInfo.CurrentUICulture.Calendar  );
        }


        /// <summary>
        /// Convert a double containing the number of seconds since January 1, 1970 12:00am UTC, to a local DateTime.
        /// </summary>
        /// <param name="time">The number of seconds since January 1, 1970 12:00am UTC.</param>
        /// <returns>A DateTime.</returns>
        public static DateTime DoubleToLocalDateTime( double time )
        {
            // Seconds are converted to ticks and the cast truncates toward zero, so precision
            // below 100 ns is lost. For example, 1.23456789 s gives 12,345,678 ticks. A value too
            // large for DateTime throws when it is added to the epoch.
            TimeSpan ts = new TimeSpan((long)(time * 10000000));
            return TimeConvert.LocalNow + ts;
        }



        /// <summary>
        /// Converts two DateTimes, using a specified culture, into a formatted string describing the adjusted  
        /// difference between the two times, taking into account calendar precision.
        /// </summary>
        /// <param name="orgTime">Original time.</param>
        /// <param name="newTime">New time.</param>
        /// <param name="format">The DateTime format.</param>
        /// <param name="timeBase">How long the overall duration is.</param>
        /// <param name="diffStr">The diffrence string.</param>
        /// <param name="cultureInfo">The culture info specifiying the culture whose current calendar 
        /// to use and the culture of the DateTime objects.</param>
        /// <returns>The <see cref="TimeBase"/> used for formatting.</returns>
        public static TimeBase GenerateDateDiffStr(DateTime orgTime, DateTime newTime, 
                                                        DateTimeFormat format, TimeBase timeBase, out String diffStr, CultureInfo cultureInfo)
        {
            // Finds the coarsest unit in which the two times differ, so the output can omit the
            // parts they share.
            Calendar cal = cultureInfo.Calendar;

            DateTimeFormat usedFormat;
            TimeBase maxTimeBase = TimeBase.YEARS;
            if (cal.GetYear(orgTime) == cal.GetYear(newTime))
            {
                // Each step moves one TimeBase down, from years to months to days to hours. This
                // only holds if those enum values are consecutive.
                maxTimeBase--; /* month */
                if (cal.GetMonth(orgTime) == cal.GetMonth(newTime))
                {
                    maxTimeBase--; /* day */
                    if (cal.GetDayOfMonth(orgTime) == cal.GetDayOfMonth(newTime))
                        maxTimeBase--; /* hour */
                }
            }
            // Never goes finer than the requested timeBase. For example, the same day with
            // timeBase DAYS stays at DAYS instead of HOURS.
            maxTimeBase = (TimeBase)Math.Max((int)timeBase, (int)maxTimeBase);
            usedFormat = format;

            string timeFormatStr = TimeConvert.GetTimeFormatString(usedFormat, maxTimeBase, timeBase, cultureInfo);
            // Only newTime is formatted; orgTime only decides which leading parts are dropped.
            diffStr = newTime.ToString(timeFormatStr, cultureInfo);
            return maxTimeBase;
        }

        /// <summary>
        /// Converts two DateTimes, using a specified culture, into a formatted string describing the adjusted  
        /// difference between the two times, taking into account calendar precision, using the current UI's culture.
        /// </summary>
        /// <param name="orgTime">Original time.</param>
        /// <param name="newTime">New time.</param>
        /// <param name="format">The DateTime format.</param>
        /// <param name="timeBase">How long the overall duration is.</param>
        /// <param name="diffStr">The diffrence string.</param>
        /// <returns>The <see cref="TimeBase"/> used for formatting.</returns>
        public static TimeBase GenerateDateDiffStr(DateTime orgTime, DateTime newTime, 
                                                        DateTimeFormat format, TimeBase timeBase, out String diffStr)
        {
            return GenerateDateDiffStr( orgTime, newTime, format, timeBase, out diffStr, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Converts two DateTimes, using a specified culture, into a formatted string describing the adjusted  
        /// difference between the two times, taking into account calendar precision, 
        /// appending the results to a <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="orgTime">Original time.</param>
        /// <param name="newTime">New time.</param>
        /// <param name="format">The DateTime format.</param>
        /// <param name="timeBase">How long the overall duration is.</param>
        /// <param name="buff">The <see cref="StringBuilder"/> to append the string to.</param>
        /// <param name="cultureInfo">The culture info specifiying the culture whose current calendar 
        /// to use and the culture of the DateTime objects.</param>
        /// <returns>The <see cref="TimeBase"/> used for formatting</returns>
        public static TimeBase GenerateDateDiffStr(DateTime orgTime, DateTime newTime, DateTimeFormat format,
                                                      TimeBase timeBase, StringBuilder buff, CultureInfo cultureInfo)
        {
            string str;
            TimeBase ret = GenerateDateDiffStr(orgTime, newTime, format, timeBase,
                                                          out str, cultureInfo);
            // buff must be non-null. It is appended to, never cleared.
            buff.Append(str);
            return ret;
        }

        /// <summary>
        /// Converts two DateTimes, using a specified culture, into a formatted string describing the adjusted  
        /// difference between the two times, taking into account calendar precision, 
        /// appending the results to a <see cref="StringBuilder"/>, using the culture of the current UI.
        /// </summary>
        /// <param name="orgTime">Original time.</param>
        /// <param name="newTime">New time.</param>
        /// <param name="format">The DateTime format.</param>
        /// <param name="timeBase">How long the overall duration is.</param>
        /// <param name="buff">The <see cref="StringBuilder"/> to append the string to.</param>
        /// <returns>The <see cref="TimeBase"/> used for formatting</returns>
        public static TimeBase GenerateDateDiffStr(DateTime orgTime, DateTime newTime, DateTimeFormat format,
                                                      TimeBase timeBase, StringBuilder buff)
        {
            string str;
            TimeBase ret = GenerateDateDiffStr(orgTime, newTime, format, timeBase,
                                                          out str, CultureInfo.CurrentUICulture);
            buff.Append(str);
            return ret;
        }

        /// <summary>
        /// Converts a double containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a formatted string describing the date and time, 
        /// taking into account calendar precision,
        /// appending the results to a <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="value">The date and time value to convert.</param>
        /// <param name="format">Format of the output string.</param>
        /// <param name="maxTimeBase">The maximum precision (inclusive) of the string, e.g. year or year-month or a full precision date and time string.</param>
        /// <param name="precision">The minimum precision to display, e.g. seconds or hours.</param>
        /// <param name="dest">The buffer to append to.</param>
        /// <param name="cultureInfo">The culture info specifiying the culture whose current calendar 
        /// to use and the culture of the DateTime objects.</param>
        public static void DoubleAbsTimeToString( double value, DateTimeFormat format,
                                                 TimeBase maxTimeBase, TimeBase precision, 
                                                 StringBuilder dest, CultureInfo cultureInfo )
        {
            
            // Converts through the local epoch, so the text shows local time.
            DateTime dt = DoubleToLocalDateTime( value );

            // The pattern and the text both use cultureInfo, but the pattern table itself is
            // always the English one.
            dest.Append( 
                dt.ToString(
                TimeConvert.GetTimeFormatString( format, maxTimeBase, precision, cultureInfo ),
                    cultureInfo));

        }

        /// <summary>
        /// Converts a double containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a formatted string describing the date and time, 
        /// taking into account calendar precision,
        /// appending the results to a <see cref="StringBuilder"/>, using the current UI's culture.
        /// </summary>
        /// <param name="value">The date and time value to convert.</param>
        /// <param name="format">Format of the output string.</param>
        /// <param name="maxTimeBase">The maximum precision (inclusive) of the string, e.g. year or year-month or a full precision date and time string.</param>
        /// <param name="precision">The minimum precision to display, e.g. seconds or hours.</param>
        /// <param name="dest">The buffer to append to.</param>
        public static void DoubleAbsTimeToString( double value, DateTimeFormat format,
                                                 TimeBase maxTimeBase, TimeBase precision, StringBuilder dest )
        {
            DoubleAbsTimeToString( value, format, maxTimeBase, precision, dest, CultureInfo.CurrentUICulture );
        }

        /// <summary>
        /// Converts a double containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a string describing the date and time,
        /// taking into account calendar precision, with a specified format.
        /// </summary>
        /// <param name="value">The date and time value to convert.</param>
        /// <param name="format">Format of the output string.</param>
        /// <param name="maxTimeBase">The maximum precision (inclusive) of the string, e.g. year or year-month or a full precision date and time string.</param>
        /// <param name="precision">The minimum precision to display, e.g. seconds or hours.</param>
        /// <param name="cultureInfo">The culture info specifiying the culture whose current calendar 
        /// to use and the culture of the DateTime objects.</param>
        /// <returns>The formatted date and time.</returns>
        public static string DoubleAbsTimeToString( double value, DateTimeFormat format,
                                                   TimeBase maxTimeBase, TimeBase precision, CultureInfo cultureInfo )

        {
            DateTime dt = DoubleToLocalDateTime(value);
            string timeFormatStr = TimeConvert.GetTimeFormatString( format, maxTimeBase, precision, cultureInfo );
            return (dt.ToString(timeFormatStr, cultureInfo));
        }

        /// <summary>
        /// Converts a double containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a string describing the date and time,
        /// taking into account calendar precision, with a specified format,
        /// using the current UI's culture.
        /// </summary>
        /// <param name="value">The date and time value to convert.</param>
        /// <param name="format">Format of the output string.</param>
        /// <param name="maxTimeBase">The maximum precision (inclusive) of the string, e.g. year or year-month or a full precision date and time string.</param>
        /// <param name="precision">The minimum precision to display, e.g. seconds or hours.</param>
        /// <returns>The formatted date and time.</returns>
        public static string DoubleAbsTimeToString( double value, DateTimeFormat format,
                                                   TimeBase maxTimeBase, TimeBase precision )
        {
            return DoubleAbsTimeToString( value, format, maxTimeBase, precision, CultureInfo.CurrentUICulture );
        }

        /// <summary>
        /// Converts a double containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a formatted string describing the date and time, 
        /// taking into account calendar precision, using a specific time format,
        /// appending the results to a <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="value">The date and time value to convert.</param>
        /// <param name="format">Specifying the format of the output string.</param>
        /// <param name="dest">The buffer to append to.</param>
        /// <param name="cultureInfo">The culture info specifiying the culture whose current calendar 
        /// to use and the culture of the DateTime objects.</param>
        public static void DoubleAbsTimeToString( double value, TimeFormat format,
                                                  StringBuilder dest, CultureInfo cultureInfo )
        {
            DoubleAbsTimeToString( value, format.format, format.maxTimeBase, format.precision, dest, cultureInfo );
        }

        /// <summary>
        /// Converts a double containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a formatted string describing the date and time, 
        /// taking into account calendar precision, using a specific time format,
        /// appending the results to a <see cref="StringBuilder"/>, using the culture of the current UI.
        /// </summary>
        /// <param name="value">The date and time value to convert.</param>
        /// <param name="format">Specifying the format of the output string.</param>
        /// <param name="dest">The buffer to append to.</param>
        public static void DoubleAbsTimeToString( double value, TimeFormat format,
                                                  StringBuilder dest )
        {
            DoubleAbsTimeToString( value, format.format, format.maxTimeBase, format.precision, 
                dest, CultureInfo.CurrentUICulture );
        }

        /// <summary>
        /// Converts a double containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a string describing the date and time,
        /// taking into account calendar precision, with a specified format.
        /// </summary>
        /// <param name="value">The date and time value to convert.</param>
        /// <param name="format">The time format to use.</param>
        /// <param name="culturInfo">The culture info specifiying the culture whose current calendar 
        /// to use and the culture of the DateTime objects.</param>
        /// <returns>The formatted date and time.</returns>
        public static string DoubleAbsTimeToString( double value, TimeFormat format, CultureInfo culturInfo)
        {
            return DoubleAbsTimeToString( value, format.format, format.maxTimeBase, format.precision, culturInfo );
        }

        /// <summary>
        /// Converts a double containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a string describing the date and time,
        /// taking into account calendar precision, with a specified format, using the current UI's culture.
        /// </summary>
        /// <param name="value">The date and time value to convert.</param>
        /// <param name="format">The time format to use.</param>
        /// <returns>The formatted date and time.</returns>
        public static string DoubleAbsTimeToString( double value, TimeFormat format)
        {
            return DoubleAbsTimeToString( value, format.format, format.maxTimeBase, format.precision, 
                CultureInfo.CurrentUICulture );
        }

        /// <summary>
        /// Converts a <see cref="AbsTime"/> containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a formatted string describing the date and time, 
        /// taking into account calendar precision,
        /// appending the results to a <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="value">The <see cref="AbsTime"/>.</param>
        /// <param name="format">Format of the output string.</param>
        /// <param name="maxTimeBase">The maximum precision (inclusive) of the string, e.g. year or year-month or a full precision date and time string.</param>
        /// <param name="precision">The minimum precision to display, e.g. seconds or hours.</param>
        /// <param name="dest">The buffer to append to.</param>
        /// <param name="cultureInfo">The culture info specifiying the culture whose current calendar 
        /// to use and the culture of the DateTime objects.</param>
        public static void AbsTimeToString(AbsTime value, DateTimeFormat format,
                                                 TimeBase maxTimeBase, TimeBase precision,
                                                 StringBuilder dest, CultureInfo cultureInfo)
        {

            DoubleAbsTimeToString( value.ToDouble(), format, maxTimeBase, precision, dest, cultureInfo);

        }

        /// <summary>
        /// Converts a <see cref="AbsTime"/> containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a formatted string describing the date and time, 
        /// taking into account calendar precision,
        /// appending the results to a <see cref="StringBuilder"/>, using the culture of the current UI.
        /// </summary>
        /// <param name="value">The <see cref="AbsTime"/>.</param>
        /// <param name="format">Format of the output string.</param>
        /// <param name="maxTimeBase">The maximum precision (inclusive) of the string, e.g. year or year-month or a full precision date and time string.</param>
        /// <param name="precision">The minimum precision to display, e.g. seconds or hours.</param>
        /// <param name="dest">The buffer to append to.</param>
        public static void AbsTimeToString(AbsTime value, DateTimeFormat format,
                                                 TimeBase maxTimeBase, TimeBase precision, StringBuilder dest)
        {

            DoubleAbsTimeToString(value.ToDouble(), format, maxTimeBase, precision, dest);

        }

        /// <summary>
        /// Converts a <see cref="AbsTime"/> containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a string describing the date and time,
        /// taking into account calendar precision, with a specified format.
        /// </summary>
        /// <param name="value">The <see cref="AbsTime"/>.</param>
        /// <param name="format">Format of the output string.</param>
        /// <param name="maxTimeBase">The maximum precision (inclusive) of the string, e.g. year or year-month or a full precision date and time string.</param>
        /// <param name="precision">The minimum precision to display, e.g. seconds or hours.</param>
        /// <param name="cultureInfo">The culture info specifiying the culture whose current calendar 
        /// to use and the culture of the DateTime objects.</param>
        /// <returns>The formatted date and time.</returns>
        public static string AbsTimeToString(AbsTime value, DateTimeFormat format,
                                                   TimeBase maxTimeBase, TimeBase precision, CultureInfo cultureInfo)

        {
            return DoubleAbsTimeToString(value.ToDouble(), format, maxTimeBase, precision, cultureInfo);
        }

        /// <summary>
        /// Converts a <see cref="AbsTime"/> containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a string describing the date and time,
        /// taking into account calendar precision, with a specified format,
        /// using the current UI's culture.
        /// </summary>
        /// <param name="value">The <see cref="AbsTime"/>.</param>
        /// <param name="format">Format of the output string.</param>
        /// <param name="maxTimeBase">The maximum precision (inclusive) of the string, e.g. year or year-month or a full precision date and time string.</param>
        /// <param name="precision">The minimum precision to display, e.g. seconds or hours.</param>
        /// <returns>The formatted date and time.</returns>
        public static string AbsTimeToString(AbsTime value, DateTimeFormat format,
                                                   TimeBase maxTimeBase, TimeBase precision)
        {
            return DoubleAbsTimeToString(value.ToDouble(), format, maxTimeBase, precision);
        }

        /// <summary>
        /// Converts a <see cref="AbsTime"/> containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a formatted string describing the date and time, 
        /// taking into account calendar precision, using a specific time format,
        /// appending the results to a <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="value">The <see cref="AbsTime"/>.</param>
        /// <param name="format">Specifying the format of the output string.</param>
        /// <param name="dest">The buffer to append to.</param>
        /// <param name="cultureInfo">The culture info specifiying the culture whose current calendar 
        /// to use and the culture of the DateTime objects.</param>
        public static void AbsTimeToString(AbsTime value, TimeFormat format,
                                                  StringBuilder dest, CultureInfo cultureInfo)
        {
            DoubleAbsTimeToString(value.ToDouble(), format, dest, cultureInfo);
        }

        /// <summary>
        /// Converts a <see cref="AbsTime"/> containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a formatted string describing the date and time, 
        /// taking into account calendar precision, using a specific time format,
        /// appending the results to a <see cref="StringBuilder"/>, using the culture of the current UI.
        /// </summary>
        /// <param name="value">The <see cref="AbsTime"/>.</param>
        /// <param name="format">Specifying the format of the output string.</param>
        /// <param name="dest">The buffer to append to.</param>
        public static void AbsTimeToString(AbsTime value, TimeFormat format,
                                                  StringBuilder dest)
        {
            DoubleAbsTimeToString(value.ToDouble(), format, dest);
        }

        /// <summary>
        /// Converts a <see cref="AbsTime"/> containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a string describing the date and time,
        /// taking into account calendar precision, with a specified format.
        /// </summary>
        /// <param name="value">The <see cref="AbsTime"/>.</param>
        /// <param name="format">The time format to use.</param>
        /// <param name="culturInfo">The culture info specifiying the culture whose current calendar 
        /// to use and the culture of the DateTime objects.</param>
        /// <returns>The formatted date and time.</returns>
        public static string AbsTimeToString(AbsTime value, TimeFormat format, CultureInfo culturInfo)
        {
            return DoubleAbsTimeToString(value.ToDouble(), format, culturInfo);
        }

        /// <summary>
        /// Converts a <see cref="AbsTime"/> containing the number of seconds since January 1, 1970 12:00am UTC, 
        /// using a specified culture, into a string describing the date and time,
        /// taking into account calendar precision, with a specified format, using the current UI's culture.
        /// </summary>
        /// <param name="value">The <see cref="AbsTime"/>.</param>
        /// <param name="format">The time format to use.</param>
        /// <returns>The formatted date and time.</returns>
        public static string AbsTimeToString(AbsTime value, TimeFormat format)
        {
            return DoubleAbsTimeToString(value.ToDouble(), format);
        }
    }

    /// <summary>
    /// Represents a date and time format
    /// </summary>
    [Serializable]
    public class TimeFormat
    {
        /// <summary>
        /// The timebase format.
        /// </summary>
        public DateTimeFormat format;
        /// <summary>
        /// The timebase to go to.
        /// </summary>
        public TimeBase maxTimeBase;
        /// <summary>
        /// the timebase precision.
        /// </summary>
        public TimeBase precision;

        /// <summary>
        /// Constructor for a time format.
        /// </summary>
        /// <param name="format">The timebase format.</param>
        /// <param name="maxTimeBase">The timebase to go to.</param>
        /// <param name="precision">the timebase precision.</param>
        public TimeFormat(DateTimeFormat format, TimeBase maxTimeBase, TimeBase precision)
        {
            // No check is made here that maxTimeBase is at least precision. A bad pair only fails
            // later, when a format string is looked up.
            this.format = format;
            this.maxTimeBase = maxTimeBase;
            this.precision = precision;
        }

        /// <summary>
        /// Constructor for a time format.
        /// </summary>
        public TimeFormat()
        {
        }
    }

    /// <summary>
    /// Class used by format strings to specify a specific number format.
    /// </summary>
    public sealed class NumberFormat
    {
        /// <summary>
        /// Constructor for a NumberFormat class.
        /// </summary>
        public NumberFormat()
        {
        }
    }
}
