using System;
using System.Globalization;
using System.Windows.Data;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Turns the default browser's id into the make-default button's IsEnabled: enabled while the
    /// page's browser id (the parameter) is not the default.
    /// </summary>
    class DefaultBrowserButtonIsEnbledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (string)value != (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
