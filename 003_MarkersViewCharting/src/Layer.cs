/*
 * WPF Image that displays GDI+ drawing. Callers draw into a premultiplied ARGB Bitmap through
 * Graphics, then Write copies its pixels into a WriteableBitmap used as the image Source. Sizes
 * are scaled by the bitmap's resolution divided by 96. Suspend frees the bitmap and blocks Resize,
 * Clear and Write until Restore sets it up again at the given size.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brushes = System.Drawing.Brushes;
using Image = System.Windows.Controls.Image;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Rectangle = System.Drawing.Rectangle;
using SmoothingMode = System.Drawing.Drawing2D.SmoothingMode;

namespace Markers.View.Charting
{
    public class Layer : Image
    {
        #region Fields

        protected WriteableBitmap writeableBitmap;
        protected Rectangle bitmapRectangle;
        protected internal Bitmap bitmap;
        protected Int32Rect bitmapInt32Rectangle;
        protected bool isSuspended;

        [DllImport("gdi32")]
        static extern bool DeleteObject(IntPtr hObject);

        #endregion

        #region Properties
        /// <summary>
        /// Each access creates a new Graphics object tuned for speed over quality, which the caller
        /// then owns; after Suspend it returns null.
        /// </summary>
        public Graphics Graphics
        {
            get
            {
                if(bitmap != null)
                {
                    Graphics g = Graphics.FromImage(bitmap);
                    g.SmoothingMode = SmoothingMode.HighSpeed;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                    return g;
                }
                return null;
            }
        }

        public float ScaleTransform
        {
            get { return scaleTransform; }
        }

        /// <summary>
        /// Bitmap resolution divided by 96, recomputed on every RecreateBitmap; 144 dpi gives 1.5.
        /// </summary>
        private float scaleTransform = 1.0f;

        #endregion


        public Layer()
        {
            this.CacheMode = new BitmapCache() as CacheMode;
            // Before layout, ActualWidth and ActualHeight are normally 0, so this yields a 1×1
            // bitmap until Resize is called.
            RecreateBitmap((int)ActualWidth,(int)ActualHeight);
        }

        public void Resize(int width, int height)
        {
            if (!isSuspended)
            {
                // With a scale of 1.5, Resize(200, 100) allocates a 300×150 bitmap. The scale used
                // is the one from the previous bitmap.
                RecreateBitmap((int) (width * scaleTransform), (int) (height * scaleTransform));
            }
        }

        protected void RecreateBitmap(int width, int height)
        {
            // Clamped because a Bitmap cannot be created with a zero or negative size.
            if (width < 1) width = 1;
            if (height < 1) height = 1;

            bitmapRectangle.Height = height;
            bitmapRectangle.Width = width;
            bitmapInt32Rectangle.Width = width;
            bitmapInt32Rectangle.Height = height;
            if (bitmap != null)
            {
                ClearMemory();
            }
            // Format32bppPArgb and Pbgra32 share the same premultiplied byte layout, so Write can
            // copy raw rows without conversion.
            bitmap = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
            scaleTransform = (bitmap.HorizontalResolution / 96.0f);
            writeableBitmap = new WriteableBitmap(bitmap.Width, bitmap.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution, System.Windows.Media.PixelFormats.Pbgra32, null);
            Source = writeableBitmap;
        }

        public void Clear(Graphics g, System.Drawing.Color bgColor)
        {
            if (!isSuspended)
            {
                g.Clear(bgColor);
            }
        }

        public void Write()
        {
            if (!isSuspended)
            {

                // Copies the whole bitmap in one call, with a buffer of stride times height; for
                // example, 400-byte rows × 150 rows = 60000 bytes for a 100×150 image.
                BitmapData bitmapData = bitmap.LockBits(bitmapRectangle, ImageLockMode.ReadOnly, bitmap.PixelFormat);
                writeableBitmap.WritePixels(bitmapInt32Rectangle, bitmapData.Scan0,
                                            bitmapData.Stride * bitmap.Height, bitmapData.Stride);
                bitmap.UnlockBits(bitmapData);
            }
        }

        internal protected void Suspend()
        {
            if (bitmap != null)
            {
                ClearMemory();
                isSuspended = true;
            }
        }


        private void ClearMemory()
        {
            DeleteBitmap();
            bitmap = null;
            writeableBitmap = null;
            // Source is left pointing at the previous WriteableBitmap, now frozen, rather than
            // being cleared.
            Source.Freeze();
        }

        internal protected void Restore(int width, int height)
        {
            // The flag must be cleared first, because Resize does nothing while suspended.
            isSuspended = false;
            this.Resize(width, height);
        }

        void DeleteBitmap()
        {
            bitmap.Dispose();
        }
    }
}
