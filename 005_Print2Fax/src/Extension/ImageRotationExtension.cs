using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Media.Imaging;

namespace Print2Fax.Extension
{
    public static class ImageRotationExtension
    {
        /// <summary>
        /// The image turned clockwise by angle degrees (a multiple of 90); 0 gives it back as is.
        /// </summary>
        public static RadBitmap RotateImage(RadBitmap image, double angle)
        {
            if (image == null || angle % 360 == 0)
            {
                return image;
            }

            return new RadBitmap(new TransformedBitmap(image.Bitmap, new RotateTransform(angle)));
        }
    }
}
