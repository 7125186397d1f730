/*
 * Hosts a TestControl created in code, keeps its bitmap the size of the image element, and redraws
 * it on resize, on mouse moves and when the button changes the pen.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Markers.Test
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow
    {
        private int actualColorIndex;
        private TestControl testControl;

        public TestControl TestControl
        {
            get { return testControl; }
            set
            {
                testControl = value;
            }
        }
        
        
        public TestWindow()
        {
            InitializeComponent();

            TestControl = new TestControl();
            DataContext = this;
        }

        private void image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A resize creates a new WriteableBitmap, so the image source has to be set again
            // before drawing.
            testControl.RecreateBitmap((int)e.NewSize.Width, (int)e.NewSize.Height);

            image.Source = testControl.WritableBitmap;
            testControl.Draw();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Walks the public static Pens properties through reflection and wraps the index with
            // modulo; the first click selects index 1.
            PropertyInfo[] pens = typeof(Pens).GetProperties(BindingFlags.Public | BindingFlags.Static);

            actualColorIndex = (actualColorIndex + 1) % pens.Length;

            testControl.Pen = (Pen)pens[actualColorIndex].GetValue(null, null);

            testControl.Draw();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // The position is taken relative to the image so it matches the bitmap's pixel
            // coordinates, then cut to whole pixels.
            var pos = e.GetPosition(image);

            testControl.LastMousePositionX = (int)pos.X;
            testControl.LastMousePositionY = (int)pos.Y;

            

            testControl.Draw();
        }
    }
}
