/*
 * Builds the view registered for a view model as an implicit DataTemplate and binds the view to
 * that view model. DialogWindow uses it to fill its frame with a page.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelriNor.View
{
    /// <summary>
    /// ViewModelから、App.xamlのDataTemplate(DataType = ViewModelの型)に登録された画面を作ります。
    /// Pageは親がWindowかFrameでないと表示できないため、DataTemplateをそのまま適用せず、
    /// ここで作った画面をFrameに渡します。
    /// </summary>
    public class ViewModelViewConverter : IValueConverter
    {
        /// <summary>
        /// ViewModelに対応する画面を作り、DataContextにViewModelを設定して返します。
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null view model gives null, which leaves the target empty.
            if (value == null)
            {
                return null;
            }

            // Looks the template up by the view model's exact runtime type. FindResource throws if
            // no template is registered for that type.
            var template = (DataTemplate)Application.Current.FindResource(new DataTemplateKey(value.GetType()));
            // LoadContent creates a new view on every call, so two converted view models never
            // share one page.
            var view = (FrameworkElement)template.LoadContent();
            view.DataContext = value;
            return view;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the view model-to-view direction exists.
            throw new NotSupportedException();
        }
    }
}
