/*
 * Checks notify-settings requests and returns the first problem as a message, or null when the
 * request passes. Both methods test the device id first, then the email against EmailRegex
 * ignoring case; the update check also requires the caller to own the setting or be an
 * administrator of the instrument.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Model.Security;
using Brimerel.ICSCommon.Model.Core;

namespace Brimerel.ICSCommon.Logic.Repository {
    public static class ValidatorForNotifySettings {
        public const string EmailRegex = "\\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\\Z";
        
        public static string ValidateSaveNotifyEmail(string deviceId,string userid) {
            if(!DeviceIdFormat.IsCorrect(deviceId))
                return ("DeviceId is invalid" );
            if (userid == null)
                return ("Invalid email address");
            if (!Regex.IsMatch(userid,EmailRegex,RegexOptions.IgnoreCase))
                return (  userid + " is invalid");
            return null;
        }

        public static string ValidateUpdateNotifyEmail(string deviceId, UserNotificationSetting setting, string loggedInUserId, InstSecurityAdapt instSecurity) {
            if(!DeviceIdFormat.IsCorrect(deviceId))
                return ("DeviceId is invalid" );
            if(setting == null)
                return ("settings is null" );
            if(string.IsNullOrWhiteSpace(loggedInUserId))
                return ("Username is blank" );
            if(setting.Email == null || !Regex.IsMatch(setting.Email,EmailRegex,RegexOptions.IgnoreCase))
                return ( setting.Email + " is invalid" );
            if(!string.Equals(loggedInUserId, setting.Email, StringComparison.OrdinalIgnoreCase) && !IsAdmin(deviceId, loggedInUserId, instSecurity))
                return ("Insufficient privileges. Only Admin can change others' settings." );
            return null;
        }
        private static bool IsAdmin(string deviceId, string loggedInUserId, InstSecurityAdapt instSecurity) {
            // Usernames are compared after lowercasing both sides; the first matching user
            // decides, and a user not found counts as no administrator.
            var loggedInUser = instSecurity.Users.Where(m => m.UserName.ToLower() == loggedInUserId.ToLower()).FirstOrDefault();
            return loggedInUser != null && loggedInUser.UserRole == InstIconUserRole.Administrator;
        }
    }
}
