/*
 * Loads one image from a file path or a stream into Source, then makes scaled copies of it, either
 * returned to the caller or saved as JPEG. The size comes from an absolute width and height or
 * from a fraction of the source size. Compress instead takes a target length for the longer side
 * and sets the other side in proportion. The thumbnail methods scale through GetThumbnailImage
 * with a callback that never aborts, while Compress draws onto a new bitmap with high-quality
 * interpolation. GetCodecInfo looks up an installed encoder by MIME type; the other methods do not
 * call it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace CommUtility.Utils.FileUtils
{
    public class ImageUtil
    {
        public Image Source { get; set; }
        //ImageFileName当前文件的存放地址
        public ImageUtil(string ImageFileName)
        {
            //以文件地址创建原图对象
            Source = Image.FromFile(ImageFileName);
        }
        public ImageUtil(Stream stream)
        {
            Source = Image.FromStream(stream);
        }
        /// <summary>
        /// 图片缩放回调函数
        /// </summary>
        /// <returns></returns>
        public bool ThumbnailCallback()
        {
            // GetThumbnailImage requires this delegate, and returning false tells it never to stop
            // early.
            return false;
        }

        /// <summary>
        /// GetReducedImage方法一：通过绝对宽高获取缩小后的图片
        /// </summary>
        /// <param name="width">绝对宽度</param>
        /// <param name="height">绝对高度</param>
        /// <returns>图片</returns>
        public Image GetReducedImage(int width, int height)
        {
            //创建GetThumbnailImageAbort的委托
            Image.GetThumbnailImageAbort callback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
            // Returns a new image and leaves Source unchanged.
            return Source.GetThumbnailImage(width, height, callback, IntPtr.Zero);
        }

        /// <summary>
        /// SaveReducedImage方法一：按绝对宽高缩小图片后保存
        /// </summary>
        /// <param name="width">绝对宽度</param>
        /// <param name="height">绝对高度</param>
        /// <param name="targetFilePath"></param>
        public void SaveReducedImage(int width, int height,string targetFilePath)
        {
            //targetFilePath为此文件指定新的保存路径
            targetFilePath = targetFilePath.Substring(0, targetFilePath.LastIndexOf(".")) + ".jpg";
            //创建GetThumbnailImageAbort的委托
            Image.GetThumbnailImageAbort callback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
            // The extension was replaced with .jpg above, so a.png is saved as a.jpg. A path with
            // no dot makes LastIndexOf return -1, and Substring then throws.
            Image newImage = Source.GetThumbnailImage(width, height, callback, IntPtr.Zero);
            newImage.Save(targetFilePath, ImageFormat.Jpeg);
            // The thumbnail is disposed once saved, while Source stays loaded for further calls.
            newImage.Dispose();
        }
      
        /// <summary>
        /// GetReducedImage方法二：通过百分比获取缩小后的图片，取百分比图片的宽高
        /// </summary>
        /// <param name="percent">百分比</param>
        /// <returns>图片</returns>
        public Image GetReducedImage(double percent)
        {
            int newWidth = 0;
            int newHeight = 0;
            Image.GetThumbnailImageAbort callback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
            // percent is a fraction: 0.5 on an 800x600 source gives 400x300. Convert.ToInt32
            // rounds halves to even, so 0.5 on a width of 101 gives 50.
            newWidth = Convert.ToInt32(Source.Width * percent);
            newHeight = Convert.ToInt32(Source.Height * percent);
            return Source.GetThumbnailImage(newWidth, newHeight, callback, IntPtr.Zero);
        }
      
        /// <summary>
        /// SaveReducedImage方法二：通过百分比获取缩小后的图片，取百分比图片的宽高
        /// </summary>
        /// <param name="percent">百分比</param>
        /// <param name="targetFilePath"></param>
        public void SaveReducedImage(double percent,string targetFilePath)
        {
            //targetFilePath为此文件指定新的保存路径
            targetFilePath = targetFilePath.Substring(0, targetFilePath.LastIndexOf(".")) + ".jpg";
            //newWidth为新图片宽度，newHeight为新图片高度
            int newWidth = 0;
            int newHeight = 0;
            Image.GetThumbnailImageAbort callback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
            newWidth = Convert.ToInt32(Source.Width * percent);
            newHeight = Convert.ToInt32(Source.Height * percent);
            // Uses the same sizing as the percent overload of GetReducedImage, then saves to the
            // path renamed above.
            Image newImage = Source.GetThumbnailImage(newWidth, newHeight, callback, IntPtr.Zero);
            newImage.Save(targetFilePath, ImageFormat.Jpeg);
            newImage.Dispose();
        }

        /// <summary>
        /// 不改变图片像素压缩图片
        /// </summary>
        /// <param name="width"></param>
        /// <returns></returns>
        public Bitmap Compress(int width)
        {
            //定义新图片的大小
            var sourceWidth = Source.Width;
            var sourceHeight = Source.Height;
            var destWidth = width;//改变的宽度
            // The given size goes to the longer side and the other side follows with a floored
            // proportion, so 1000x500 at 200 becomes 200x100 and 500x1000 becomes 100x200.
            var destHeight = width;
            // A square or wider source gets the given width; a taller source gets the given
            // height.
            if (sourceWidth >= sourceHeight)
            {
                destHeight = (int)Math.Floor(Convert.ToDouble(sourceHeight) * (Convert.ToDouble(destWidth) / Convert.ToDouble(sourceWidth)));
            }
            else
            {
                destWidth = (int)Math.Floor(Convert.ToDouble(sourceWidth) * (Convert.ToDouble(destHeight) / Convert.ToDouble(sourceHeight)));
            }
            // Bitmap(width, height) is 32-bit ARGB, so clearing to Transparent keeps transparency
            // wherever the drawn image has alpha.
            var bit = new Bitmap(destWidth, destHeight);
            var g = Graphics.FromImage(bit);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.Clear(Color.Transparent);
            // Drawing the whole source rectangle into the destination rectangle does the scaling.
            // A width larger than the source enlarges the image.
            g.DrawImage(Source, new Rectangle(0, 0, destWidth, destHeight), new Rectangle(0, 0, sourceWidth, sourceHeight), GraphicsUnit.Pixel);
            // Only the Graphics is disposed here; the caller owns the returned Bitmap.
            g.Dispose();

            return bit;
        }

        public static ImageCodecInfo GetCodecInfo(string mimeType)
        {
            foreach (var info in ImageCodecInfo.GetImageEncoders())
            {
                // Matches the MIME type exactly and case-sensitively, for example image/jpeg. When
                // nothing matches, the method returns null.
                if (info.MimeType == mimeType)
                    return info;
            }
            return null;
        }
    }
}
