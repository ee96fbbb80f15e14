/*
 * Converts an integer index into a display string for WPF bindings and can be used directly in
 * XAML as a markup extension. Index 0 maps to "自動" and indices 1 through 31 map to fixed decimal
 * strings; any other value maps to null. ProvideValue hands out one shared instance for every XAML
 * use.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace HLGEngineeringTool.ViewModel.Converter
{
    public class DecisionLevelConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Created on the first ProvideValue call and reused after that.
        /// </summary>
        private static DecisionLevelConverter converter = null;

        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // These are constant patterns on object, so only a boxed int matches them. For
            // example, 10 gives "0.40", while a boxed long 10 or the string "10" falls through to
            // default.
            switch (value)
            {
                case 0:
                    return "自動";
                case 1:
                    return "0.04";
                case 2:
                    return "0.05";
                case 3:
                    return "0.06";
                case 4:
                    return "0.08";
                case 5:
                    return "0.11";
                case 6:
                    return "0.14";
                case 7:
                    return "0.18";
                case 8:
                    return "0.24";
                case 9:
                    return "0.31";
                case 10:
                    return "0.40";
                case 11:
                    return "0.53";
                case 12:
                    return "0.68";
                case 13:
                    return "0.89";
                case 14:
                    return "1.16";
                case 15:
                    return "1.50";
                case 16:
                    return "1.95";
                case 17:
                    return "2.54";
                case 18:
                    return "3.30";
                case 19:
                    return "4.29";
                case 20:
                    return "5.58";
                case 21:
                    return "7.25";
                case 22:
                    return "9.43";
                case 23:
                    return "12.30";
                case 24:
                    return "15.90";
                case 25:
                    return "20.70";
                case 26:
                    return "26.90";
                case 27:
                    return "35.00";
                case 28:
                    return "45.50";
                case 29:
                    return "59.20";
                case 30:
                    return "76.90";
                case 31:
                    return "100";                
                default:
                    // Out-of-range or non-int input produces null rather than throwing.
                    return null; 
            }
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // There is no reverse mapping: every input gives null, so only source-to-target
            // conversion is supported.
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The first call creates the instance and stores it in the static field; later calls
            // return that same object.
            return converter ?? (converter = new DecisionLevelConverter());
        }
    }
}
