/*
 * Turns a Base64 string into a frozen WPF bitmap for one-way bindings; converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
namespace DevExpress.Xpf.Printing.Native {
    public class Base64StringImageConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Rejects target types that cannot hold a BitmapSource, such as string, before any
            // decoding.
            if(!targetType.IsAssignableFrom(typeof(BitmapSource)))
                throw new NotSupportedException("Not supported target type: " + targetType);
            if(value == null)
                return null;
            byte[] data = System.Convert.FromBase64String((string)value);
            BitmapImage image = new BitmapImage();
            using(MemoryStream stream = new MemoryStream(data)) {
                image.BeginInit();
                // OnLoad reads all pixels during EndInit, so the image stays valid after the using
                // block disposes the stream; Freeze then lets other threads use it.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
            }
            return image;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
