/*
 * Holds the outcome of a font pack upload: a status plus a file name and a link for each of the
 * EOT, WOFF and TTF variants.
 */
using TALVEVO.MediaStorage.Enums;

namespace TALVEVO.MediaStorage
{
    public class FontPackUploadResult
    {
        public EnumFileOperationResult Status { get; set; }
        public string EotLink { get; set;}
        public string WoffLink { get; set; }
        public string TtfLink { get; set; }
        public string EotName { get; set; }
        public string WoffName { get; set; }
        public string TtfName { get; set; }
        public string Name { get; set; }
    }
}
