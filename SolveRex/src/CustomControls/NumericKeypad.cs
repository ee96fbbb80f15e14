namespace SolveRex.CustomControls
{
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// On-screen numeric keypad shown beside a text box. Digits, sign and separator are sent to
    /// the box as text input, so the box's own input checks apply; Enter is sent as the Return key.
    /// </summary>
    public class NumericKeypad : Popup
    {
        private const string BackKey = "BS";
        private const string EnterKey = "Enter";

        private readonly Button decimalButton;
        private readonly Button negateButton;
        private UIElement target;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericKeypad"/> class.
        /// </summary>
        public NumericKeypad()
        {
            this.StaysOpen = true;
            var keys = new UniformGrid { Columns = 3 };
            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string negativeSign = CultureInfo.CurrentCulture.NumberFormat.NegativeSign;
            foreach (string key in new[] { "7", "8", "9", "4", "5", "6", "1", "2", "3", negativeSign, "0", decimalSeparator, BackKey, EnterKey })
            {
                // Keys never take the focus, so the text box keeps it while the keypad is used.
                var button = new Button { Content = key, Focusable = false, MinWidth = 40, MinHeight = 40 };
                button.Click += this.Key_Click;
                keys.Children.Add(button);
                if (key == decimalSeparator)
                {
                    this.decimalButton = button;
                }
                else if (key == negativeSign)
                {
                    this.negateButton = button;
                }
            }
            this.Child = new Border { Child = keys, Background = SystemColors.ControlBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) };
        }

        /// <summary>
        /// Whether the decimal separator key can be used.
        /// </summary>
        public bool IsDecimalEnabled
        {
            get { return this.decimalButton.IsEnabled; }
            set { this.decimalButton.IsEnabled = value; }
        }

        /// <summary>
        /// Whether the minus sign key can be used.
        /// </summary>
        public bool IsNegateEnabled
        {
            get { return this.negateButton.IsEnabled; }
            set { this.negateButton.IsEnabled = value; }
        }

        /// <summary>
        /// Opens the keypad at the target, which receives its keys.
        /// </summary>
        public void ShowKeypad(UIElement target, PlacementMode placement)
        {
            this.target = target;
            this.PlacementTarget = target;
            this.Placement = placement;
            this.IsOpen = true;
        }

        /// <summary>
        /// The target lost the keyboard focus: the keypad closes.
        /// </summary>
        public void LostKeyFocus()
        {
            this.IsOpen = false;
        }

        private void Key_Click(object sender, RoutedEventArgs e)
        {
            var box = this.target as TextBox;
            if (box == null)
            {
                return;
            }
            string key = (string)((Button)sender).Content;
            if (key == BackKey)
            {
                if (box.SelectionLength == 0 && box.CaretIndex > 0)
                {
                    box.Select(box.CaretIndex - 1, 1);
                }
                box.SelectedText = string.Empty;
            }
            else if (key == EnterKey)
            {
                var source = PresentationSource.FromVisual(box);
                if (source != null)
                {
                    box.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, Key.Return) { RoutedEvent = Keyboard.PreviewKeyDownEvent });
                }
                this.IsOpen = false;
            }
            else
            {
                TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, box, key));
            }
        }
    }
}
