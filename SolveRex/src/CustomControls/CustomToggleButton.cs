/*
 * Toggle button whose IsTouched property is true from a touch-down until that touch lifts or
 * leaves the button, so styles or bindings can react to touch separately from mouse presses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SolveRex.CustomControls {
   /// <summary>
   /// ToggleButton
   /// </summary>
   public class CustomToggleButton : ToggleButton {

      public static readonly DependencyProperty IsTouchedProperty = DependencyProperty.Register(
       "IsTouched", typeof(bool), typeof(CustomToggleButton), new PropertyMetadata(false));

      public bool IsTouched {
         get { return (bool)GetValue(IsTouchedProperty); }
         set { SetValue(IsTouchedProperty, value); }
      }

      protected override void OnTouchDown(TouchEventArgs e) {
         //ManipulationStartedを発火するようにするため必要
         IsManipulationEnabled = true;
         // Manipulation stays enabled after the first touch, since nothing here turns it off
         // again.
         IsTouched = true;
         base.OnTouchDown(e);
      }

      protected override void OnTouchUp(TouchEventArgs e) {
         IsTouched = false;
         base.OnTouchUp(e);
      }

      /// <summary>
      /// Leaving also clears the flag, so a finger sliding off the button does not leave it marked
      /// as touched.
      /// </summary>
      protected override void OnTouchLeave(TouchEventArgs e) {
         IsTouched = false;
         base.OnTouchLeave(e);
      }
   }
}
