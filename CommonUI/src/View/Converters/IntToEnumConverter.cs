namespace CommonUI.View.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// 枚举与整数之间的转换类。
    /// </summary>
    public class IntToEnumConverter : IValueConverter
    {
        /// <summary>
        /// Convert data.
        /// </summary>
        /// <param name="value">Convert Value.</param>
        /// <param name="targetType">target type.</param>
        /// <param name="parameter">parameter.</param>
        /// <param name="culture">current culture.</param>
        /// <returns>Converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int result = 0;
            // parameter must be the enum Type; otherwise 0 is returned. value may be a member name
            // or a numeric string.
            if (parameter is Type)
            {
                result = (int)Enum.Parse((Type)parameter, value.ToString());
            }

            return result;
        }

        /// <summary>
        /// ConvertBack data.
        /// </summary>
        /// <param name="value">Convert Value.</param>
        /// <param name="targetType">target type.</param>
        /// <param name="parameter">parameter.</param>
        /// <param name="culture">current culture.</param>
        /// <returns>Converted value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Enum result = null;
            if (parameter is Type)
            {
                // Without a Type parameter, null is returned. Numeric strings parse even when they
                // match no defined member.
                result = (Enum)Enum.Parse((Type)parameter, value.ToString());
            }

            return result;
        }
    }
}
