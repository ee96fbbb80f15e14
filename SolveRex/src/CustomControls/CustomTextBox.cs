/*
 * Text box that tracks whether an IME composition is in progress and, when
 * IsConversionTextChangedEnabled is false, keeps TextChanged from being raised until the
 * composition ends. The composition handlers registered in the constructor set and clear imeFlg,
 * and OnTextChanged reads it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolveRex.CustomControls {
   /// <summary>
   /// TextBox
   /// </summary>
   public class CustomTextBox : TextBox {
      public CustomTextBox() {
         TextCompositionManager.AddPreviewTextInputHandler(this, OnPreviewTextInput);
         TextCompositionManager.AddPreviewTextInputStartHandler(this, OnPreviewTextInputStart);
         TextCompositionManager.AddPreviewTextInputUpdateHandler(this, OnPreviewTextInputUpdate);
      }

      public static readonly DependencyProperty IsConversionTextChangedEnabledProperty = DependencyProperty.Register(
          "IsConversionTextChangedEnabled", typeof(bool), typeof(CustomTextBox), new PropertyMetadata(true));

      public bool IsConversionTextChangedEnabled {
         get { return (bool)GetValue(IsConversionTextChangedEnabledProperty); }
         set { SetValue(IsConversionTextChangedEnabledProperty, value); }
      }

      protected override void OnTextChanged(TextChangedEventArgs e) {
         // Skipping base.OnTextChanged means the TextChanged event is not raised for subscribers
         // while composing; with the default of true, every change goes through.
         if(imeFlg && IsConversionTextChangedEnabled == false) {
            e.Handled = true;
            return;
         }

         base.OnTextChanged(e);
      }

      /// <summary>
      /// True from composition start until the composition text is emptied or committed text input
      /// arrives.
      /// </summary>
      bool imeFlg = false;

      /// <summary>
      /// テキストEntry
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnPreviewTextInput(object sender, TextCompositionEventArgs e) {
         imeFlg = false;
      }

      /// <summary>
      /// IME入力開始
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnPreviewTextInputStart(object sender, TextCompositionEventArgs e) {
         imeFlg = true;
      }

      /// <summary>
      /// 入力確定
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnPreviewTextInputUpdate(object sender, TextCompositionEventArgs e) {
         // An empty composition text counts as the composition having ended.
         if(e.TextComposition.CompositionText.Length == 0) {
            imeFlg = false;
         }
      }
   }
}
