/*
 * Converts UTC times into a named time zone, as text or as a DateTime, and gives a zone's
 * abbreviation.
 */
using System;

namespace Brimerel.ICSCommon.Logic.Util
{
    public interface ITimeZoneUtilitiy
    {
        string ConvertToLocalDate(string timeZoneId, DateTime utcDateTime);
        string GetTimeZoneAbbreviation(string TimeZoneId);
        DateTime ConvertToLocalTime(string timeZoneId, DateTime utcDateTime);
    }
}
