/*
 * Checks the GetOrCreate extensions on the locators of one fresh asset. An existing locator is
 * expected to be reused when its permissions cover the ones asked for, and its expiry is left
 * unchanged unless it falls within the threshold. In that case the same locator is extended to the
 * new duration, so its path stays the same. When no locator grants the requested permissions, a
 * new one is created.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Exchange;
using Microsoft.WindowsAzure.MediaServices.Client;
using TALVEVO.MediaStorage.VideoStorage;
using Xunit;

namespace TALVEVO.MediaStorage.Tests
{
    [Collection("Media Services account")]
    public class LocatorCollectionExtensionsTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own asset with no
        /// locators.
        /// </summary>
        private readonly LocatorBaseCollection _locators =
            new CloudMediaContext(Constants.MediaServicesAccountName, Constants.MediaServicesAccountKey).Locators;

        private readonly IAsset _asset =
            Azurite.Asset(Azurite.PutAsset("clip", "clip.mp4", new byte[] {1}));

        private const AccessPermissions ReadList = AccessPermissions.Read | AccessPermissions.List;

        private static void AssertExpiresIn(TimeSpan duration, ILocator locator)
        {
            // The expiry must fall within the minute before now plus the duration, which leaves
            // room for the time that passes between the call and the check.
            Assert.InRange(locator.ExpirationDateTime, DateTime.UtcNow + duration - TimeSpan.FromMinutes(1), DateTime.UtcNow + duration);
        }

        [Fact]
        public void GetOrCreateCreatesReusesAndExtends()
        {
            var created = _locators.GetOrCreate(LocatorType.Sas, _asset, ReadList | AccessPermissions.Write, TimeSpan.FromHours(1));
            AssertExpiresIn(TimeSpan.FromHours(1), _asset.Locators.Single());

            // Read and List are covered by the first locator's Read, Write and List, and that
            // locator's one hour is not inside any threshold, so it is reused unchanged rather
            // than given three days.
            var reused = _locators.GetOrCreate(LocatorType.Sas, _asset, ReadList, TimeSpan.FromDays(3));
            Assert.Equal(created.Path, reused.Path);
            AssertExpiresIn(TimeSpan.FromHours(1), _asset.Locators.Single());

            // One hour left is within the one-day threshold, so the same locator is pushed out to
            // three days.
            var extended = _locators.GetOrCreate(LocatorType.Sas, _asset, ReadList, TimeSpan.FromDays(3), expirationThreshold: TimeSpan.FromDays(1));
            Assert.Equal(created.Path, extended.Path);
            AssertExpiresIn(TimeSpan.FromDays(3), extended);
            AssertExpiresIn(TimeSpan.FromDays(3), _asset.Locators.Single());
        }

        [Fact]
        public async Task GetOrCreateAsyncCreatesWhereNoneGrantsAndExtends()
        {
            var read = await _locators.GetOrCreateAsync(LocatorType.Sas, _asset, AccessPermissions.Read, TimeSpan.FromHours(1));
            // The first locator grants only Read, not List, so a second locator is created.
            var readList = await _locators.GetOrCreateAsync(LocatorType.Sas, _asset, ReadList, TimeSpan.FromHours(2));
            Assert.NotEqual(read.Path, readList.Path);
            Assert.Equal(2, _asset.Locators.Count());

            var extended = await _locators.GetOrCreateAsync(LocatorType.Sas, _asset, ReadList, TimeSpan.FromDays(3), expirationThreshold: TimeSpan.FromDays(1));
            Assert.Equal(readList.Path, extended.Path);
            AssertExpiresIn(TimeSpan.FromDays(3), _asset.Locators.Single(l => l.Path == readList.Path));
        }
    }
}
