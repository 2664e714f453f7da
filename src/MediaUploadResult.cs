/*
 * Reports one uploaded media file: its status, name and link, which ToString joins with a colon.
 */
using TALVEVO.MediaStorage.Enums;

namespace TALVEVO.MediaStorage
{
    public class MediaUploadResult
    {
        public EnumFileOperationResult Status { get; set; }


        public string FileName { get; set; }
        public string Link { get; set; }


        public override string ToString()
        {
            return $"{FileName}:{Link}";
        }
    }
}
