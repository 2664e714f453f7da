/*
 * Returns a locator of a given type and permissions for an asset, reusing an existing one where
 * possible. Both methods choose, among the asset's locators of that type, the one with the latest
 * expiry whose policy grants every requested permission. If there is none, they create one. If the
 * chosen locator expires within the threshold, they extend it to now plus duration. The async
 * version awaits the service calls, while the sync version prints failures to the console and can
 * then return null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MediaServices.Client;

namespace TALVEVO.MediaStorage.VideoStorage
{
    public static class LocatorCollectionExtensions
    {
        /// <summary>
        /// Used when no threshold is passed: a locator expiring within five minutes counts as about
        /// to expire.
        /// </summary>
        public static readonly TimeSpan DefaultExpirationTimeThreshold = TimeSpan.FromMinutes(5);

        public static async Task<ILocator> GetOrCreateAsync(this LocatorBaseCollection locators, LocatorType locatorType, IAsset asset, AccessPermissions permissions, TimeSpan duration, DateTime? startTime = null, TimeSpan? expirationThreshold = null)
        {
            var context = locators.MediaContext;
            // ToList runs the query on the service, so the permission check on each locator's
            // access policy happens in memory. The bitwise test needs every requested flag. For
            // example, Read|List is met by Read|List|Write but not by Read alone.
            var assetLocator = context.Locators
                .Where(l => l.AssetId == asset.Id && l.Type == locatorType)
                .OrderByDescending(l => l.ExpirationDateTime)
                .ToList()
                .FirstOrDefault(l => (l.AccessPolicy.Permissions & permissions) == permissions);

            if (assetLocator == null)
                assetLocator = await context.Locators.CreateAsync(locatorType, asset, permissions, duration, startTime)
                    .ConfigureAwait(false);
            else
                // found a match - but is it too close to expiring?
                if (assetLocator.ExpirationDateTime <= DateTime.UtcNow + (expirationThreshold ?? DefaultExpirationTimeThreshold))
                // refresh it
                await assetLocator.UpdateAsync(startTime, DateTime.UtcNow + duration).ConfigureAwait(false);

            return assetLocator;
        }

        public static ILocator GetOrCreate(this LocatorBaseCollection locators, LocatorType locatorType, IAsset asset, AccessPermissions permissions, TimeSpan duration, DateTime? startTime = null, TimeSpan? expirationThreshold = null)
        {
            var context = locators.MediaContext;
            var assetLocator = context.Locators
                .Where(l => l.AssetId == asset.Id && l.Type == locatorType)
                .OrderByDescending(l => l.ExpirationDateTime)
                .ToList()
                .FirstOrDefault(l => (l.AccessPolicy.Permissions & permissions) == permissions);

            if (assetLocator == null)
                try
                {
                    assetLocator = context.Locators.Create(locatorType, asset, permissions, duration, startTime);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            else
                // found a match - but is it too close to expiring?
                if (assetLocator.ExpirationDateTime <= DateTime.UtcNow + (expirationThreshold ?? DefaultExpirationTimeThreshold))
                // refresh it
                try
                {
                    assetLocator.Update(startTime, DateTime.UtcNow + duration);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    assetLocator = null;
                }
            return assetLocator;
        }

    }
}
