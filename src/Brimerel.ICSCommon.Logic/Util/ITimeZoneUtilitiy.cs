using System;

namespace Brimerel.ICSCommon.Logic.Util
{
    public interface ITimeZoneUtilitiy
    {
        string ConvertToLocalDate(string timeZoneId, DateTime unixTimeStamp);
        string GetTimeZoneAbbreviation(string TimeZoneId);
        DateTime ConvertToLocalTime(string timeZoneId, DateTime unixTimeStamp);
    }
}
