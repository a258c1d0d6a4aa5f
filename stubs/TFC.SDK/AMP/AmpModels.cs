// A stand-in for the TFC SDK's AMP (user directory) request and response models, in-process,
// for this project's tests and example.

namespace TFC.SDK.AMP.Model
{
    public class UserInfoRequest
    {
        public string Username { get; set; }
    }

    public class UserInfoResponse
    {
        public string PrincipalId { get; set; }

        public string FullName { get; set; }

        public bool? Active { get; set; }
    }

    public class UserDetailsResponse
    {
        public string PrincipalId { get; set; }
    }
}
