/*
 * Converts a UTC DateTime to an instrument's local date or time with NodaTime. It accepts either
 * an IANA zone id or a Windows id, which TimeZoneConverter first maps to IANA. ConvertToLocalDate
 * and ConvertToLocalTime share the same lookup and conversion and differ only in their output.
 * GetTimeZoneAbbreviation accepts only a Windows id.
 */
namespace Brimerel.ICSCommon.Logic.Util
{
    using System;
    using System.Globalization;

    using NodaTime;
    using NodaTime.TimeZones;

    using TimeZoneConverter;


    /// <summary>
    /// Converts UTC time and Instrument Timezone to Local time on the Instrument
    /// </summary>
    public class TimeZoneUtilitiy : ITimeZoneUtilitiy
    {
        public TimeZoneUtilitiy()
        {
        }

        public string ConvertToLocalDate(string timeZoneId, DateTime utcDateTime)
        {
            // Any id that is not a known IANA name is treated as a Windows id and mapped, so both
            // kinds of id work.
            if (!TZConvert.KnownIanaTimeZoneNames.Contains(timeZoneId))
            {
                timeZoneId = TZConvert.WindowsToIana(timeZoneId);
            }

            var tzi = DateTimeZoneProviders.Tzdb[timeZoneId];
            // Instant.FromDateTimeUtc requires a DateTime whose Kind is Utc. Example: 23:30 UTC in
            // a zone at UTC+2 becomes 01:30 local, so the returned date is one day after the UTC
            // date.
            var time = Instant.FromDateTimeUtc(utcDateTime).InZone(tzi).LocalDateTime;
            var zonedDateTime = tzi.AtLeniently(time);

            // A new DateTimeFormatInfo is culture-invariant, so the result is always eight digits:
            // year, month, day.
            return zonedDateTime.Date.ToString(@"yyyyMMdd", new DateTimeFormatInfo());
        }

        public DateTime ConvertToLocalTime(string timeZoneId, DateTime utcDateTime)
        {
            if (!TZConvert.KnownIanaTimeZoneNames.Contains(timeZoneId))
            {
                timeZoneId = TZConvert.WindowsToIana(timeZoneId);
            }

            var tzi = DateTimeZoneProviders.Tzdb[timeZoneId];
            var time = Instant.FromDateTimeUtc(utcDateTime).InZone(tzi).LocalDateTime;
            // Built from whole fields, so fractional seconds are dropped and the result has Kind
            // Unspecified.
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);

        }

        /// <summary>
        /// Gets the current zone abbreviation for a Windows Timezone Id
        /// </summary>
        /// <param name="TimeZoneId">Windows Timezone Id</param>
        public string GetTimeZoneAbbreviation(string TimeZoneId)
        {
            var tzdbSource = TzdbDateTimeZoneSource.Default;
            string id;
            // An IANA id finds no mapping here, so id stays null and the method returns null.
            tzdbSource.WindowsMapping.PrimaryMapping.TryGetValue(TimeZoneId, out id);

            if (id != null)
            {
                id = tzdbSource.CanonicalIdMap[id];
                var instant = SystemClock.Instance.GetCurrentInstant();
                // Takes the name of the zone interval holding the current instant, so the same id
                // gives a different abbreviation after daylight saving starts or ends.
                return DateTimeZoneProviders.Tzdb[id].GetZoneInterval(instant).Name;
            }

            return id;
        }
    }
}
