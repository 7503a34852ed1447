using System;

namespace RaldeVik.Shared.Service
{
    public static class Extensions
    {
        public static double Clamp(double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Server time in Unix seconds as local time. A millisecond value is out of range and
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime ServerTimeToLocal(this long unixSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds).LocalDateTime;
        }
    }
}
