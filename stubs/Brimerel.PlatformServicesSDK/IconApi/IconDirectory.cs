// Stands in for the data the ICON service keeps: instruments and the users linked to each,
// held in memory for IconUserClient. The host's example and the tests fill it.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.PlatformServicesSDK.Model.Icon;

namespace Brimerel.PlatformServicesSDK.IconApi
{
    public static class IconDirectory
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<int, IconInstrumentInfo> _instruments = new Dictionary<int, IconInstrumentInfo>();
        private static readonly Dictionary<int, List<IconInstrumentUser>> _users = new Dictionary<int, List<IconInstrumentUser>>();

        /// <summary>
        /// Adds an instrument, or renames and retypes one already added (its users stay).
        /// </summary>
        public static void AddInstrument(int instrumentId, string instrumentType, string instrumentName)
        {
            lock (_lock)
            {
                _instruments[instrumentId] = new IconInstrumentInfo
                {
                    instrumentRegistrationId = instrumentId,
                    instrumentType = instrumentType,
                    instrumentName = instrumentName
                };
                if (!_users.ContainsKey(instrumentId))
                {
                    _users[instrumentId] = new List<IconInstrumentUser>();
                }
            }
        }

        /// <summary>
        /// Links a user to an added instrument with an ICON role ("ADMIN", "USER"),
        /// or changes the role of a user already linked (user names compare case-insensitively).
        /// </summary>
        public static void AddUser(int instrumentId, string userName, string iconRole)
        {
            lock (_lock)
            {
                var users = _users[instrumentId];
                var user = users.FirstOrDefault(m => string.Equals(m.username, userName, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                {
                    users.Add(new IconInstrumentUser { username = userName, userRole = iconRole });
                }
                else
                {
                    user.userRole = iconRole;
                }
            }
        }

        /// <summary>
        /// Copies of the instruments of the type (case-insensitive) the user is linked to, by instrument id;
        /// null for a user linked to no instrument, whom ICON doesn't know.
        /// </summary>
        internal static List<IconInstrumentInfo> GetInstrumentsByType(string userName, string instrumentType)
        {
            lock (_lock)
            {
                var linked = _instruments.Values
                    .Where(m => _users[m.instrumentRegistrationId].Any(u => string.Equals(u.username, userName, StringComparison.OrdinalIgnoreCase)))
                    .ToList();
                if (linked.Count == 0)
                {
                    return null;
                }

                return linked
                    .Where(m => string.Equals(m.instrumentType, instrumentType, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(m => m.instrumentRegistrationId)
                    .Select(m => new IconInstrumentInfo
                    {
                        instrumentRegistrationId = m.instrumentRegistrationId,
                        instrumentType = m.instrumentType,
                        instrumentName = m.instrumentName
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// Copies of the instrument's users in the order they were linked; null for an instrument not added.
        /// </summary>
        internal static List<IconInstrumentUser> GetUsers(int instrumentId)
        {
            lock (_lock)
            {
                if (!_instruments.ContainsKey(instrumentId))
                {
                    return null;
                }

                return _users[instrumentId]
                    .Select(m => new IconInstrumentUser { username = m.username, userRole = m.userRole })
                    .ToList();
            }
        }
    }
}
