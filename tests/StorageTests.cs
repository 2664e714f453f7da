/*
 * Uploads temporary image files through ImageHelper to the images container on Azurite. It checks
 * the entry that comes back and reads each link back over HTTP to compare the bytes. It also
 * checks that without a low file only the high one is stored, that a failed upload gives null, and
 * what ExistFileResult reports.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Database;
using Database.Enums;
using TALVEVO.MediaStorage.BlobStorage;
using TALVEVO.MediaStorage.Helper;
using Xunit;

namespace TALVEVO.MediaStorage.Tests
{
    public class StorageTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets two new files of 16 random
        /// bytes.
        /// </summary>
        private readonly string _high = TempFile(".png");
        private readonly string _low = TempFile(".jpg");

        private static string TempFile(string extension)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            File.WriteAllBytes(path, Guid.NewGuid().ToByteArray());
            return path;
        }

        private void AssertEntryOfBothFiles(TblImage image)
        {
            // The entry's name is the high file's name without its extension, and the description
            // repeats it.
            Assert.Equal(Path.GetFileNameWithoutExtension(_high), image.Name);
            Assert.Equal(image.Name, image.Description);
            Assert.Equal(EnumContentState.Live, image.ContentState);
            // The stored blob name keeps the uploaded file's extension.
            Assert.EndsWith(".png", image.NameHigh);
            Assert.EndsWith("/images/" + image.NameLow, image.ImageLow);
            Assert.Equal(File.ReadAllBytes(_high), Azurite.Read(image.ImageHigh));
            Assert.Equal(File.ReadAllBytes(_low), Azurite.Read(image.ImageLow));
        }

        [Fact]
        public void GetImageUploadsThePairAndGivesItsEntry()
        {
            AssertEntryOfBothFiles(ImageHelper.GetImage(_high, _low));
        }

        [Fact]
        public async Task GetImageAsyncUploadsThePairAndGivesItsEntry()
        {
            AssertEntryOfBothFiles(await ImageHelper.GetImageAsync(_high, _low));
        }

        [Fact]
        public async Task WithoutALowFileOnlyTheHighOneIsUploaded()
        {
            var image = await ImageHelper.GetImageAsync(_high);

            Assert.Equal(File.ReadAllBytes(_high), Azurite.Read(image.ImageHigh));
            Assert.Null(image.NameLow);
            Assert.Null(image.ImageLow);
        }

        [Fact]
        public async Task AFailedUploadGivesNoEntry()
        {
            Assert.Null(ImageHelper.GetImage(_high + ".missing", _low));
            // A missing low file gives null as well, even though the high file was uploaded before
            // it failed.
            Assert.Null(await ImageHelper.GetImageAsync(_high, _low + ".missing"));
        }

        [Fact]
        public void ExistTellsWhetherTheBlobIsStored()
        {
            var images = Azurite.Blobs.GetContainerReference("images");
            var stored = ImageHelper.GetImage(_high).NameHigh;

            Assert.True(new ExistFileResult {Blob = images.GetBlockBlobReference(stored)}.Exist);
            Assert.False(new ExistFileResult {Blob = images.GetBlockBlobReference("never" + stored)}.Exist);
            // Without a blob, Exist is false.
            Assert.False(new ExistFileResult().Exist);
        }
    }
}
