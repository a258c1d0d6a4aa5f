/*
 * Validates DM requests for folder creation, secure and multipart uploads, upload completion,
 * metadata updates and asset ids. Methods that take a username check it with ValidateUserName
 * before looking at the body. Each method returns the first failure message, or null when the
 * request is acceptable.
 */
using Brimerel.PlatformServicesSDK.Model.DM;

namespace Brimerel.ICSCommon.Logic.Validator
{
    public class ValidateDmGwRequests
    {
        /// <summary>
        /// Whitespace-only values fail here, as with every string check in this class.
        /// </summary>
        public static string ValidateUserName(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return "Username is required";
            }

            return null;
        }

        public static string ValidateUserPrincipalId(string userPrincipalId)
        {
            if (string.IsNullOrWhiteSpace(userPrincipalId))
            {
                return "UserPrincipalId is required";
            }

            return null;
        }

        public static string ValidateCreateFolder(NewDMFolderInfo data, string userName)
        {
            // The username is checked first, so a request with neither a username nor a body
            // reports "Username is required".
            var userError = ValidateUserName(userName);
            if (userError != null)
            {
                return userError;
            }

            if (data == null)
            {
                return "CreateFolderRequestSM is null";
            }

            if (string.IsNullOrWhiteSpace(data.folderName))
            {
                return "Folder name not specified";
            }

            return null;
        }

        public static string ValidateMultiPartUploadRequest(MultipartUploadRequest data, string userName)
        {
            var userError = ValidateUserName(userName);
            if (userError != null)
            {
                return userError;
            }

            if (data == null)
            {
                return "MultipartUploadRequestSM is null";
            }

            if (string.IsNullOrWhiteSpace(data.parentAssetId))
            {
                return "Parent AssetId is required";
            }

            if (string.IsNullOrWhiteSpace(data.filename))
            {
                return "filename is required";
            }

            // Both bounds are inclusive: 60 and 172800 pass, 59 and 172801 fail; 172800 seconds is
            // 48 hours.
            if (data.durationInSeconds < 60)
            {
                return $"durationInSeconds is less than minimum {60}";
            }

            if (data.durationInSeconds > 172800)
            {
                return $"durationInSeconds is more than maximum {172800}";
            }

            return null;
        }

        public static string ValidateSecureUploadRequest(SecureUploadRequest data, string userName)
        {
            var userError = ValidateUserName(userName);
            if (userError != null)
            {
                return userError;
            }

            if (data == null)
            {
                return "SecureUploadRequestSM is null";
            }

            // Filename is checked before parentAssetId here, the reverse of the multipart order,
            // so a request missing both gets a different message in each method.
            if (string.IsNullOrWhiteSpace(data.filename))
            {
                return "Uploading Filename is not present";
            }

            if (string.IsNullOrWhiteSpace(data.parentAssetId))
            {
                return "Parent AssetId is required";
            }

            return null;
        }

        public static string ValidateUploadComplete(UploadCompleteRequest data, string userName)
        {
            var userError = ValidateUserName(userName);
            if (userError != null)
            {
                return userError;
            }

            if (data == null)
            {
                return "UploadCompleteRequestSM is null";
            }

            if (string.IsNullOrWhiteSpace(data.secureUploadUrl))
            {
                return "secureUploadUrl is required";
            }

            return null;
        }

        /// <summary>
        /// Takes no username, so only the body is checked; etags must hold at least one entry.
        /// </summary>
        public static string ValidateMultiPartUploadComplete(MultipartUploadCompleteRequest data)
        {
            if (data == null)
            {
                return "MultipartUploadCompleteRequestSM is null";
            }

            if (data.etags == null || data.etags.Count == 0)
            {
                return "etags is required";
            }

            return null;
        }

        public static string ValidateUpdateFileMetadata(UpdateFileMetadataRequest data)
        {
            if (data == null)
            {
                return "data is null";
            }

            if (string.IsNullOrWhiteSpace(data.AssetId))
            {
                return "AssetId is invalid";
            }

            // An empty Metadata collection is rejected just like a missing one.
            if (data.Metadata == null || data.Metadata.Count == 0)
            {
                return "Metadata not specified";
            }

            return null;
        }

        public static string ValidateAssetId(string assetId)
        {
            if (string.IsNullOrWhiteSpace(assetId))
            {
                return "assetId is required";
            }

            return null;
        }
    }
}
