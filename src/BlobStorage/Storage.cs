/*
 * Uploads image pairs to the "images" container of the blob storage account named in
 * Exchange.Constants. Each file gets a new unique blob name that keeps its extension. A failed
 * upload gives Status Failed instead of an exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Exchange;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using TALVEVO.MediaStorage.Enums;

namespace TALVEVO.MediaStorage.BlobStorage {
    public class Storage {
        private readonly CloudBlobContainer _images;

        /// <summary>
        /// With createContainer the images container is created where it is missing, with public
        /// read access to its blobs, so that the returned links open in a browser.
        /// </summary>
        public Storage(bool createContainer) {
            var account = CloudStorageAccount.Parse(Constants.BlobStorageConnectionString);
            _images = account.CreateCloudBlobClient().GetContainerReference("images");
            if (createContainer)
                _images.CreateIfNotExists(BlobContainerPublicAccessType.Blob);
        }

        public ImageResUploadResult UpladImages(string highFileName, string lowFileName) {
            var result = NewResult(highFileName, lowFileName, out var high, out var low);
            try {
                high.UploadFromFile(highFileName);
                low?.UploadFromFile(lowFileName);
            } catch (Exception ex) {
                Console.WriteLine(ex);
                return new ImageResUploadResult { Status = EnumFileOperationResult.Failed };
            }
            return result;
        }

        public async Task<ImageResUploadResult> UpladImagesAsync(string highFileName, string lowFileName) {
            var result = NewResult(highFileName, lowFileName, out var high, out var low);
            try {
                await high.UploadFromFileAsync(highFileName).ConfigureAwait(false);
                if (low != null)
                    await low.UploadFromFileAsync(lowFileName).ConfigureAwait(false);
            } catch (Exception ex) {
                Console.WriteLine(ex);
                return new ImageResUploadResult { Status = EnumFileOperationResult.Failed };
            }
            return result;
        }

        /// <summary>
        /// The blobs for both files and the result that their upload gives. Without a low file
        /// name there is no low blob and the low fields stay empty.
        /// </summary>
        private ImageResUploadResult NewResult(string highFileName, string lowFileName, out CloudBlockBlob high, out CloudBlockBlob low) {
            high = NewBlob(highFileName);
            low = string.IsNullOrEmpty(lowFileName) ? null : NewBlob(lowFileName);
            return new ImageResUploadResult {
                Status = EnumFileOperationResult.Successfully,
                Name = Path.GetFileNameWithoutExtension(highFileName),
                FileNameHeigh = high.Name,
                FileNameLow = low?.Name,
                LinkHigh = high.Uri.AbsoluteUri,
                LinkLow = low?.Uri.AbsoluteUri
            };
        }

        private CloudBlockBlob NewBlob(string fileName) {
            return _images.GetBlockBlobReference(Guid.NewGuid().ToString("N") + Path.GetExtension(fileName));
        }
    }
}
