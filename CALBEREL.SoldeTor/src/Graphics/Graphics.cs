/*
 * Base for platform graphics services, reached through the settable static Instance; subclasses
 * measure text and pictures, resize pictures, and can use GetResizeDimensions to size the output.
 */
using System.IO;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.Graphics
{
    public abstract class Graphics : IGraphics
    {
        public static IGraphics Instance { get; set; }
        public abstract Size GetPictureSize(Stream stream);
        public abstract double MeasureTextHeight(string text, double width, double fontSize);
        public abstract Stream ResizePicture(Stream stream, int maxSize = 1280, int quality = 80);

        /// <summary>
        /// Scales the longer side down to maxSize, keeping the aspect ratio and truncating the
        /// other side; e.g. 4000x3000 with 1280 gives 1280x960.
        /// </summary>
        protected void GetResizeDimensions(int width, int height, int maxSize, out int dstWidth, out int dstHeight)
        {
            dstWidth = 0;
            dstHeight = 0;

            if ((width > maxSize) || (height > maxSize))
            {
                if (width < height)
                {
                    dstHeight = maxSize;
                    dstWidth = (int)(maxSize * (float)width / height);
                }
                else
                {
                    dstWidth = maxSize;
                    dstHeight = (int)(maxSize * (float)height / width);
                }
            }
            else
            {
                // Pictures within maxSize on both sides keep their size; nothing is enlarged.
                dstWidth = width;
                dstHeight = height;
            }
        }
    }
}
