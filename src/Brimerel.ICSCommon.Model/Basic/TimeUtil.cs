/*
 * Converts between DateTime values and Unix timestamps in milliseconds, and times an action with a
 * Stopwatch.
 */
using System;
using System.Diagnostics;

namespace Brimerel.ICSCommon.Model.Basic
{
    /// <summary>
    /// Unix timestamps in milliseconds.
    /// </summary>
    public static class UnixTimeUtil
    {
        public static long UnixTimeNow()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            // The DateTime returned has Kind Utc.
            return DateTimeOffset.FromUnixTimeMilliseconds(unixTimeStamp).UtcDateTime;
        }

        public static long DateTimeToUnixTimeStamp(DateTime dateTime)
        {
            // Only a Local value is shifted; Unspecified is read as UTC, so an Unspecified 12:00
            // and a Utc 12:00 give the same stamp.
            var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return new DateTimeOffset(utc).ToUnixTimeMilliseconds();
        }
    }

    public static class MeasureUtil
    {
        /// <summary>
        /// Runs the action and hands its elapsed milliseconds to elapsed.
        /// </summary>
        public static void Measure(Action action, Action<double> elapsed)
        {
            var stopwatch = Stopwatch.StartNew();
            // If the action throws, elapsed is never called.
            action();
            elapsed(stopwatch.Elapsed.TotalMilliseconds);
        }
    }
}
