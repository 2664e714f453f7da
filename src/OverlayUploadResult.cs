/*
 * Holds the status and the link returned by an overlay upload.
 */
using TALVEVO.MediaStorage.Enums;

namespace TALVEVO.MediaStorage
{
    public class OverlayUploadResult
    {
        public EnumFileOperationResult Status { get; set; }

        public string Link { get; set; }
    }
}
