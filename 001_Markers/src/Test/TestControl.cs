/*
 * Draws a test chart scene with GDI+ into an offscreen System.Drawing bitmap and copies its pixels
 * into a WPF WriteableBitmap that a host can show. RecreateBitmap must run before Draw, because it
 * creates both bitmaps and the rectangles used for the copy. Each Draw rebuilds the random lines
 * and the candle grid around the mouse position that the host stores in the public fields. It then
 * paints over a white background, locks the GDI+ bitmap and writes its bytes into WritableBitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;
using System.Windows.Media.Imaging;

namespace Markers.Test
{
    /// <summary>
    /// Test control for bitmap drawing tests
    /// </summary>
    public class TestControl : Control
    {
        /// <summary>
        /// Shared by all instances; it supplies the vertical jitter of the generated lines.
        /// </summary>
        private static readonly Random random = new Random();
        private Bitmap bitmap;
        private PointF centerPos;
        private readonly List<PointF> candlesPos = new List<PointF>();
        /// <summary>
        /// Set by the hosting window; Draw uses them for the crosshair and to shift the lines and
        /// the candle grid.
        /// </summary>
        public int LastMousePositionX;
        public int LastMousePositionY;
        public WriteableBitmap WritableBitmap;

        private int bitmapWidth;
        private int bitmapHeight;

        Rectangle bitmapRectangle;
        Int32Rect bitmapInt32Rectangle;


        /// <summary>
        /// Holds a GDI+ pen, not a WPF one; it defaults to Pens.Black and draws the text box
        /// borders and the random lines.
        /// </summary>
        public static readonly DependencyProperty PenProperty = DependencyProperty.Register ("Pen", typeof(Pen), typeof(TestControl),
        new UIPropertyMetadata(Pens.Black));

        public Pen Pen
        {
            get { return (Pen) GetValue(PenProperty); }
            set { SetValue(PenProperty, value); }
        }

        public void RecreateBitmap(int width, int height)
        {
            this.bitmapWidth = width;
            this.bitmapHeight = height;

            bitmapRectangle = new Rectangle(0, 0, bitmapWidth, bitmapHeight);
            bitmapInt32Rectangle = new Int32Rect(0, 0, bitmapWidth, bitmapHeight);

            // The GDI+ premultiplied ARGB format and WPF's Pbgra32 use the same 32-bit
            // premultiplied layout, so Draw can copy the locked bytes without conversion.
            bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            WritableBitmap = new WriteableBitmap(bitmap.Width, bitmap.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution, System.Windows.Media.PixelFormats.Pbgra32, null);
        }

        public void Draw()
        {
            centerPos = new PointF(LastMousePositionX, LastMousePositionY);
            GenerateLines(200, 200);
            CalculateCandlePos(70, 70);
            
            System.Drawing.Imaging.BitmapData bitmap1;

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;


                g.Clear(System.Drawing.Color.White);
                DrawCandles(g);
                
                // Draws 39 yellow text boxes along a diagonal, each 20 pixels further right and
                // down, from (20,20) to (780,780); boxes past the bitmap edge are clipped.
                for (int i = 1; i < 40; i++)
                {

                    string text = "Próba";
                    Font font = new System.Drawing.Font("Verdana", 20,System.Drawing.GraphicsUnit.Pixel);
                    SizeF size = g.MeasureString(text, font);

                    g.FillRectangle(Brushes.Yellow, new RectangleF(new PointF(i * 20, i * 20), size));
                    g.DrawRectangle(Pen, i * 20, i*20, size.Width, size.Height);
                    g.DrawString(text, font, Brushes.Red,i * 20, i*20);
                }

                
                foreach (var item in lines)
                {
                    g.DrawLines(Pen, item);
                }

                g.DrawLine(new Pen(Brushes.Blue, 2), LastMousePositionX, 0, LastMousePositionX, bitmapHeight);
                g.DrawLine(new Pen(Brushes.Blue, 2), 0, LastMousePositionY, bitmapWidth, LastMousePositionY);
            }

            // The lock covers the whole bitmap because WritePixels reads Stride times height bytes
            // from Scan0; unlocking only after the copy keeps that pointer valid.
            bitmap1 = bitmap.LockBits(bitmapRectangle, System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);

            WritableBitmap.WritePixels(bitmapInt32Rectangle, bitmap1.Scan0, bitmap1.Stride * bitmapHeight, bitmap1.Stride);
            bitmap.UnlockBits(bitmap1);
        }

        private List<Point[]> lines;
        private void GenerateLines(int linesCount, int segmentsCount)
        {
            lines = new List<Point[]>();
                for (var i = 0; i < linesCount; i++)
                {
                    Point[] points = new Point[segmentsCount];

                    for (int j = 0; j < segmentsCount; j++) 
                    {
                        points[j] = new Point((int)(LastMousePositionX - bitmapWidth / 2 + j * bitmapWidth / (float)segmentsCount), (int)(i * bitmapHeight / (double)linesCount + random.NextDouble() * bitmapHeight / linesCount));
                    }

                    lines.Add(points);
                }
        }

        /// <summary>
        /// Each column holds 70 candles, so index parity equals row parity: even rows are green and
        /// odd rows are red.
        /// </summary>
        private void DrawCandles(Graphics g)
        {
            for (int i = 0; i < candlesPos.Count; i++)
            {
                Brush brush;
                if (i % 2 == 0)
                {
                    brush = Brushes.Green;
                }
                else
                {
                    brush = Brushes.Red;
                }
                DrawCandle(g, candlesPos[i], brush);
            }
        }

        private void DrawCandle(Graphics g, PointF p, Brush brush)
        {
            // The body is 6 wide and 20 tall, centered on the point, with 10-pixel wicks above and
            // below.
            RectangleF r = new RectangleF(p.X - 3, p.Y - 10, 6, 20);
            g.FillRectangle(brush, r);
            Pen pen = new Pen(Brushes.Black);
            g.DrawRectangle(pen, r.Left, r.Top, r.Width, r.Height);

            g.DrawLine(pen, p.X, r.Top, p.X, r.Top - 10);
            g.DrawLine(pen, p.X, r.Bottom, p.X, r.Bottom + 10);
        }
        /// <summary>
        /// Lays out col × row points shifted by the distance from the bitmap center to centerPos;
        /// while either size is zero it returns and keeps the old points. The cell size uses
        /// integer division, e.g. 710 / 71 = 10, so with the mouse at x 355, column 0 of an even
        /// row gets x = 10 - 2.5 = 7.5, and odd rows move a quarter column right instead.
        /// </summary>
        private void CalculateCandlePos(int col, int row)
        {
            if (bitmapWidth == 0 || bitmapHeight == 0)
            {
                return;
            }

            candlesPos.Clear();

            float colWidth = bitmapWidth / (col + 1);
            float rowHeight = bitmapHeight / (row + 1);

            float centerLeft = centerPos.X - bitmapWidth / 2;
            float centerTop = centerPos.Y - bitmapHeight / 2;

            for (int i = 0; i < col; i++)
            {
                for (int k = 0; k < row; k++)
                {
                    float x = colWidth + colWidth * i + centerLeft;
                    if (k % 2 != 0)
                    {
                        x += colWidth / 4;
                    }
                    else
                    {
                        x -= colWidth / 4;
                    }
                    float y = rowHeight + rowHeight * k + centerTop;
                    PointF p = new PointF(x, y);
                    candlesPos.Add(p);
                }
            }

        }
    }
}
