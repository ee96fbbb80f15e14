/*
 * Button that only adds an IsToolTipShow flag, false by default; nothing in this class reads or
 * sets it, so any effect comes from whatever binds to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolveRex.CustomControls {
   /// <summary>
   /// ToolTipButton
   /// </summary>
   public class CustomToolTipButton : Button {

      public static readonly DependencyProperty IsToolTipShowProperty = DependencyProperty.Register(
      "IsToolTipShow", typeof(bool), typeof(CustomToolTipButton), new PropertyMetadata(false));

      public bool IsToolTipShow {
         get { return (bool)GetValue(IsToolTipShowProperty); }
         set { SetValue(IsToolTipShowProperty, value); }
      }

   }
}
