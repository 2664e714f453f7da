/*
 * The library's example: uploads the image pair named on the command line and prints the entry's
 * name and both links, then loads the account's video assets and prints each of them.
 */
using System;
using TALVEVO.MediaStorage.Helper;
using TALVEVO.MediaStorage.VideoStorage;

namespace Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var image = ImageHelper.GetImage(args[0], args.Length > 1 ? args[1] : "");
            if (image == null)
            {
                Console.WriteLine("The upload failed.");
                return 1;
            }
            Console.WriteLine($"{image.Name}: {image.ImageHigh} {image.ImageLow}");

            var assets = new AzureAssets();
            if (!assets.Load())
                return 1;
            Console.WriteLine($"{assets.AzureVideos.Count} video assets");
            foreach (var video in assets.AzureVideos)
                Console.WriteLine(video);
            return 0;
        }
    }
}
