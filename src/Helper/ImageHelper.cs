/*
 * Uploads a high and a low image file through Storage and turns a successful result into a new
 * TblImage marked Live, in an async and a sync form with the same mapping. The entity is only
 * built here, not saved, and any unsuccessful upload yields null.
 */
using System.Threading.Tasks;
using Database;
using Database.Enums;
using TALVEVO.MediaStorage.BlobStorage;
using TALVEVO.MediaStorage.Enums;

namespace TALVEVO.MediaStorage.Helper {
    public static class ImageHelper {
        /// <summary>
        /// Load the images associate with both filenames.
        /// </summary>
        /// <param name="highFileName">Name of the high filename.</param>
        /// <param name="lowFileName">Name of the low filename.</param>
        /// <returns></returns>
        public static async Task<TblImage> GetImageAsync(string highFileName, string lowFileName = "",Storage ms = null) {
            // Without a caller-supplied Storage, each call builds its own with argument true;
            // passing one in lets callers share a single instance.
            if (ms == null)
                ms = new Storage(true);

            var uploadResult = await ms.UpladImagesAsync(highFileName, lowFileName);
            // Every status other than Successfully returns null, so callers must check before
            // using the result.
            if (uploadResult.Status != EnumFileOperationResult.Successfully)
                return null;

            // The upload's Name fills both Name and Description; links and file names come
            // straight from the result.
            var newImageEntry = new TblImage {
                Name = uploadResult.Name,
                Description = uploadResult.Name,
                ImageHigh = uploadResult.LinkHigh,
                ImageLow = uploadResult.LinkLow,
                NameHigh = uploadResult.FileNameHeigh,
                NameLow = uploadResult.FileNameLow,
                ContentState = EnumContentState.Live
            };

            return newImageEntry;
        }

        /// <summary>
        /// Load the images associate with both filenames.
        /// </summary>
        /// <param name="highFileName">Name of the high filename.</param>
        /// <param name="lowFileName">Name of the low filename.</param>
        /// <returns></returns>
        public static TblImage GetImage(string highFileName, string lowFileName = "", Storage ms = null) {
            if (ms == null)
                ms = new Storage(true);

            var uploadResult = ms.UpladImages(highFileName, lowFileName);
            if (uploadResult.Status != EnumFileOperationResult.Successfully)
                return null;

            // Same mapping as the async variant; change both together.
            var newImageEntry = new TblImage {
                Name = uploadResult.Name,
                Description = uploadResult.Name,
                ImageHigh = uploadResult.LinkHigh,
                ImageLow = uploadResult.LinkLow,
                NameHigh = uploadResult.FileNameHeigh,
                NameLow = uploadResult.FileNameLow,
                ContentState = EnumContentState.Live
            };

            return newImageEntry;
        }
    }
}
