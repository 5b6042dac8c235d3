using System.Drawing;
using System.Windows.Forms;

namespace BelveLio.utils
{
    public class GraphicUtils
    {
        /// <summary>
        /// The caller must dispose the returned bitmap. section is given in source pixels.
        /// </summary>
        static public Bitmap Copy(Bitmap srcBitmap, Rectangle section)
        {
            // Create the new bitmap and associated graphics object
            Bitmap bmp = new Bitmap(section.Width, section.Height);
            Graphics g = Graphics.FromImage(bmp);

            // Draw the specified section of the source bitmap to the new one
            g.DrawImage(srcBitmap, 0, 0, section, GraphicsUnit.Pixel);

            // Clean up
            g.Dispose();

            // Return the bitmap
            return bmp;
        }

        /// <summary>
        /// srcBitmap must not be the image already shown, because the old image is disposed before
        /// the new one is set.
        /// </summary>
        static public void SetImage(ref PictureBox ctrl, Bitmap srcBitmap)
        {
            if (ctrl.Image != null)
                ctrl.Image.Dispose();

            ctrl.Image = srcBitmap;
        }
    }
}
