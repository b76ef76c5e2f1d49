/*
 * Checks ImageUtil's resizing on PNGs drawn at run time: exact sizes, percentages, a longest-side
 * limit, and the saved files. The tests expect each saved file as JPEG, under the requested name
 * with a .jpg extension.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CommUtility.Utils.FileUtils;
using Xunit;

namespace CommUtility.Tests
{
    public class ImageUtilTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own fresh folder.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Draws a width x height PNG and saves it in the test's folder.
        /// </summary>
        private string DrawPng(int width, int height)
        {
            string path = Path.Combine(dir, width + "x" + height + ".png");
            using (Bitmap bmp = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Blue);
                g.FillEllipse(Brushes.Yellow, 0, 0, width, height);
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        private static void AssertJpeg(string path, int width, int height)
        {
            using (Image saved = Image.FromFile(path))
            {
                // Compares the decoded format rather than the file extension, so a PNG saved under
                // a .jpg name would fail.
                Assert.Equal(ImageFormat.Jpeg.Guid, saved.RawFormat.Guid);
                Assert.Equal(new Size(width, height), saved.Size);
            }
        }

        [Fact]
        public void ReducesToAGivenWidthAndHeight()
        {
            ImageUtil util = new ImageUtil(DrawPng(400, 200));
            // The 2:1 source comes out at exactly 40x30, so this overload does not keep the ratio.
            using (Image reduced = util.GetReducedImage(40, 30))
            {
                Assert.Equal(new Size(40, 30), reduced.Size);
            }
            util.SaveReducedImage(40, 30, Path.Combine(dir, "small.png"));
            // small.png was requested, but the file is expected at small.jpg and encoded as JPEG.
            AssertJpeg(Path.Combine(dir, "small.jpg"), 40, 30);
        }

        [Fact]
        public void ReducesByAPercentKeepingTheRatio()
        {
            using (FileStream stream = File.OpenRead(DrawPng(400, 200)))
            {
                ImageUtil util = new ImageUtil(stream);
                using (Image reduced = util.GetReducedImage(0.5))
                {
                    // Half of 400x200 gives 200x100.
                    Assert.Equal(new Size(200, 100), reduced.Size);
                }
                util.SaveReducedImage(0.25, Path.Combine(dir, "quarter.bmp"));
                // A quarter of 400x200 gives 100x50, and the file lands at quarter.jpg although
                // quarter.bmp was requested.
                AssertJpeg(Path.Combine(dir, "quarter.jpg"), 100, 50);
            }
        }

        [Fact]
        public void CompressGivesTheWidthToTheLongerSide()
        {
            // Compress(200) sets the longer side to 200 and scales the other: 1000x500 becomes
            // 200x100, and 500x1000 becomes 100x200.
            using (Bitmap landscape = new ImageUtil(DrawPng(1000, 500)).Compress(200))
            using (Bitmap portrait = new ImageUtil(DrawPng(500, 1000)).Compress(200))
            {
                Assert.Equal(new Size(200, 100), landscape.Size);
                Assert.Equal(new Size(100, 200), portrait.Size);
            }
        }

        [Fact]
        public void GetCodecInfoFindsTheEncoderByMimeType()
        {
            Assert.Equal(ImageFormat.Jpeg.Guid, ImageUtil.GetCodecInfo("image/jpeg").FormatID);
            // An unmatched MIME type yields null rather than an exception.
            Assert.Null(ImageUtil.GetCodecInfo("image/unknown"));
        }
    }
}
