using System;
using System.Windows.Data;

namespace CommonUI.View.Converters
{
    public class TrueToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must be a boxed Visibility such as Collapsed or Hidden; a false value
            // returns it unchanged as the result.
            return (bool)value ? System.Windows.Visibility.Visible : (System.Windows.Visibility)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
