using System;
using System.Globalization;
using System.Windows.Data;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Turns the default browser's id into the make-default button's text, depending on whether
    /// the page's browser id (the parameter) is the default.
    /// </summary>
    class DefaultBrowserButtonContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((string)value == (string)parameter)
            {
                return Properties.Resources.DefaultBrowserButtonIsDefaultText;
            }
            return Properties.Resources.DefaultBrowserButtonMakeDefaultText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
