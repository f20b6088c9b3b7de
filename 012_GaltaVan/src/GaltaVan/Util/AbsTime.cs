using System;

namespace GaltaVan.Util
{
    /// <summary>
    /// An absolute time: the number of seconds since January 1, 1970 12:00am UTC. Undefined holds NaN.
    /// </summary>
    [Serializable()]
    public struct AbsTime
    {
        private readonly double seconds;

        public AbsTime(double seconds)
        {
            this.seconds = seconds;
        }

        public static readonly AbsTime Undefined = new AbsTime(double.NaN);

        public double ToDouble()
        {
            return seconds;
        }
    }
}
