using System;
using System.Linq;
using System.Net;
using Exchange;
using Microsoft.WindowsAzure.MediaServices.Client;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace TALVEVO.MediaStorage.Tests
{
    /// <summary>
    /// The blob storage of the tests: Azurite on this machine, started as the README says.
    /// </summary>
    internal static class Azurite
    {
        internal static readonly CloudBlobClient Blobs =
            CloudStorageAccount.Parse(Constants.BlobStorageConnectionString).CreateCloudBlobClient();

        /// <summary>
        /// Puts an asset into the account as a media services account holds it: an "asset-…"
        /// container with the asset's name in its metadata and one file. Gives the asset's id.
        /// </summary>
        internal static string PutAsset(string name, string fileName, byte[] content)
        {
            var container = Blobs.GetContainerReference("asset-" + Guid.NewGuid().ToString("N"));
            container.Metadata["name"] = name;
            container.Create();
            container.GetBlockBlobReference(fileName).UploadFromByteArray(content, 0, content.Length);
            return container.Name;
        }

        internal static IAsset Asset(string id)
        {
            return new CloudMediaContext(Constants.MediaServicesAccountName, Constants.MediaServicesAccountKey)
                .Assets.Single(a => a.Id == id);
        }

        internal static byte[] Read(string url)
        {
            using (var web = new WebClient())
                return web.DownloadData(url);
        }
    }
}
