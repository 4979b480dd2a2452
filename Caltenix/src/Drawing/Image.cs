/*
 * Builds bitmaps from hex colour strings and writes JPEG thumbnails with System.Drawing.
 * BuildBitmap paints one pixel per string, row by row. The path-based MakeThumbnail loads a file
 * and checks whether it exceeds Size. If it does, it passes the image to the mode-based overload,
 * which works out the target size and source rectangle, draws, saves as JPEG and disposes the
 * image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Caltenix.Drawing
{
    public class Image
    {
        /// <param name="Width">宽度，同时也是一行的数据量</param>
        /// <param name="Height">高度</param>
        /// <param name="ColorData">颜色集合(0~9,a~Z)</param>
        public static System.Drawing.Bitmap BuildBitmap(int Width, int Height, string[] ColorData)
        {
            Bitmap map = new Bitmap(Width, Height);
            Color color;
            int IdealWidth = Width;
            // Rows come from integer division, so a partial last row is dropped: Width 3 with 7
            // strings gives 2 rows. The row count must not exceed Height, or SetPixel throws.
            int IdealHeight = ColorData.Length / IdealWidth;
            int i = 0;
            int pixelCount = IdealWidth * IdealHeight;
            for (int h = 0; h < IdealHeight; h++)
            {
                for(int w=0;w<IdealWidth && i<pixelCount;w++)
                {
                    if (!string.IsNullOrEmpty(ColorData[i]))
                    {
                        // Entries are HTML hex colours without the '#', such as "ff0000"; null or
                        // empty entries become white.
                        color = ColorTranslator.FromHtml("#" + ColorData[i]);
                    }
                    else
                    {
                        color = ColorTranslator.FromHtml("#ffffff");
                    }
                    ++i;
                    map.SetPixel(w, h, color);
                }
            }
            return map;
        }

        /// <summary>
        /// 生成缩略图
        /// </summary>
        /// <param name="originalImagePath">源图路径（物理路径）</param>
        /// <param name="thumbnailPath">缩略图路径（物理路径）</param>
        /// <param name="Size">边框大小（自动控制等比例）</param>
        public static void MakeThumbnail(string originalImagePath, string thumbnailPath, int Size)
        {
            System.Drawing.Image originalImage = System.Drawing.Image.FromFile(originalImagePath);
            // Landscape images are fitted by width and portrait or square ones by height: 800×600
            // with Size 200 becomes 200×150.
            if (originalImage.Width > originalImage.Height)
            {
                if (originalImage.Width > Size)
                {
                    Image.MakeThumbnail(originalImage, thumbnailPath, Size, Size, "W");
                }
                else
                {
                    // An image already within Size is re-saved through Image.Save without a
                    // format, so only scaled output is forced to JPEG.
                    originalImage.Save(thumbnailPath);
                    originalImage.Dispose();
                }
            }
            else
            {
                if (originalImage.Height > Size)
                {
                    Image.MakeThumbnail(originalImage, thumbnailPath, Size, Size, "H");
                }
                else
                {
                    originalImage.Save(thumbnailPath);
                    originalImage.Dispose();
                }
            }
        }

        /// <summary>
        /// 生成缩略图
        /// </summary>
        /// <param name="originalImage">源图</param>
        /// <param name="thumbnailPath">缩略图路径（物理路径）</param>
        /// <param name="width">缩略图宽度</param>
        /// <param name="height">缩略图高度</param>
        /// <param name="mode">生成缩略图的方式</param>
        public static void MakeThumbnail(System.Drawing.Image originalImage, string thumbnailPath, int width, int height, string mode)
        {
            int towidth = width;
            int toheight = height;

            int x = 0;
            int y = 0;
            int ow = originalImage.Width;
            int oh = originalImage.Height;

            // Mode is case-insensitive. "hw" stretches to width×height, while "w" and "h" fix one
            // side and derive the other from the aspect ratio. "cut" crops the centre to the
            // target ratio before scaling, and any other value acts like "hw".
            switch (mode.ToLower())
            {
                case "hw":
                    break;
                case "w":
                    // Integer math truncates: 800×600 at width 200 gives 600*200/800 = 150.
                    toheight = originalImage.Height * width / originalImage.Width;
                    break;
                case "h":
                    towidth = originalImage.Width * height / originalImage.Height;
                    break;
                case "cut":
                    // A relatively wider source keeps its full height and trims the sides: 800×600
                    // into 200×200 gives ow = 600 and x = 100, which is the centre square.
                    if ((double)originalImage.Width / (double)originalImage.Height > (double)towidth / (double)toheight)
                    {
                        oh = originalImage.Height;
                        ow = originalImage.Height * towidth / toheight;
                        y = 0;
                        x = (originalImage.Width - ow) / 2;
                    }
                    else
                    {
                        ow = originalImage.Width;
                        // A relatively taller source keeps its full width and trims top and
                        // bottom: 600×800 into 200×200 gives oh = 600 and y = 100.
                        oh = originalImage.Width * height / towidth;
                        x = 0;
                        y = (originalImage.Height - oh) / 2;
                    }
                    break;
                default:
                    break;
            }

            System.Drawing.Image bitmap = new Bitmap(towidth, toheight);
            Graphics g = Graphics.FromImage(bitmap);
            g.InterpolationMode = InterpolationMode.High;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.Clear(Color.Transparent);
            g.DrawImage(originalImage, new Rectangle(0, 0, towidth, toheight), new Rectangle(x, y, ow, oh), GraphicsUnit.Pixel);
            try
            {
                //以jpg格式保存缩略图
                bitmap.Save(thumbnailPath, ImageFormat.Jpeg);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The image passed in is disposed here, also on failure, so callers must not use
                // it afterwards; the path-based overload relies on this instead of disposing it
                // itself.
                originalImage.Dispose();
                bitmap.Dispose();
                g.Dispose();
            }
        }//End
    }
}
