/*
 * Runs AzureAssets against Azurite, with assets put straight into the blob account by the Azurite
 * helper. The first test checks what Load does: which assets it lists, the fields and link of each
 * video, the one locator it leaves behind, the files it downloads and the events it raises. The
 * second test checks that a repeated Load reuses that locator. The other tests delete one asset or
 * all of them, or add a locator. Because they list or empty the whole account, they share one
 * xUnit collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.WindowsAzure.MediaServices.Client;
using TALVEVO.MediaStorage.VideoStorage;
using Xunit;

namespace TALVEVO.MediaStorage.Tests
{
    /// <summary>
    /// The tests that list or delete the account's assets, which must not run beside each other.
    /// </summary>
    [CollectionDefinition("Media Services account")]
    public class AccountCollection
    {
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another, so
    /// LocatorCollectionExtensionsTests never adds assets while these tests list or delete them.
    /// </summary>
    [Collection("Media Services account")]
    public class AzureAssetsTests
    {
        /// <summary>
        /// The 16 bytes of a GUID, so every video asset here has size 16 and content that no other
        /// run shares.
        /// </summary>
        private static readonly byte[] Video = Guid.NewGuid().ToByteArray();

        [Fact]
        public void LoadListsEachVideoWithALongLivedLinkAndDownloadsIt()
        {
            var name = "clip-" + Guid.NewGuid().ToString("N");
            var id = Azurite.PutAsset(name, "clip.mp4", Video);
            // Load is expected to leave this asset out of AzureVideos and to give it no locator.
            var picture = Azurite.PutAsset("poster", "poster.png", Video);
            var pair = Azurite.PutAsset(name + "-pair", "a.mp4", Video);
            // This gives the pair asset a second file, so the test can check that Load downloads
            // each file of an asset and not only the first.
            Azurite.Blobs.GetContainerReference(pair).GetBlockBlobReference("b.mp4").UploadText("b");
            var assets = new AzureAssets();
            var events = new List<string>();
            assets.PropertyChanged += (sender, args) => events.Add(args.PropertyName);
            assets.LoadFinish += (sender, args) => events.Add("LoadFinish");

            Assert.True(assets.Load());

            var video = assets.AzureVideos.Single(v => v.Id == id);
            Assert.Equal(name, video.FileName);
            Assert.Equal(Video.Length, video.Size);
            Assert.InRange(video.CreationTime, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1));
            // Load is expected to give each video a link that lasts between 1999 and 2000 days
            // from now.
            Assert.InRange(video.EndDate, DateTime.UtcNow.AddDays(1999), DateTime.UtcNow.AddDays(2000));
            Assert.Equal(Video, Azurite.Read(video.Url));
            Assert.DoesNotContain(assets.AzureVideos, v => v.Id == picture);
            var locator = Azurite.Asset(id).Locators.Single();
            Assert.Equal(AccessPermissions.Read | AccessPermissions.List, locator.AccessPolicy.Permissions);
            // Downloads are expected in C:\tmp\Videos, named after the asset's name, an underscore
            // and the file's name.
            Assert.Equal(Video, File.ReadAllBytes(@"C:\tmp\Videos\" + name + "_clip.mp4"));
            Assert.Equal(Video, File.ReadAllBytes(@"C:\tmp\Videos\" + name + "-pair_a.mp4"));
            Assert.Equal("b", File.ReadAllText(@"C:\tmp\Videos\" + name + "-pair_b.mp4"));
            Assert.True(assets.Loaded);
            Assert.False(assets.Loading);
            // One AzureVideos change and then LoadFinish; no event for Loaded or Loading is
            // expected.
            Assert.Equal(new[] {"AzureVideos", "LoadFinish"}, events);

            Assert.True(assets.Load());
            // A second Load must reuse the asset's locator instead of adding one.
            Assert.Single(Azurite.Asset(id).Locators);
            Assert.Empty(Azurite.Asset(picture).Locators);
            foreach (var file in new[] {"_clip.mp4", "-pair_a.mp4", "-pair_b.mp4"})
                File.Delete(@"C:\tmp\Videos\" + name + file);
        }

        [Fact]
        public void DeleteAssetRemovesItFromTheListAndTheAccount()
        {
            var id = Azurite.PutAsset("clip-" + Guid.NewGuid().ToString("N"), "clip.mp4", Video);
            var assets = new AzureAssets();
            assets.Load();

            assets.DeleteAsset(assets.AzureVideos.Single(v => v.Id == id));

            Assert.DoesNotContain(assets.AzureVideos, v => v.Id == id);
            Assert.False(Azurite.Blobs.GetContainerReference(id).Exists());
        }

        [Fact]
        public void DeleateAllAssetsEmptiesTheAccountAndTheList()
        {
            Azurite.PutAsset("clip-" + Guid.NewGuid().ToString("N"), "clip.mp4", Video);
            var assets = new AzureAssets();
            assets.Load();
            Assert.NotEmpty(assets.AzureVideos);

            // This deletes every asset container in the account, including those of any other test
            // that still exists.
            assets.DeleateAllAssets();

            Assert.Empty(assets.AzureVideos);
            Assert.Empty(Azurite.Blobs.ListContainers("asset-"));
        }

        [Fact]
        public void CreateLocatorAddsALocatorToTheAsset()
        {
            var id = Azurite.PutAsset("clip-" + Guid.NewGuid().ToString("N"), "clip.mp4", Video);
            var assets = new AzureAssets();
            assets.Load();

            assets.CreateLocator(Azurite.Asset(id));

            // Load has already given the asset one locator, as the first test checks, so the
            // locator that CreateLocator adds makes two.
            Assert.Equal(2, Azurite.Asset(id).Locators.Count());
        }
    }
}
