using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Markers.View.Charting
{
    /// <summary>
    /// Prints a chart group on one page, scaled to the printable area with its aspect ratio kept,
    /// or shows that page (A4 landscape) in a preview window from which it can be printed too.
    /// </summary>
    public class PrintHelper
    {
        private const string DocumentTitle = "Markers";

        /// <summary>
        /// A4 landscape in device-independent pixels, the page of the preview.
        /// </summary>
        private const double PreviewPageWidth = 96 * 297 / 25.4;
        private const double PreviewPageHeight = 96 * 210 / 25.4;

        private const double PageMargin = 48;

        private readonly FrameworkElement chart;

        public PrintHelper(FrameworkElement chart)
        {
            this.chart = chart;
        }

        /// <summary>
        /// Asks for the printer and prints the chart; nothing happens when the dialog is cancelled.
        /// </summary>
        public void Print()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                FixedDocument document = CreateDocument(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
                dialog.PrintDocument(document.DocumentPaginator, DocumentTitle);
            }
        }

        /// <summary>
        /// Shows the page as it will be printed; the viewer's print button prints it.
        /// </summary>
        public void ShowPrintPreView()
        {
            var viewer = new DocumentViewer { Document = CreateDocument(PreviewPageWidth, PreviewPageHeight) };
            var window = new Window
            {
                Title = DocumentTitle,
                Content = viewer,
                Width = 900,
                Height = 700,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current != null ? Application.Current.MainWindow : null
            };
            window.ShowDialog();
        }

        private FixedDocument CreateDocument(double pageWidth, double pageHeight)
        {
            double areaWidth = Math.Max(1, pageWidth - 2 * PageMargin);
            double areaHeight = Math.Max(1, pageHeight - 2 * PageMargin);
            double scale = Math.Min(areaWidth / Math.Max(1, chart.ActualWidth), areaHeight / Math.Max(1, chart.ActualHeight));
            int width = Math.Max(1, (int)(chart.ActualWidth * scale));
            int height = Math.Max(1, (int)(chart.ActualHeight * scale));

            var image = new Image { Source = Snapshot(chart, width, height), Width = width, Height = height };
            FixedPage.SetLeft(image, PageMargin);
            FixedPage.SetTop(image, PageMargin);

            var page = new FixedPage { Width = pageWidth, Height = pageHeight };
            page.Children.Add(image);

            var content = new PageContent();
            ((System.Windows.Markup.IAddChild)content).AddChild(page);

            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new Size(pageWidth, pageHeight);
            document.Pages.Add(content);
            return document;
        }

        /// <summary>
        /// Draws the element, stretched to the given size, on white into a bitmap.
        /// </summary>
        internal static BitmapSource Snapshot(FrameworkElement element, int width, int height)
        {
            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                var area = new Rect(0, 0, width, height);
                context.DrawRectangle(Brushes.White, null, area);
                context.DrawRectangle(new VisualBrush(element) { Stretch = Stretch.Fill }, null, area);
            }
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
