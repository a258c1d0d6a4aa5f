// Stands in for the DataManager request models of Brimerel.PlatformServicesSDK (Brimerel.PlatformServicesSDK.Model.DM):
// the folder, upload and metadata requests the file-manager validator checks.
using System.Collections.Generic;

namespace Brimerel.PlatformServicesSDK.Model.DM
{
    public class NewDMFolderInfo
    {
        public string folderName { get; set; }
    }

    public class MultipartUploadRequest
    {
        public string parentAssetId { get; set; }

        public string filename { get; set; }

        public int durationInSeconds { get; set; }
    }

    public class SecureUploadRequest
    {
        public string filename { get; set; }

        public string parentAssetId { get; set; }
    }

    public class UploadCompleteRequest
    {
        public string secureUploadUrl { get; set; }
    }

    public class MultipartUploadCompleteRequest
    {
        public List<string> etags { get; set; }
    }

    public class UpdateFileMetadataRequest
    {
        public string AssetId { get; set; }

        public Dictionary<string, string> Metadata { get; set; }
    }
}
