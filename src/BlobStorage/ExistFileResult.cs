/*
 * Wraps an optional blob; Exist is false if unset, else queries storage each read.
 */
using Microsoft.WindowsAzure.Storage.Blob;

namespace TALVEVO.MediaStorage.BlobStorage {
    public class ExistFileResult {
        public CloudBlockBlob Blob { get; set; }

        public bool Exist => Blob != null && Blob.Exists();
    }
}
