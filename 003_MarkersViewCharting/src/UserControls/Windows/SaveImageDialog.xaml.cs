/*
 * Saves a picture of a chart group to a file, with a chosen path, image format and pixel size. The
 * constructor fills the fields either from the kept values in DefaultSettings or from the chart's
 * current size and a default file under My Pictures. While the aspect check box is on, the width
 * and height boxes keep each other at the chart's height-to-width ratio. The format and the path
 * extension are kept matching. Save_Click writes the snapshot with the format's encoder and stores
 * the choices only after the write succeeds.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Markers.View.Charting.UserControls.Windows
{
    /// <summary>
    /// Saves a picture of a chart group to a file, in the chosen format and size. With "keep
    /// settings" the file, size and format are remembered in DefaultSettings for the next time.
    /// </summary>
    public partial class SaveImageDialog : Window
    {
        private static readonly string[] Extensions = { ".png", ".jpg", ".bmp", ".gif" };

        private readonly FrameworkElement chart;

        /// <summary>
        /// Height over width of the chart, kept when the aspect ratio is fixed.
        /// </summary>
        private readonly double ratio;

        private bool updatingSize;

        public SaveImageDialog(ChartGroup chart)
        {
            InitializeComponent();
            this.chart = chart;
            // A chart with no width yet gives a ratio of 1, which avoids dividing by zero. For
            // example, an 800 by 600 chart gives 0.75.
            ratio = chart.ActualWidth > 0 ? chart.ActualHeight / chart.ActualWidth : 1;
            extensionCombo.ItemsSource = Extensions;

            DefaultSettings settings = DefaultSettings.Instance;
            keepSettingsCheck.IsChecked = settings.KeepSettings;
            // Kept values are used only when both saved sizes are positive. Otherwise the defaults
            // below apply, even though the check box shows the kept flag.
            if (settings.KeepSettings && settings.ImageWidth > 0 && settings.ImageHeight > 0)
            {
                pathBox.Text = settings.ImagePath;
                // A saved extension that is not in the list falls back to .png. Selecting the
                // format after the path is set lets the selection handler give that path the
                // extension.
                extensionCombo.SelectedItem = Array.IndexOf(Extensions, settings.ImageExtension) >= 0 ? settings.ImageExtension : Extensions[0];
                aspectRatioCheck.IsChecked = settings.IsAspectRatioFixed;
                SetSize(settings.ImageWidth, settings.ImageHeight);
            }
            else
            {
                pathBox.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "chart.png");
                extensionCombo.SelectedItem = Extensions[0];
                aspectRatioCheck.IsChecked = true;
                SetSize((int)chart.ActualWidth, (int)chart.ActualHeight);
            }
        }

        private string Extension
        {
            get { return (extensionCombo.SelectedItem as string) ?? Extensions[0]; }
        }

        private void SetSize(int width, int height)
        {
            // The flag turns off both TextChanged handlers while the boxes are written here.
            // Without it, writing one box would recompute the other and call SetSize again without
            // end.
            updatingSize = true;
            widthBox.Text = width.ToString(CultureInfo.CurrentCulture);
            heightBox.Text = height.ToString(CultureInfo.CurrentCulture);
            updatingSize = false;
        }

        private static int ReadSize(TextBox box)
        {
            int value;
            // Text that is not a whole number reads as 0, which Save_Click rejects.
            return int.TryParse(box.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value) ? value : 0;
        }

        private void WidthBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (updatingSize || aspectRatioCheck == null || aspectRatioCheck.IsChecked != true)
            {
                return;
            }
            int width = ReadSize(widthBox);
            // With a ratio of 0.75, typing 1000 for the width sets the height to 750.
            SetSize(width, (int)Math.Round(width * ratio));
        }

        private void HeightBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (updatingSize || aspectRatioCheck == null || aspectRatioCheck.IsChecked != true)
            {
                return;
            }
            int height = ReadSize(heightBox);
            // With a ratio of 0.75, a height of 300 gives a width of 400. A ratio of 0 makes the
            // width equal to the height.
            SetSize(ratio > 0 ? (int)Math.Round(height / ratio) : height, height);
        }

        /// <summary>
        /// A new format changes the extension of the file name to match.
        /// </summary>
        private void ExtensionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (pathBox != null && !string.IsNullOrEmpty(pathBox.Text))
            {
                pathBox.Text = Path.ChangeExtension(pathBox.Text, Extension);
            }
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // FilterIndex counts from 1, and Extension is always one of the four listed formats,
            // so the filter of the current format starts selected.
            var dialog = new SaveFileDialog
            {
                FileName = Path.GetFileName(pathBox.Text),
                DefaultExt = Extension,
                Filter = "PNG (*.png)|*.png|JPEG (*.jpg)|*.jpg|BMP (*.bmp)|*.bmp|GIF (*.gif)|*.gif",
                FilterIndex = Array.IndexOf(Extensions, Extension) + 1
            };
            string folder = Path.GetDirectoryName(pathBox.Text);
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                dialog.InitialDirectory = folder;
            }
            if (dialog.ShowDialog(this) == true)
            {
                // The extension is compared in lower case, so .PNG still picks PNG. An unknown
                // extension leaves the format as it was; Save_Click replaces that extension.
                string extension = Path.GetExtension(dialog.FileName).ToLowerInvariant();
                if (Array.IndexOf(Extensions, extension) >= 0)
                {
                    // Selecting the format first lets the selection handler rewrite the old path,
                    // which the chosen file name then overwrites.
                    extensionCombo.SelectedItem = extension;
                }
                pathBox.Text = dialog.FileName;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            int width = ReadSize(widthBox);
            int height = ReadSize(heightBox);
            if (width <= 0 || height <= 0 || string.IsNullOrWhiteSpace(pathBox.Text))
            {
                MessageBox.Show(this, "Adjon meg egy fájlnevet és pozitív méretet.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The file always gets the extension of the chosen format, whatever the path box ends
            // in.
            string path = Path.ChangeExtension(pathBox.Text, Extension);
            BitmapEncoder encoder = CreateEncoder(Extension);
            encoder.Frames.Add(BitmapFrame.Create(PrintHelper.Snapshot(chart, width, height)));
            try
            {
                using (FileStream stream = File.Create(path))
                {
                    encoder.Save(stream);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Settings change only after the file was written. KeepSettings is stored either way,
            // and the other values only when it is on.
            DefaultSettings settings = DefaultSettings.Instance;
            settings.KeepSettings = keepSettingsCheck.IsChecked == true;
            if (settings.KeepSettings)
            {
                settings.ImagePath = path;
                settings.ImageWidth = width;
                settings.ImageHeight = height;
                settings.IsAspectRatioFixed = aspectRatioCheck.IsChecked == true;
                settings.ImageExtension = Extension;
            }
            // Setting DialogResult to true closes a window shown as a modal dialog.
            DialogResult = true;
        }

        private static BitmapEncoder CreateEncoder(string extension)
        {
            switch (extension)
            {
                case ".jpg":
                    return new JpegBitmapEncoder();
                case ".bmp":
                    return new BmpBitmapEncoder();
                case ".gif":
                    return new GifBitmapEncoder();
                default:
                    return new PngBitmapEncoder();
            }
        }
    }
}
