/*
 * Turns a TIFModel into a RadBitmap for display, rotated by the model's TIFRotationAngle. The file
 * is opened exclusively and read through the PNG format provider. Because another process may
 * still hold the file, the read is retried with a pause between attempts, and a failure that
 * persists is rethrown. A null value, an empty path or a path that does not exist gives a null
 * image.
 */
using log4net;
using Print2Fax.Extension;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Media.Imaging;
using Telerik.Windows.Media.Imaging.FormatProviders;

namespace Print2Fax.Converters
{
    public class ImageToImageBitmapValueConverter : IValueConverter
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            System.GC.Collect();

            if (parameter != null)
            {
                parameter.ToString();
            }
            P2FModels.TIFModel tifModel = value as P2FModels.TIFModel;

            string tifPath = tifModel.TIFPath;
            RadBitmap image = null;
            // If the path is empty or the file is missing, the loop is skipped and null is
            // returned.
            if (!String.IsNullOrEmpty(tifPath) && File.Exists(tifPath))
            {
                int currentAttempt = 1;
                int allowedAttempts = 3;
                while (currentAttempt <= allowedAttempts)
                {
                    log.InfoFormat("converting the file {0} to Image format", tifPath);
                    try
                    {
                        // Reading and rotating happen inside the try, so a failure in either one
                        // counts as a failed attempt.
                        image = ImageRotationExtension.RotateImage(GetRadImage(tifPath), tifModel.TIFRotationAngle);
                        log.InfoFormat("File {0} has been converted into image format in {1} attempt", tifPath, currentAttempt);
                        // Pushing the counter past the limit ends the loop after the first
                        // successful read.
                        currentAttempt = allowedAttempts + 1;
                    }
                    catch (Exception ex)
                    {
                        log.DebugFormat("Failed to convert the file {0} to image format in the {1} attempt", tifPath, currentAttempt);
                        currentAttempt++;
                        // With allowedAttempts at 3, a failed first or second read waits 500 ms
                        // and tries again. A failed third read rethrows the exception to the binding.
                        if (currentAttempt <= allowedAttempts)
                        {
                            log.DebugFormat("Waiting for a while to release the file {0} from other process", tifPath);
                            Thread.Sleep(500);
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                }
            }
            return image;
        }
        private static RadBitmap GetRadImage(string path)
        {
            RadBitmap png = null;
            string ext = Path.GetExtension(path).ToLower();
            // With FileShare.None, the open fails while another handle has the file open. That
            // IOException is what the retry loop waits out.
            using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                IImageFormatProvider imageProvider = new PngFormatProvider();
                if (imageProvider != null)
                    png = imageProvider.Import(fileStream);
                fileStream.Close();
            }
            return png;
        }
        public object ConvertBack(object value, Type targetType, object parameter,CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
