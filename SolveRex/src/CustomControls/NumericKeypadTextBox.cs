/*
 * Extends the numeric text box with a keypad popup. It sets IsNumericKeypad so the focusing click
 * is not swallowed, turns off the keypad's decimal and negate functions, opens the keypad below
 * itself on a left mouse press unless read-only, and tells the keypad when keyboard focus leaves.
 */
namespace SolveRex.CustomControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// 数値キーパッド付きテキストボックスクラス
    /// </summary>
    public class NumericKeypadTextBox : NumericBox
    {
        private NumericKeypad numPop = new NumericKeypad();

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericKeypadTextBox"/> class.
        /// </summary>
        public NumericKeypadTextBox()
        {
            this.IsNumericKeypad = true;
            this.numPop.IsDecimalEnabled = false;
            this.numPop.IsNegateEnabled = false;
            // FindResource throws when the key cannot be found, so the keypad style must be
            // reachable while the box is being constructed.
            this.numPop.Style = this.FindResource("SolriroKeypad") as Style;
            this.LostKeyboardFocus += NumericKeypadTextBox_LostKeyboardFocus;
            this.PreviewMouseLeftButtonDown += NumericKeypadTextBox_PreviewMouseLeftButtonDown;
        }

        private void NumericKeypadTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (!box.IsReadOnly)
            {
                this.numPop.ShowKeypad(sender as UIElement, PlacementMode.Bottom);
            }
        }

        private void NumericKeypadTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.numPop.LostKeyFocus();
        }
    }
}
