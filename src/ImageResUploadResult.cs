/*
 * Carries an image upload result with a high and a low variant, each with its own file name and
 * link.
 */
using TALVEVO.MediaStorage.Enums;

namespace TALVEVO.MediaStorage
{
    public class ImageResUploadResult
    {
        public EnumFileOperationResult Status { get; set; }

        public string Name { get; set; }
        public string FileNameHeigh { get; set; }
        public string FileNameLow { get; set; }

        public string LinkHigh { get; set; }
        public string LinkLow { get; set; }

        /// <summary>
        /// Joins the name and both links with colons, high before low.
        /// </summary>
        public override string ToString()
        {
            return $"{Name}:{LinkHigh}:{LinkLow}";
        }
    }
}
