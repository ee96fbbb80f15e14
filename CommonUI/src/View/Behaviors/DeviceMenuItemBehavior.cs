/*
 * Copies a KeyBinding's command, parameter and shortcut text onto a MenuItem, so the item runs the
 * same command as the key and shows its gesture. OnAttached applies whatever KeyBind holds at
 * attach time. KeyBindPropertyChanged applies later values, but only once a MenuItem is attached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace CommonUI.View.Behaviors
{
    /// <summary>
    /// Behavior of DeviceMenuItem.
    /// </summary>
    public class DeviceMenuItemBehavior : Behavior<MenuItem>
    {
        #region Binding propery

        /// <summary>
        /// Key binding.
        /// </summary>
        public KeyBinding KeyBind
        {
            get { return (KeyBinding)GetValue(KeyBindProperty); }
            set { SetValue(KeyBindProperty, value); }
        }

        /// <summary>
        /// Key binding property.
        /// </summary>
        public static readonly DependencyProperty KeyBindProperty =
            DependencyProperty.Register("KeyBind",
            typeof(KeyBinding),
            typeof(DeviceMenuItemBehavior),
            new PropertyMetadata(null, KeyBindPropertyChanged));
        #endregion

        #region Overridden methods or sub methods

        /// <summary>
        /// Overridden OnAttached() method.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Setting a key gesture.
            if (this.KeyBind != null)
            {
                this.AssociatedObject.Command = KeyBind.Command;
                this.AssociatedObject.CommandParameter = KeyBind.CommandParameter;
                // The gesture is read as a KeyGesture and rendered for the current culture, so the
                // menu shows text such as "Ctrl+S" beside the item.
                this.AssociatedObject.InputGestureText = (this.KeyBind.Gesture as KeyGesture).GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        #endregion

        #region Callback methods or processing

        /// <summary>
        /// Callback function of binding data has changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void KeyBindPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as DeviceMenuItemBehavior;

            // Before attachment AssociatedObject is null and the callback does nothing; OnAttached
            // then applies the value set earlier.
            if (behavior != null && behavior.AssociatedObject != null)
            {
                var binding = e.NewValue as KeyBinding;
                // Clearing KeyBind to null leaves the item's previous command and gesture text in
                // place.
                if (binding == null)
                {
                    return;
                }

                // This path sets only Command and InputGestureText; CommandParameter keeps the
                // value it already had.
                behavior.AssociatedObject.Command = binding.Command;
                behavior.AssociatedObject.InputGestureText = (binding.Gesture as KeyGesture).GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        #endregion
    }
}
