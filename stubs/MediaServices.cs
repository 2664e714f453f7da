/*
 * Stand-in for the Azure Media Services client (Microsoft.WindowsAzure.MediaServices.Client), which
 * NuGet does not serve, with only the members that the library calls. It keeps the account's
 * assets in the account's blob storage, here Azurite on this machine: an asset is a container
 * whose name starts with "asset-" and whose metadata "name" holds the asset's name, its files are
 * the container's blobs, and a locator is a stored access policy on the container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace Microsoft.WindowsAzure.MediaServices.Client
{
    /// <summary>
    /// The values of the matching SharedAccessBlobPermissions, so that one casts to the other.
    /// </summary>
    [Flags]
    public enum AccessPermissions
    {
        /// <summary>
        /// Only Read, Write and List are declared; the real client's AccessPermissions also has
        /// None and Delete.
        /// </summary>
        Read = 1,
        Write = 2,
        List = 8
    }

    public enum LocatorType
    {
        /// <summary>
        /// The real LocatorType also has None and OnDemandOrigin; this stub offers only Sas.
        /// </summary>
        Sas
    }

    public class CloudMediaContext
    {
        private readonly CloudBlobClient _client;

        public CloudMediaContext(string accountName, string accountKey)
        {
            _client = new CloudBlobClient(new Uri("http://127.0.0.1:10000/" + accountName),
                new StorageCredentials(accountName, accountKey));
            Locators = new LocatorBaseCollection(this);
            AccessPolicies = new AccessPolicyBaseCollection();
        }

        /// <summary>
        /// Lists the account's assets afresh at each enumeration.
        /// </summary>
        public IEnumerable<IAsset> Assets =>
            _client.ListContainers("asset-", ContainerListingDetails.Metadata).Select(c => new Asset(c));

        public LocatorBaseCollection Locators { get; }

        public AccessPolicyBaseCollection AccessPolicies { get; }
    }

    public interface IAsset
    {
        string Id { get; }
        string Name { get; }
        IEnumerable<IAssetFile> AssetFiles { get; }

        /// <summary>
        /// Read afresh at each access.
        /// </summary>
        IEnumerable<ILocator> Locators { get; }

        void Delete();
    }

    public interface IAssetFile
    {
        string Name { get; }
        DateTime Created { get; }
        long ContentFileSize { get; }
        event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        void Download(string destinationPath);
    }

    public interface ILocator
    {
        string AssetId { get; }
        LocatorType Type { get; }
        string Path { get; }
        DateTime ExpirationDateTime { get; }
        IAccessPolicy AccessPolicy { get; }
        void Update(DateTime? startTime, DateTime expiryTime);
        Task UpdateAsync(DateTime? startTime, DateTime expiryTime);
        void Delete();
    }

    public interface IAccessPolicy
    {
        TimeSpan Duration { get; }
        AccessPermissions Permissions { get; }
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(double progress)
        {
            Progress = progress;
        }

        public double Progress { get; }
    }

    public class AccessPolicyBaseCollection
    {
        /// <summary>
        /// The name is not kept: each locator's stored policy gets an id of its own.
        /// </summary>
        public IAccessPolicy Create(string name, TimeSpan duration, AccessPermissions permissions)
        {
            return new AccessPolicy(duration, permissions);
        }
    }

    /// <summary>
    /// Enumerates the locators of every asset in the account.
    /// </summary>
    public class LocatorBaseCollection : IEnumerable<ILocator>
    {
        internal LocatorBaseCollection(CloudMediaContext mediaContext)
        {
            MediaContext = mediaContext;
        }

        public CloudMediaContext MediaContext { get; }

        /// <summary>
        /// Adds a locator to the asset from startTime (now when null) for the duration.
        /// </summary>
        public ILocator Create(LocatorType locatorType, IAsset asset, AccessPermissions permissions, TimeSpan duration, DateTime? startTime)
        {
            // The locatorType argument is not read, so every locator here is a stored access
            // policy with a SAS path, whereas the real client would create a streaming origin
            // locator when asked for OnDemandOrigin.
            return ((Asset) asset).AddLocator(Locator.Policy(startTime, duration, permissions));
        }

        public Task<ILocator> CreateAsync(LocatorType locatorType, IAsset asset, AccessPermissions permissions, TimeSpan duration, DateTime? startTime)
        {
            return ((Asset) asset).AddLocatorAsync(Locator.Policy(startTime, duration, permissions));
        }

        public IEnumerator<ILocator> GetEnumerator()
        {
            return MediaContext.Assets.SelectMany(a => a.Locators).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal class AccessPolicy : IAccessPolicy
    {
        internal AccessPolicy(TimeSpan duration, AccessPermissions permissions)
        {
            Duration = duration;
            Permissions = permissions;
        }

        public TimeSpan Duration { get; }
        public AccessPermissions Permissions { get; }
    }

    internal class Asset : IAsset
    {
        private readonly CloudBlobContainer _container;

        internal Asset(CloudBlobContainer container)
        {
            _container = container;
        }

        public string Id => _container.Name;
        public string Name => _container.Metadata["name"];

        public IEnumerable<IAssetFile> AssetFiles =>
            _container.ListBlobs(useFlatBlobListing: true).Cast<CloudBlob>().Select(b => new AssetFile(b));

        public IEnumerable<ILocator> Locators =>
            _container.GetPermissions().SharedAccessPolicies.Select(p => new Locator(this, p.Key, p.Value));

        public void Delete()
        {
            _container.Delete();
        }

        internal string Path(string policyId)
        {
            return _container.Uri.AbsoluteUri + _container.GetSharedAccessSignature(null, policyId);
        }

        internal ILocator AddLocator(SharedAccessBlobPolicy policy)
        {
            var id = Guid.NewGuid().ToString("N");
            ChangePolicies(p => p[id] = policy);
            return new Locator(this, id, policy);
        }

        internal async Task<ILocator> AddLocatorAsync(SharedAccessBlobPolicy policy)
        {
            var id = Guid.NewGuid().ToString("N");
            await ChangePoliciesAsync(p => p[id] = policy).ConfigureAwait(false);
            return new Locator(this, id, policy);
        }

        /// <summary>
        /// Reads the container's stored policies, changes them and writes them back, keeping its
        /// public access level.
        /// </summary>
        internal void ChangePolicies(Action<SharedAccessBlobPolicies> change)
        {
            var permissions = _container.GetPermissions();
            change(permissions.SharedAccessPolicies);
            _container.SetPermissions(permissions);
        }

        internal async Task ChangePoliciesAsync(Action<SharedAccessBlobPolicies> change)
        {
            var permissions = await _container.GetPermissionsAsync().ConfigureAwait(false);
            change(permissions.SharedAccessPolicies);
            await _container.SetPermissionsAsync(permissions).ConfigureAwait(false);
        }
    }

    internal class AssetFile : IAssetFile
    {
        private readonly CloudBlob _blob;

        internal AssetFile(CloudBlob blob)
        {
            _blob = blob;
        }

        public string Name => _blob.Name;
        public DateTime Created => _blob.Properties.Created.GetValueOrDefault().UtcDateTime;
        public long ContentFileSize => _blob.Properties.Length;

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public void Download(string destinationPath)
        {
            _blob.DownloadToFile(destinationPath, FileMode.Create);
            // The event is raised once, with 100, after the whole blob is on disk; the real client
            // reports progress as the download goes on.
            DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(100));
        }
    }

    internal class Locator : ILocator
    {
        private readonly Asset _asset;

        private readonly string _id;

        private SharedAccessBlobPolicy _policy;

        internal Locator(Asset asset, string id, SharedAccessBlobPolicy policy)
        {
            _asset = asset;
            _id = id;
            _policy = policy;
        }

        public string AssetId => _asset.Id;
        public LocatorType Type => LocatorType.Sas;
        public string Path => _asset.Path(_id);
        public DateTime ExpirationDateTime => _policy.SharedAccessExpiryTime.GetValueOrDefault().UtcDateTime;

        public IAccessPolicy AccessPolicy => new AccessPolicy(
            ExpirationDateTime - _policy.SharedAccessStartTime.GetValueOrDefault().UtcDateTime,
            (AccessPermissions) _policy.Permissions);

        public void Update(DateTime? startTime, DateTime expiryTime)
        {
            var policy = Policy(startTime, expiryTime);
            _asset.ChangePolicies(p => p[_id] = policy);
            _policy = policy;
        }

        public async Task UpdateAsync(DateTime? startTime, DateTime expiryTime)
        {
            var policy = Policy(startTime, expiryTime);
            await _asset.ChangePoliciesAsync(p => p[_id] = policy).ConfigureAwait(false);
            _policy = policy;
        }

        public void Delete()
        {
            _asset.ChangePolicies(p => p.Remove(_id));
        }

        private SharedAccessBlobPolicy Policy(DateTime? startTime, DateTime expiryTime)
        {
            var start = startTime ?? DateTime.UtcNow;
            return Policy(start, expiryTime - start, (AccessPermissions) _policy.Permissions);
        }

        /// <summary>
        /// A stored policy from startTime (now when null) for the duration.
        /// </summary>
        internal static SharedAccessBlobPolicy Policy(DateTime? startTime, TimeSpan duration, AccessPermissions permissions)
        {
            var start = startTime ?? DateTime.UtcNow;
            return new SharedAccessBlobPolicy
            {
                SharedAccessStartTime = start,
                SharedAccessExpiryTime = start + duration,
                Permissions = (SharedAccessBlobPermissions) permissions
            };
        }
    }
}

namespace Microsoft.WindowsAzure.MediaServices.Client.Extensions
{
    public static class LocatorBaseCollectionExtensions
    {
        /// <summary>
        /// Adds a locator to the asset from startTime (now when null) for the policy's duration,
        /// with its permissions.
        /// </summary>
        public static ILocator CreateLocator(this LocatorBaseCollection locators, LocatorType locatorType, IAsset asset, IAccessPolicy accessPolicy, DateTime? startTime)
        {
            return locators.Create(locatorType, asset, accessPolicy.Permissions, accessPolicy.Duration, startTime);
        }
    }
}
