using System.Drawing;
using System.Drawing.Imaging;
using Prinotix.Sweep.Resources;

namespace Prinotix.Sweep.Drawing
{
    public static class ImageUtils
    {
        /// <summary>Inverts the colours of the bitmap in place; null is ignored.</summary>
        public static void Invert(Bitmap bitmap)
        {
            Images.Invert(bitmap);
        }

        /// <summary>Returns a copy of the image drawn at the given opacity (0 to 1); null gives null.</summary>
        public static Image ChangeOpacity(Image image, float opacity)
        {
            if (image == null)
                return null;

            var result = new Bitmap(image.Width, image.Height);
            using (Graphics g = Graphics.FromImage(result))
            using (var attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(new ColorMatrix { Matrix33 = opacity });
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }

            return result;
        }
    }
}
