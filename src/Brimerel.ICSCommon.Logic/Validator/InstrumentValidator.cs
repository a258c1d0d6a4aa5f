/*
 * Static checks for requests that update instrument state or configuration, link or unlink users,
 * unregister an instrument, update service bundle status or change a role. Each method returns the
 * message of the first failed check, or null when the request is acceptable, so callers treat any
 * non-null result as a rejection.
 */
using Brimerel.ICSCommon.Model.Core;
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.ICSCommon.Logic.Validator
{
    public class InstrumentValidator
    {
        public static string ValidateUpdateState(UpdateInstrumentState state)
        {
            if (state == null)
            {
                return "updateInstrumentState is null";
            }

            // Only null is rejected; an empty or whitespace principal id passes.
            if (state.ActiveUserPrincipalId == null)
            {
                return "ActiveUserPrincipalId is null";
            }

            return null;
        }

        public static string ValidateInstConfigured(UpdateInstConfiguredRequest data)
        {
            if (data == null)
            {
                return "updateInstrumentState is null";
            }

            // A null Configured list is accepted, and an empty one passes because the loop does
            // nothing.
            if (data.Configured != null)
            {
                // Stops at the first entry missing Id, InstrumentType or Description; entries
                // after it are not examined.
                foreach (var cfg in data.Configured)
                {
                    if (string.IsNullOrEmpty(cfg.Id))
                    {
                        return "updateInstrumentState.Id is required";
                    }

                    if (string.IsNullOrEmpty(cfg.InstrumentType))
                    {
                        return "updateInstrumentState.InstrumentType is required";
                    }

                    if (string.IsNullOrEmpty(cfg.Description))
                    {
                        return "updateInstrumentState.Description is required";
                    }
                }
            }

            return null;
        }

        public static string ValidateLinkUser(UserRegistrationRequestSM data)
        {
            if (data == null)
            {
                return "UserRegistrationRequestSM is null";
            }

            // Whitespace-only username or password counts as missing.
            if (string.IsNullOrWhiteSpace(data.Username))
            {
                return "username is required";
            }

            if (string.IsNullOrWhiteSpace(data.Password))
            {
                return "password is required";
            }

            return null;
        }

        public static string ValidateUnLinkUser(UnlinkUserRequestSM data)
        {
            if (data == null)
            {
                return "UnlinkUserRequest is null";
            }

            if (string.IsNullOrWhiteSpace(data.UserToDeactivate))
            {
                return "UserToDeactivate is required";
            }

            if (string.IsNullOrWhiteSpace(data.UserPrincipalIdToDeactivate))
            {
                return "UserPrincipalIdToDeactivate is required";
            }

            if (string.IsNullOrWhiteSpace(data.Requester))
            {
                return "Requester is required";
            }

            return null;
        }

        public static string ValidateUnregisterInstrument(UnregisterInstrumentRequestSM data)
        {
            if (data == null)
            {
                return "ArchiveInstrumentRequest is null";
            }

            // Uses IsNullOrEmpty, so a whitespace-only deviceId passes, while instrumentToken
            // below also rejects whitespace.
            if (string.IsNullOrEmpty(data.deviceId))
            {
                return "deviceId is invalid";
            }

            if (string.IsNullOrWhiteSpace(data.instrumentToken))
            {
                return "instrumentToken is invalid";
            }

            return null;
        }

        public static string ValidateUpdateServiceBundleStatus(UpdateServiceBundleExecutionStatus data)
        {
            // Only the presence of the request is checked; its fields are not examined.
            if (data == null)
            {
                return "UpdateServiceBundleUploadStatus is null";
            }

            return null;
        }

        public static string ValidateRole(ModifyUserRoleSM data)
        {
            if (data == null)
            {
                return "Modify user role request is null";
            }

            // DeviceId uses IsNullOrEmpty while the principal id and role also reject whitespace,
            // so a deviceId of spaces gets through.
            if (string.IsNullOrEmpty(data.DeviceId))
            {
                return "DeviceId is null";
            }

            if (string.IsNullOrWhiteSpace(data.UserPrincipalId))
            {
                return "User principalId is null";
            }

            if (string.IsNullOrWhiteSpace(data.NewRole))
            {
                return "User role is null";
            }

            return null;
        }
    }
}
