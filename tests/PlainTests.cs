/*
 * Checks the display text and change events of AzureVideoData, and the text of the two upload
 * results.
 */
using System;
using System.Collections.Generic;
using TALVEVO.MediaStorage.VideoStorage;
using Xunit;

namespace TALVEVO.MediaStorage.Tests
{
    public class PlainTests
    {
        [Fact]
        public void AzureVideoDataShowsItselfAndTellsOfChanges()
        {
            var video = new AzureVideoData {FileName = "clip", Size = 42};
            // A video with only a name and a size is shown as "not finished converting".
            Assert.Equal("clip: Nicht fertig konvertiert", video.ToString());

            var changed = new List<string>();
            video.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            var end = DateTime.Today;
            video.Url = "http://video";
            video.Url = "http://video";
            video.EndDate = end;
            video.EndDate = end;
            // Setting the same Url twice raises one event, but setting the same EndDate twice
            // raises two.
            Assert.Equal(new[] {"Url", "EndDate", "EndDate"}, changed);

            Assert.StartsWith("clipErzeugt: ", video.ToString());
            Assert.EndsWith(" Größe:42", video.ToString());
        }

        [Fact]
        public void UploadResultsJoinNameAndLinks()
        {
            Assert.Equal("pic:high:low", new ImageResUploadResult {Name = "pic", LinkHigh = "high", LinkLow = "low"}.ToString());
            Assert.Equal("clip:link", new MediaUploadResult {FileName = "clip", Link = "link"}.ToString());
        }
    }
}
