using System.Globalization;
using Microsoft.Maui.Controls;

namespace QEConverter
{
    /// <summary>
    /// Turns a bool into its opposite, both ways; a value that is not a bool gives false.
    /// </summary>
    public class InverseBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
