using System;
using System.Windows.Data;

namespace CommonUI.View.Converters
{
    public class TrueToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter is a Visibility or its name from XAML, such as "Collapsed" or "Hidden";
            // a false value returns it as the result.
            return (bool)value ? System.Windows.Visibility.Visible : (System.Windows.Visibility)Enum.Parse(typeof(System.Windows.Visibility), parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
