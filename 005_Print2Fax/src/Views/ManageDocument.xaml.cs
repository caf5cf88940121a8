/*
 * Page-review window over GlobalData.Documents. Selecting a page decodes it through
 * ImageToImageBitmapValueConverter into the image editor, and Rotate adds 180 degrees to the
 * page's stored angle. Save re-encodes each page with a non-zero angle as a TIFF over its own
 * file, then closes.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using P2FChildWindow;
using P2FDataAccess;
using P2FModels;
using Print2Fax.Converters;
using Telerik.Windows.Media.Imaging;

namespace Print2Fax.Views
{
    /// <summary>
    /// Interaction logic for ManageDocument.xaml
    /// </summary>
    public partial class ManageDocument
    {
        /// <summary>
        /// Lists the captured pages; a page can be turned by 180 degrees, and Save writes the turned pages.
        /// </summary>
        public ManageDocument()
        {
            InitializeComponent();
            documentListBox.ItemsSource = GlobalData.Documents;
            documentListBox.SelectionChanged += (s, e) => ShowPage();
            Rotate180Button.Click += (s, e) => Rotate();
            saveButton.Click += (s, e) => Save();
            // Setting the index after the handlers are wired raises SelectionChanged, so the first
            // page is shown when the window opens.
            documentListBox.SelectedIndex = 0;
        }

        private TIFModel SelectedPage => documentListBox.SelectedItem as TIFModel;

        private static RadBitmap Read(TIFModel page)
        {
            return (RadBitmap)new ImageToImageBitmapValueConverter().Convert(page, typeof(RadBitmap), null, CultureInfo.InvariantCulture);
        }

        private void ShowPage()
        {
            imageEditor.Image = Read(SelectedPage);
        }

        private void Rotate()
        {
            if (SelectedPage != null)
            {
                // The angle alternates between 0 and 180: for example 180 + 180 = 360, and 360 %
                // 360 = 0, so a second press undoes the first.
                SelectedPage.TIFRotationAngle = (SelectedPage.TIFRotationAngle + 180) % 360;
                ShowPage();
                // The list is refreshed so its items redraw with the changed angle.
                documentListBox.Items.Refresh();
            }
        }

        private void Save()
        {
            foreach (TIFModel page in GlobalData.Documents.Where(p => p.TIFRotationAngle != 0))
            {
                var encoder = new TiffBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(Read(page).Bitmap));
                // The frame is read while the angle is still set, so it matches the turned view;
                // the angle is then reset to 0 because the file written next holds the turned
                // image.
                page.TIFRotationAngle = 0;
                // File.Create overwrites the page's existing file at TIFPath.
                using (FileStream stream = File.Create(page.TIFPath))
                {
                    encoder.Save(stream);
                }
            }

            Close();
        }
    }
}
