/*
 * A WPF value converter that returns bound values unchanged; ConvertBack throws, so any binding
 * that writes back through it would fail.
 */
using System;
using System.Windows.Data;

namespace CydeRix {
    public class DebugConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException("This method should never be called");
        }
    }
}
