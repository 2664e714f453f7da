/*
 * Keeps an observable list of the video assets in a media services account and deletes them. Load
 * creates the CloudMediaContext on first use and walks every asset file. It makes sure each asset
 * has a read locator lasting more than 40 more days and builds a SAS URL from the locator with the
 * latest expiry. It downloads each .mp4 file to a local folder, publishes the new list and raises
 * LoadFinish. The delete methods use the context that Load creates, so Load must run first. They
 * remove entries both from the list and from the account.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Exchange;
using Microsoft.WindowsAzure.MediaServices.Client;
using Microsoft.WindowsAzure.MediaServices.Client.Extensions;

namespace TALVEVO.MediaStorage.VideoStorage
{
    public class AzureAssets : INotifyPropertyChanged
    {
        private ObservableCollection<AzureVideoData> _azureVideos;

        private CloudMediaContext _context;

        /// <summary>
        /// Always empty here, so Load takes the unfiltered branch and lists every asset.
        /// </summary>
        private readonly string _filter = string.Empty;

        public AzureAssets()
        {
           
        }

        public ObservableCollection<AzureVideoData> AzureVideos
        {
            get => _azureVideos;
            set
            {
                _azureVideos = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain flags without change notification. Load sets Loading while it runs and sets Loaded
        /// only after a successful run.
        /// </summary>
        public bool Loading { get; set; }
        public bool Loaded { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler LoadFinish;

        protected internal void OnLoadFinish()
        {
            LoadFinish?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Deletes every asset in the account, not only the listed ones, and then replaces the list
        /// with an empty collection. Needs the context that Load creates.
        /// </summary>
        public void DeleateAllAssets()
        {
            foreach (var a in _context.Assets) a.Delete();
            AzureVideos = new ObservableCollection<AzureVideoData>();
        }

        /// <summary>
        /// Removes the entry from the list first. It then deletes every account asset with the same
        /// id through the private overload, which checks afterwards whether the asset is gone.
        /// </summary>
        public void DeleteAsset(AzureVideoData element)
        {
            AzureVideos.Remove(element);

            var assets = _context.Assets.Where(e => e.Id == element.Id);
            foreach (var asset in assets)
                if (null != asset)
                    DeleteAsset(asset);
        }

        public bool Load()
        {

            Loaded = false;
            Loading = true;
            // The context is built once and reused by later loads and deletes. If building it
            // throws, Load returns false and Loaded stays false.
            if (null == _context)
            {
                try
                {
                    _context = new CloudMediaContext(
                        Constants.MediaServicesAccountName,
                        Constants.MediaServicesAccountKey);
                }
                catch (Exception ex)
                {
                    Loading = false;
                    return false;
                }
            }
            var azureVideos = new ObservableCollection<AzureVideoData>();
            var res = string.IsNullOrEmpty(_filter) ?
                        _context.Assets.ToList() 
                        :_context.Assets.Where(a => a.Name.Contains(_filter)).ToList();
            foreach (var a in res)
            {
                foreach (var f in a.AssetFiles)
                {
                    // Only .mp4 files are listed, so other files need no locator.
                    if (!f.Name.Contains(".mp4"))
                        continue;
                    // hasLongLivedLocator becomes true once a locator yields an .mp4 URL that is
                    // still valid in 40 days. Locators that expire sooner are skipped.
                    var hasLongLivedLocator = false;
                    foreach (var loc in a.Locators)
                    {
                        var url = BuildFileSasUrl(f, loc);
                        if (url.Contains(".mp4"))
                        {
                            if (loc.ExpirationDateTime < DateTime.Now.AddDays(40))
                                continue;
                            hasLongLivedLocator = true;
                            break;
                        }
                    }
                    // Without such a locator, a new 2000-day locator is added before the URL is
                    // chosen.
                    if (!hasLongLivedLocator)
                    {
                        CreateLocator(a);
                    }
                    // Picks the locator with the latest expiry. For example, of two locators
                    // ending in 30 and 2000 days, the 2000-day one supplies both the URL and
                    // EndDate.
                    var latestExpiry = a.Locators.Max(loc => loc.ExpirationDateTime);
                    var locator = a.Locators.FirstOrDefault(loc => loc.ExpirationDateTime == latestExpiry);

                    if (null != locator)
                    {
                        var s = BuildFileSasUrl(f, locator);
                        // Only files whose URL contains .mp4 are listed and downloaded. Other
                        // files of the asset are skipped without any entry.
                        if (s.Contains(".mp4"))
                        {
                            var video = new AzureVideoData
                            {
                                FileName = a.Name,
                                Id = a.Id,
                                Url = s,
                                CreationTime = f.Created,
                                Size = f.ContentFileSize,
                                EndDate = locator.ExpirationDateTime
                            };
                            f.DownloadProgressChanged += (sender, args) => Debug.WriteLine(args.Progress);

                            // Downloads synchronously into a file named after the asset and the
                            // file, so Load blocks until each video is stored. Progress goes to the
                            // debug output.
                            f.Download(@"C:\tmp\Videos\" + a.Name + "_" + f.Name);

                            azureVideos.Add(video);
                            System.Diagnostics.Debug.WriteLine(video);
                        }
                    }
                    else
                    {
                        var video = new AzureVideoData {FileName = a.Name, Id = a.Id, Url = string.Empty};
                        azureVideos.Add(video);
                        System.Diagnostics.Debug.WriteLine(video);
                    }
                    
                }
            }
            // The list is swapped in whole, which raises a single PropertyChanged. This happens
            // before the flags change and before LoadFinish fires.
            AzureVideos = azureVideos;
            Loading = false;
            Loaded = true;
            OnLoadFinish();
            return true;
        }

        /// <summary>
        /// Each call creates a new 2000-day access policy with read and list rights and a SAS
        /// locator on it. The locator starts five minutes in the past, so the link works at once
        /// even if clocks differ slightly.
        /// </summary>
        public void CreateLocator(IAsset asset)
        {
            System.Diagnostics.Debug.WriteLine("Neuer Locator wird erzeugt für: " + asset.Name);

            var policy = _context.AccessPolicies.Create("days2000", TimeSpan.FromDays(2000), AccessPermissions.Read | AccessPermissions.List );
            _context.Locators.CreateLocator(LocatorType.Sas, asset, policy, DateTime.UtcNow.AddMinutes(-5));
        }

        /// <summary>
        /// Appends the file name to the locator's path and keeps its query string. For example, a
        /// path ending in /container with a signature query, plus file a.mp4, gives
        /// /container/a.mp4 followed by the same query.
        /// </summary>
        private string BuildFileSasUrl(IAssetFile file, ILocator locator)
        {
            var uribuilder = new UriBuilder(locator.Path);
            uribuilder.Path += "/" + file.Name;
            return uribuilder.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Deletes the asset, then looks it up again by id and reports in the debug output whether
        /// it is gone.
        /// </summary>
        private void DeleteAsset(IAsset asset)
        {
            System.Diagnostics.Debug.WriteLine($"Deleting the Asset {asset.Id}");
            asset.Delete();
            if (null == GetAsset(asset.Id))
                System.Diagnostics.Debug.WriteLine("Deleted the Asset");
            else
                System.Diagnostics.Debug.WriteLine("Delete fail!");
        }

        private void DeleteLocatorsForAsset(IAsset asset)
        {
            var assetId = asset.Id;
            var locatorsToDelete = _context.Locators.Where(a => a.AssetId == assetId);
            foreach (var locator in locatorsToDelete)
            {
                System.Diagnostics.Debug.WriteLine("Deleting locator {0} for asset {1}", locator.Path, assetId);
                locator.Delete();
            }
        }

        /// <summary>
        /// Returns the first asset with that id, or null when none exists.
        /// </summary>
        private IAsset GetAsset(string assetId)
        {
            var assetInstance =
                _context.Assets.Where(a => a.Id == assetId);
            var asset = assetInstance.FirstOrDefault();
            return asset;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
