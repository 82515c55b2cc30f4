/*
 * A value converter whose two directions both throw NotSupportedException, so any binding that
 * calls it fails when it converts.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace DevExpress.Xpf.Printing.Native {
    public class RepositoryImageConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
