using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace PRIROLOR.Platform.Presentation
{
    /// <summary>
    /// Screen capture: the colour depth of the primary screen and a copy of its contents.
    /// </summary>
    public class Capture : IDisposable
    {
        private Bitmap m_bitmap;

        /// <summary>
        /// The number of bits of red, green and blue of the primary screen.
        /// </summary>
        public int[] NbrColourBits
        {
            get
            {
                switch (Screen.PrimaryScreen.BitsPerPixel)
                {
                    case 15:
                        return new int[] { 5, 5, 5 };
                    case 16:
                        return new int[] { 5, 6, 5 };
                    case 8:
                        return new int[] { 3, 3, 2 };
                    default:
                        return new int[] { 8, 8, 8 };
                }
            }
        }

        /// <summary>
        /// The last screen copy made by <see cref="DoCapture"/> ('null' before the first).
        /// </summary>
        public Bitmap Image
        {
            get { return m_bitmap; }
        }

        /// <summary>
        /// Copies the contents of the primary screen into <see cref="Image"/>.
        /// </summary>
        public void DoCapture()
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }
            if (m_bitmap != null)
            {
                m_bitmap.Dispose();
            }
            m_bitmap = bitmap;
        }

        public void Dispose()
        {
            if (m_bitmap != null)
            {
                m_bitmap.Dispose();
                m_bitmap = null;
            }
        }
    }
}
