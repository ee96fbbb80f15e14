/*
 * One-way converter that reports whether the bound value equals the converter parameter, using
 * object.Equals. Two nulls count as equal, but a boxed 2 does not equal the string "2".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelriNor.View
{
    /// <summary>
    /// 値がパラメータと等しければtrueを返します(表示中のタブのボタンをチェック状態にする)。
    /// </summary>
    public class EqualsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is refused, so the converter only works in bindings that read the
            // value.
            throw new NotSupportedException();
        }
    }
}
