/*
 * Declares three attached properties that any element can carry: two flags, IsPopupOpen and
 * IsPopupCollapsed, both false by default, and PopupText, which is null by default. Each pair of
 * static Get and Set methods only wraps GetValue or SetValue on the given object. That gives XAML
 * the usual Name.Property syntax and lets bindings and styles read and write the values. The
 * values live on the element itself, so no state is shared between elements.
 */
using System.Windows;

namespace SolveRex.View.AttachedProperties
{
    public class PopupAttachedProperty
    {
        public static readonly DependencyProperty IsPopupOpenProperty =
            DependencyProperty.RegisterAttached("IsPopupOpen", typeof(bool), typeof(PopupAttachedProperty), new PropertyMetadata(false));

        public static readonly DependencyProperty IsPopupCollapsedProperty =
            DependencyProperty.RegisterAttached("IsPopupCollapsed", typeof(bool), typeof(PopupAttachedProperty), new PropertyMetadata(false));

        public static bool GetIsPopupOpen(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsPopupOpenProperty);
        }

        public static void SetIsPopupOpen(DependencyObject obj, bool value)
        {
            obj.SetValue(IsPopupOpenProperty, value);
        }

        public static bool GetIsPopupCollapsed(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsPopupCollapsedProperty);
        }

        public static void SetIsPopupCollapsed(DependencyObject obj, bool value)
        {
            obj.SetValue(IsPopupCollapsedProperty, value);
        }

        /// <summary>
        /// Unlike the two flags, the text defaults to null, so an element that never sets it
        /// returns null from GetPopupText rather than an empty string.
        /// </summary>
        public static readonly DependencyProperty PopupTextProperty =
            DependencyProperty.RegisterAttached("PopupText", typeof(string), typeof(PopupAttachedProperty), new PropertyMetadata(null));

        public static string GetPopupText(DependencyObject obj)
        {
            return (string)obj.GetValue(PopupTextProperty);
        }

        public static void SetPopupText(DependencyObject obj, string value)
        {
            obj.SetValue(PopupTextProperty, value);
        }
    }
}
