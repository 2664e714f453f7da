/*
 * Drives a muted WPF MediaPlayer to measure a video and render frames from it into PNG files in
 * the temp folder. SetSource must run first: it loads the file into the shared player and sets
 * TotalTimeSyncPoints, and GenerateThumbnailStripsAndPreview then reads that player's duration and
 * seeks it for samples. GetThumbnailFrame keeps the previous frame's bytes in _lastImage so it can
 * wait until a seek shows a new picture, and all waiting blocks the calling thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Biss.Log.Producer.Logging;
using Size = System.Windows.Size;

namespace TALVEVO.MediaStorage.Helper {
    public class VideoMetadataExtractorPreviewImages
    {
        public string ImageThumbnail { get; set; }
        public string ImageHeigh { get; set; }
        public string ImageLow { get; set; }
    }

    public class VideoMetadataExtractor {
        /// <summary>
        /// One player serves every method; ScrubbingEnabled makes it render frames when its
        /// position changes while paused.
        /// </summary>
        private readonly MediaPlayer _player;

        public VideoMetadataExtractor() {
            _player = new MediaPlayer {
                Volume = 0,
                ScrubbingEnabled = true
            };
        }

        /// <summary>
        /// Zero until a video loads, -1 when its duration could not be read; a failed load leaves
        /// the previous value.
        /// </summary>
        public long TotalTimeSyncPoints { get; private set; }

        public static int GetTimeSyncPoints(string videoFile) {
            var self = new VideoMetadataExtractor();
            var points = (int)self.SetSource(videoFile);
            self._player.Close();
            return points;
        }

        private string GetTmpPngFile() {
            // Random name from GetRandomFileName with its extension swapped for .png, placed in
            // the temp directory.
            FileInfo fi = new FileInfo(System.IO.Path.GetRandomFileName());
            string name = fi.Name.Replace(fi.Extension, "").Trim() + ".png";
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), name);
        }

        /// <summary>
        /// Draws the source twice as wide as the target and shifted left by half the width, so only
        /// its horizontal middle half shows: for width 135 it spans -67.5 to 202.5. The PNG
        /// overwrites any existing file.
        /// </summary>
        private void GetImageFrame(int width, int height,string fileName, BitmapFrame image)
        {
            var renderTargetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            var drawingVisual = new DrawingVisual();

            using (var context = drawingVisual.RenderOpen()) {
                RenderOptions.SetBitmapScalingMode(drawingVisual, BitmapScalingMode.HighQuality);
                context.DrawImage(image, new Rect(new Point((width * -1)/2D, 0), new Size(width * 2, height)));
            }

            renderTargetBitmap.Render(drawingVisual);

            var bitmapFrame = BitmapFrame.Create(renderTargetBitmap).GetCurrentValueAsFrozen() as BitmapFrame;

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(bitmapFrame);

            using (var file = new FileStream(fileName, FileMode.Create)) {
                encoder.Save(file);
            }
        }

        /// <summary>
        /// Play followed by Pause loads the media without playback, then HasVideo is polled every
        /// 50 ms.
        /// </summary>
        public long SetSource(string path) {
            _lastImage = null;
            Log.LogInfo($"VideoDataExtractor: Loading Video {path}");
            _player.Open(new Uri(path));
            _player.Play();
            _player.Pause();
            int timeOut = 0;
            do {
                Thread.Sleep(50);
                timeOut++;
                //timeout 5 sec
                if (timeOut > 100) {
                    break;
                }

            } while (!_player.HasVideo);

            if (_player.HasVideo) {
                try {
                    // One sync point per 100 ms of playback: a 90 s video is 90000 ms, times 1000
                    // and divided by 100000 gives 900.
                    TotalTimeSyncPoints = Convert.ToInt64((_player.NaturalDuration.TimeSpan.TotalMilliseconds * 1000) / 100000);
                } catch {
                    TotalTimeSyncPoints = -1;
                    Log.LogError($"VideoDataExtractor: Loading Video {path} failed. No access to NaturalDuration!");
                }
            }

            // Returns the earlier value when no video appeared before the loop gave up.
            return TotalTimeSyncPoints;
        }

        /// <summary>
        /// PNG bytes of the most recent frame, reset by SetSource and used as the comparison
        /// reference by GetThumbnailFrame.
        /// </summary>
        private MemoryStream _lastImage;

        /// <summary>
        /// Seeks, then renders the current frame at natural size as PNG until its bytes differ from
        /// _lastImage, sleeping 100 ms between tries; after 11 identical renders it returns the
        /// unchanged frame.
        /// </summary>
        private BitmapFrame GetThumbnailFrame(double seconds) {
            var time = TimeSpan.FromSeconds(seconds);
            _player.Position = time;
            _player.Play();
            _player.Pause();

            MemoryStream encoderResult;
            BitmapFrame bitmapFrame;

            var count = 0;
            while (true) {
                var naturalWidth = _player.NaturalVideoWidth;
                var naturalHeight = _player.NaturalVideoHeight;
                var renderTargetBitmap = new RenderTargetBitmap(naturalWidth, naturalHeight, 96, 96, PixelFormats.Pbgra32);
                var drawingVisual = new DrawingVisual();
                using (var context = drawingVisual.RenderOpen()) {
                    context.DrawVideo(_player, new Rect(0, 0, naturalWidth, naturalHeight));
                }

                renderTargetBitmap.Render(drawingVisual);

                bitmapFrame = BitmapFrame.Create(renderTargetBitmap).GetCurrentValueAsFrozen() as BitmapFrame;

                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(bitmapFrame);

                encoderResult = new MemoryStream();
                encoder.Save(encoderResult);

                // On the first call after SetSource the first render is its own reference, so it
                // counts as unchanged and the loop waits for a new picture.
                if (_lastImage == null) _lastImage = encoderResult;

                var image = encoderResult.GetBuffer();
                var lastImage = _lastImage.GetBuffer();

                var sameImage = lastImage.Length == image.Length;
                int index;
                for (index = 0; sameImage && index < lastImage.Length; index++) {
                    if (lastImage[index] != image[index]) {
                        sameImage = false;
                        break;
                    }
                }

                if (!sameImage) {
                    break;
                }

                count++;
                if (count > 10) {
                    break;
                }
                
                Thread.Sleep(100);
            }

            _lastImage = encoderResult;

            return bitmapFrame;
        }

        public VideoMetadataExtractorPreviewImages GenerateThumbnailStripsAndPreview(int strips)
        {
            // At least two frames are needed because the step divides by strips minus one.
            if (strips <= 1)
                return null;

            List<BitmapFrame> frames = new List<BitmapFrame>(strips);
            double totalSecs = _player.NaturalDuration.TimeSpan.TotalSeconds;
            // Samples span the whole video including both ends: 60 s with 5 strips gives a step of
            // 15 and times 0, 15, 30, 45 and 60.
            double step = totalSecs / (strips - 1);
            for (int s = 0; s < strips; s++)
            {
                frames.Add(GetThumbnailFrame(step * s));
            }
            
            string imageThumbnail = GetTmpPngFile();
            string imageHigh = GetTmpPngFile();
            string imageLow = GetTmpPngFile();

            Log.LogInfo($"VideoDataExtractor: Processing strips to {imageThumbnail}");
            try {
                GenerateStrip(frames, true, imageThumbnail);
            } catch (Exception ex) {
                Log.LogError($"VideoDataExtractor: Processing strips failed: {ex}");
                imageThumbnail = "";
            }

            Log.LogInfo($"VideoDataExtractor: Processing preview image heigh res to {imageHigh}");
            try {
                // Both preview images come from the first sampled frame, at 135x76 and 110x62.
                GetImageFrame(135,  76, imageHigh, frames[0]);
            } catch (Exception ex) {
                Log.LogError($"VideoDataExtractor: Processing preview image heigh res failed: {ex}");
                imageHigh = "";
            }

            Log.LogInfo($"VideoDataExtractor: Processing preview image low res to {imageLow}");
            try {
                GetImageFrame(110, 62, imageLow, frames[0]);
            } catch (Exception ex) {
                Log.LogError($"VideoDataExtractor: Processing preview image low res failed: {ex}");
                imageLow = "";
            }

            return new VideoMetadataExtractorPreviewImages {
                ImageThumbnail = imageThumbnail,
                ImageHeigh = imageHigh,
                ImageLow = imageLow
            };
        }


        /// <summary>
        /// Stacks frames vertically into an 84 px wide image, 53 px per frame and each drawn 168 px
        /// wide, so 5 frames give 84x265. Forward draws start at x -42, showing each frame's middle
        /// half.
        /// </summary>
        private void GenerateStrip(List<BitmapFrame> frames, bool forward, string filename) {
            // Copies the list so reversing does not alter the caller's frames.
            List<BitmapFrame> tmplist = new List<BitmapFrame>(frames);
            if (!forward)
                tmplist.Reverse();

            var renderTargetBitmap = new RenderTargetBitmap(84, 53 * tmplist.Count, 96, 96, PixelFormats.Pbgra32);
            var drawingVisual = new DrawingVisual();
            using (var context = drawingVisual.RenderOpen())
            {
                RenderOptions.SetBitmapScalingMode(drawingVisual, BitmapScalingMode.HighQuality);
                for (var i = 0; i < tmplist.Count; i++) {
                    if (forward)
                        context.DrawImage(tmplist[i], new Rect(new Point(-126 + 84, i * 53), new Size(168, 53)));
                    else
                    {
                        // Reverse mode draws each frame twice: the first copy shows its right
                        // quarter in pixels 0 to 42, the second its left quarter in 42 to 84.
                        context.DrawImage(tmplist[i], new Rect(new Point(-126, i * 53), new Size(168, 53)));
                        context.DrawImage(tmplist[i], new Rect(new Point(42, i * 53), new Size(168, 53)));
                    }
                }
            }

            renderTargetBitmap.Render(drawingVisual);

            var bitmapFrame = BitmapFrame.Create(renderTargetBitmap).GetCurrentValueAsFrozen() as BitmapFrame;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(bitmapFrame);
            using (var file = new FileStream(filename, FileMode.Create)) {
                encoder.Save(file);
            }
        }

        
    }
}
