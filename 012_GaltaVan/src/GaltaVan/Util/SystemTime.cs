/*
 * Returns the current time as seconds in a double since BaseTime, the 1970-01-01 base converted to
 * local time. It does this by taking UtcNow and adding a local-minus-UTC offset measured once in
 * the static constructor.
 */
using System;

namespace GaltaVan.Util
{
    public class SystemTime
    {
        private static double utcNowToDateTimeNow;
        public static readonly DateTime BaseTime;

        static SystemTime()
        {
            BaseTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1,
                System.Globalization.CultureInfo.InvariantCulture.Calendar));

            // Sample local and UTC time close together and take the offset
            // between them at the midpoint of the local time samples.

            DateTime T1A = DateTime.Now;
            DateTime UTCA = DateTime.UtcNow;
            DateTime T2;

            TimeSpan T2_minus_T1;

            // Repeats until the two local reads are less than 0.1 s apart, so the UTC read between
            // them is tightly bracketed; the offset is their midpoint minus the UTC reading.
            do
            {
                T1A = DateTime.Now;
                UTCA = DateTime.UtcNow;
                T2 = DateTime.Now;
                T2_minus_T1 = (T2 - T1A);
            }
            while (!(T2_minus_T1 < TimeSpan.FromSeconds(0.1)));

            DateTime T = T1A + TimeSpan.FromSeconds((T2 - T1A).TotalSeconds * 0.5);
            double UtcNowToDateTimeNow = (T - UTCA).TotalSeconds;
            utcNowToDateTimeNow = UtcNowToDateTimeNow;
        }

        public static double DoubleFromDateTime(DateTime dateTime)
        {
            // A tick is 100 ns, so dividing by 10,000,000 gives seconds: 15,000,000 ticks become
            // 1.5.
            return (dateTime - BaseTime).Ticks / 10000000.0;
        }

        public static double GetSystemDoubleTime()
        {
            DateTime utcTime = DateTime.UtcNow;
            double baseTime = DoubleFromDateTime(utcTime);
            return baseTime + utcNowToDateTimeNow;
        }
    }
}
