// A stand-in for the TFC SDK's AMP user directory, in-process, for this project's tests and
// example: the users the AMP client knows, filled by the tests and the example.

using System;
using System.Collections.Generic;

namespace TFC.SDK.AMP
{
    public static class AmpDirectory
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, AmpUser> _usersByName =
            new Dictionary<string, AmpUser>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Adds a user, or replaces the one with the same user name (case-insensitive).
        /// </summary>
        public static void AddUser(string username, string principalId, string fullName, bool active = true)
        {
            AmpUser user = new AmpUser(username, principalId, fullName, active);
            lock (_lock)
            {
                _usersByName[username] = user;
            }
        }

        internal static AmpUser FindByUsername(string username)
        {
            if (username == null)
            {
                return null;
            }
            lock (_lock)
            {
                AmpUser user;
                _usersByName.TryGetValue(username, out user);
                return user;
            }
        }

        internal static AmpUser FindByPrincipalId(string principalId)
        {
            if (principalId == null)
            {
                return null;
            }
            lock (_lock)
            {
                foreach (AmpUser user in _usersByName.Values)
                {
                    if (user.PrincipalId == principalId)
                    {
                        return user;
                    }
                }
                return null;
            }
        }
    }

    internal class AmpUser
    {
        public AmpUser(string username, string principalId, string fullName, bool active)
        {
            Username = username;
            PrincipalId = principalId;
            FullName = fullName;
            Active = active;
        }

        public string Username { get; private set; }

        public string PrincipalId { get; private set; }

        public string FullName { get; private set; }

        public bool Active { get; private set; }
    }
}
