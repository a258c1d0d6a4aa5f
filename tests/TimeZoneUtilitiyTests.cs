/*
 * Checks the container's ITimeZoneUtilitiy: UTC instants converted to a zone's local time and
 * yyyyMMdd date, for both a Windows id and an IANA id, and abbreviations of Windows zones.
 */
using System;
using System.Globalization;
using Brimerel.ICSCommon.Logic.Util;
using Xunit;

namespace Brimerel.ICSCommon.Logic.Tests
{
    public class TimeZoneUtilitiyTests
    {
        private readonly ITimeZoneUtilitiy _timeZones = TestHost.Resolve<ITimeZoneUtilitiy>();

        [Theory]
        [InlineData("Eastern Standard Time", "2024-01-15T03:00:00Z", "2024-01-14 22:00")]
        [InlineData("Europe/Berlin", "2024-07-14T22:30:00Z", "2024-07-15 00:30")]
        public void ConvertsUtcToTheZonesLocalDateAndTime(string timeZoneId, string utc, string expectedLocal)
        {
            var time = DateTime.Parse(utc, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

            Assert.Equal(expectedLocal, _timeZones.ConvertToLocalTime(timeZoneId, time).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            Assert.Equal(expectedLocal.Substring(0, 10).Replace("-", ""), _timeZones.ConvertToLocalDate(timeZoneId, time));
        }

        [Fact]
        public void AbbreviatesKnownWindowsZones()
        {
            // EST or EDT is accepted, whichever the utility returns; an unknown zone gives null.
            Assert.Contains(_timeZones.GetTimeZoneAbbreviation("Eastern Standard Time"), new[] { "EST", "EDT" });
            Assert.Null(_timeZones.GetTimeZoneAbbreviation("Mars Standard Time"));
        }
    }
}
