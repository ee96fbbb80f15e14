/*
 * Text box that accepts only numeric input and stores it in one of three two-way bindable values:
 * IntValue when DecimalPlaces is 0 and IsLongValue is false, LongValue when DecimalPlaces is 0 and
 * IsLongValue is true, otherwise Value. OnTextInput screens each typed character against sign,
 * separator and fraction-digit rules. TextValueInputed commits the whole text on Enter or when
 * keyboard focus leaves. A commit parses the text as a double and checks it against Minimum,
 * Maximum and, in int mode, the int range, then either stores it or restores the old text and
 * raises an error event. Changing a value or a mode property rewrites Text through
 * ConvertValueToText.
 */
namespace SolveRex.CustomControls
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using AldaTia.Logs;

    using Microsoft.VisualBasic;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    ///  テキストで数値を入力するテキストボックスです。
    ///  半角全角の変換、符号や桁数の指定など、制御を行います。
    /// </summary>
    public class NumericBox : TextBox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NumericBox"/> class.
        /// </summary>
        public NumericBox()
        {
            // Turns off the input method editor so keystrokes arrive as direct characters instead
            // of through IME composition.
            InputMethod.SetIsInputMethodEnabled(this, false);
        }

        /// <summary>
        /// 入力型への変換エラー時に発生するイベント
        /// </summary>
        public event Action<NumericBox, string, KeyboardFocusChangedEventArgs> InputValidationError;

        /// <summary>
        /// 入力範囲外時に発生するイベント
        /// </summary>
        public event Action<NumericBox, double, KeyboardFocusChangedEventArgs> InputRageError;

        #region 依存関係プロパティ

        /// <summary>
        /// 小数点以下の桁数の依存プロパティです。
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register(
          "DecimalPlaces",
          typeof(int),
          typeof(NumericBox),
          new FrameworkPropertyMetadata(0, DecimalPlacesPropertyChanged));

        /// <summary>
        /// IntValueの型を可変にする。
        /// </summary>
        public static readonly DependencyProperty IsLongValueProperty = DependencyProperty.Register(
          "IsLongValue",
          typeof(bool),
          typeof(NumericBox),
          new FrameworkPropertyMetadata(false, DecimalPlacesPropertyChanged));

        /// <summary>
        /// 数値フィールド名の依存プロパティです。
        /// </summary>
        public static readonly DependencyProperty ValueNameProperty = DependencyProperty.Register(
          "ValueName",
          typeof(string),
          typeof(NumericBox),
          new PropertyMetadata(null));

        /// <summary>
        /// 整形数値の依存プロパティです。
        /// </summary>
        public static readonly DependencyProperty IntValueProperty = DependencyProperty.Register(
          "IntValue",
          typeof(int),
          typeof(NumericBox),
          new FrameworkPropertyMetadata(int.MaxValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValuePropertyChanged));

        /// <summary>
        /// 長整形数値の依存プロパティです。
        /// </summary>
        public static readonly DependencyProperty LongValueProperty = DependencyProperty.Register(
          "LongValue",
          typeof(long),
          typeof(NumericBox),
          new FrameworkPropertyMetadata(long.MaxValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValuePropertyChanged));

        /// <summary>
        /// 実数値の依存プロパティです。
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
          "Value",
          typeof(double),
          typeof(NumericBox),
          new FrameworkPropertyMetadata(double.MaxValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValuePropertyChanged));

        /// <summary>
        /// 制限値の最小値の依存プロパティです。
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
          "Minimum",
          typeof(double),
          typeof(NumericBox),
          new PropertyMetadata(double.MinValue));

        /// <summary>
        /// 制限値の最大値の依存プロパティです。
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
          "Maximum",
          typeof(double),
          typeof(NumericBox),
          new PropertyMetadata(double.MaxValue));
        #endregion

        #region プロパティ

        /// <summary>
        /// 数値名を取得/設定します。
        /// </summary>
        [System.Windows.Markup.ConstructorArgument("valueName")]
        public string ValueName
        {
            get { return (string)GetValue(ValueNameProperty); }
            set { SetValue(ValueNameProperty, value); }
        }

        /// <summary>
        /// 小数点以下の桁数を取得/設定します。
        /// </summary>
        public int DecimalPlaces
        {
            // Shares DecimalPlacesPropertyChanged with IsLongValue, so changing either re-renders
            // Text from whichever value property the new mode uses.
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        /// <summary>
        /// IntValueの型を可変にする。
        /// </summary>
        public bool IsLongValue
        {
            get { return (bool)GetValue(IsLongValueProperty); }
            set { SetValue(IsLongValueProperty, value); }
        }

        /// <summary>
        /// 整数値を取得します。
        /// </summary>
        public int IntValue
        {
            // Defaults to int.MaxValue and binds two-way by default; each change re-renders Text
            // through ValuePropertyChanged.
            get { return (int)GetValue(IntValueProperty); }
            set { SetValue(IntValueProperty, value); }
        }

        /// <summary>
        /// 長整数値を取得します。
        /// </summary>
        public long LongValue
        {
            // Defaults to long.MaxValue; used only when DecimalPlaces is 0 and IsLongValue is
            // true.
            get { return (long)GetValue(LongValueProperty); }
            set { SetValue(LongValueProperty, value); }
        }

        /// <summary>
        /// 実数値を取得します。
        /// </summary>
        public double Value
        {
            // Defaults to double.MaxValue; used whenever DecimalPlaces is not 0, whatever
            // IsLongValue holds.
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// 最大値を取得/設定します
        /// </summary>
        public double Maximum
        {
            // Checked only when a commit happens in TextValueInputed; typing is not limited by it.
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// 最小値を取得/設定します。
        /// </summary>
        public double Minimum
        {
            // Also decides in OnTextInput whether a minus sign may be typed at all: with a Minimum
            // of 0 or more it is always rejected.
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        #endregion

        #region フィールド
        /// <summary>
        /// Set by the keypad subclass; when true, OnPreviewMouseDown lets the focusing click
        /// continue instead of marking it handled.
        /// </summary>
        protected bool IsNumericKeypad { get; set; }
        #endregion

        #region メソッド
        /// <summary>
        /// 整数の変換を試みます。
        /// </summary>
        /// <param name="str"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected static bool TryParse(ref string str, out int value)
        {
            value = 0;

            // Full-width characters are narrowed first so full-width digits parse like ASCII ones;
            // the return value is ignored, so a failed conversion parses the text unchanged.
            StringNarrow(ref str);

            if (!int.TryParse(str, out value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 整数の変換を試みます。
        /// </summary>
        /// <param name="str"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected static bool TryParse(ref string str, out double value)
        {
            value = 0;

            StringNarrow(ref str);

            // Tries invariant format first, then the current culture. With Float styles no group
            // separator is allowed, so in a culture whose decimal separator is a comma, "1,5"
            // fails the invariant parse and succeeds as 1.5 on the second.
            if (!double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out value)
                && !double.TryParse(str, NumberStyles.Float, CultureInfo.CurrentCulture.NumberFormat, out value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 文字列の半角化を行います。
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected static bool StringNarrow(ref string str)
        {
            try
            {
                // The narrowed string replaces the caller's string through ref; the locale ID is
                // fixed and does not follow the thread culture.
                str = Strings.StrConv(str, VbStrConv.Narrow, 1041);
            }
            catch (Exception ex)
            {
                // On failure the thread's current LCID and the exception are logged, and str keeps
                // its previous content because the assignment never ran.
                ConetLog.Print(LogLevels.Error, LogTypes.Trace, string.Format("Exception in Microsoft.VisualBasic.Strings.StrConv(Current LCID:{0})\n{1}\n{2}", System.Threading.Thread.CurrentThread.CurrentCulture.LCID.ToString(), ex.Message, ex.StackTrace), 2);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 値をテキストに変換します。
        /// </summary>
        /// <param name="value"></param>
        /// <param name="decimalDigit"></param>
        /// <returns></returns>
        protected static string ConvertValueToText(double value, int decimalDigit)
        {
            // Position of the current culture's decimal separator in the default string form, or
            // -1 when the value prints without a fraction.
            int digit = value.ToString().IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            // Whole numbers and exponent forms are formatted with a fixed digit count, e.g. 5 with
            // 2 digits gives "5.00".
            if (digit == -1 || value.ToString().Contains("E"))
            {
                return value.ToString("F" + decimalDigit.ToString());
            }

            // Extra fraction digits are cut off in the string, not rounded: 1.239 with 2 digits
            // yields "1.23".
            if (value.ToString().Substring(digit + 1).Length > decimalDigit)
            {
                return value.ToString().Substring(0, digit + 1 + decimalDigit);
            }

            // Shorter fractions are padded by fixed formatting, e.g. 1.2 with 2 digits gives
            // "1.20".
            return value.ToString("F" + decimalDigit.ToString());
        }

        /// <summary>
        /// テキスト入力イベントハンドラ
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Marks Space as handled so it never reaches the text.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                // Enter commits the text with null arguments, so error event handlers receive null
                // instead of focus-change data.
                TextValueInputed(null);
                this.SelectAll();
            }

            this.OnKeyDown(e);
        }

        /// <summary>
        /// テキスト入力イベントハンドラ
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // Drops SelectionLength characters starting at CaretIndex, giving the text the new
            // input would join if it replaces the selection.
            string beforeText = base.Text.Remove(base.CaretIndex, base.SelectionLength);
            // A separate copy, because TryParse narrows its argument by ref and e.Text must stay
            // as typed.
            string beforeTextInput = e.Text;

            // A minus sign is allowed only when Minimum is negative, the caret is at the start and
            // no sign remains in the text.
            if (e.Text == CultureInfo.CurrentCulture.NumberFormat.NegativeSign)
            {
                if (Minimum >= 0)
                {
                    e.Handled = true;
                }
                else if (CaretIndex > 0)
                {
                    e.Handled = true;
                }
                else if (beforeText.Contains(e.Text))
                {
                    e.Handled = true;
                }
            }
            else if (e.Text == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
            {
                // A decimal separator is refused in integer mode and when one already remains
                // outside the selection.
                if (DecimalPlaces == 0)
                {
                    e.Handled = true;
                }
                else if (beforeText.Contains(e.Text))
                {
                    e.Handled = true;
                }
            }
            else
            {
                if (DecimalPlaces == 0)
                {
                    // Nothing may be typed in front of an existing minus sign.
                    if (beforeText.Contains(CultureInfo.CurrentCulture.NumberFormat.NegativeSign) && CaretIndex == 0)
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        int val;
                        // A typed character passes only if it parses as an integer, so letters and
                        // most symbols are dropped while full-width digits are accepted.
                        if (!TryParse(ref beforeTextInput, out val))
                        {
                            e.Handled = true;
                        }
                    }
                }
                else
                {
                    double val;
                    int decimalDigit = beforeText.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                    if (beforeText.Contains(CultureInfo.CurrentCulture.NumberFormat.NegativeSign) && CaretIndex == 0)
                    {
                        e.Handled = true;
                    }
                    else if (decimalDigit != -1 && CaretIndex > decimalDigit)
                    {
                        // With DecimalPlaces 2, text "3.14" and the caret after the separator, the
                        // fraction already has 2 digits and a further digit is refused.
                        if (beforeText.Substring(decimalDigit + 1).Length >= DecimalPlaces)
                        {
                            e.Handled = true;
                        }
                        else if (!TryParse(ref beforeTextInput, out val))
                        {
                            e.Handled = true;
                        }
                    }
                    else if (!TryParse(ref beforeTextInput, out val))
                    {
                        e.Handled = true;
                    }
                }
            }

            // Handled is set before the base call so the base TextBox does not insert a rejected
            // character.
            base.OnTextInput(e);
        }

        /// <summary>
        /// フォーカスを得た時のイベントハンドラ
        /// </summary>
        /// <param name="e">ルーティングイベントのパラメータ</param>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Selecting everything on focus lets new typing replace the old number.
            this.SelectAll();
            base.OnGotFocus(e);
        }

        /// <summary>
        /// マウスクリック時の処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Only the click that brings focus is treated specially; clicks while focused reach
            // the base handling.
            if (!this.IsKeyboardFocusWithin)
            {
                this.Focus();
                if (!this.IsNumericKeypad)
                {
                    // Consuming the click keeps it from placing the caret and undoing the
                    // select-all done in OnGotFocus.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// テキストから値を抽出。エラー時はfalse。
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected bool ConvertTextToValue(string text, out double value)
        {
            // Returns the TryParse result unchanged; on failure value is 0.
            if (TryParse(ref text, out value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// テキストから値を抽出。エラー時はfalse。
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected bool ConvertTextToValue(string text, out int value)
        {
            if (TryParse(ref text, out value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// テキスト入力完了を処理する。
        /// </summary>
        /// <param name="e"></param>
        protected void TextValueInputed(KeyboardFocusChangedEventArgs e)
        {
            double oldValue;

            // Reads the old value from the property the current mode uses, so it can be restored
            // after bad input.
            if (DecimalPlaces == 0 && !IsLongValue)
            {
                oldValue = this.IntValue;
            }
            else if (DecimalPlaces == 0 && IsLongValue)
            {
                oldValue = (double)this.LongValue;
            }
            else
            {
                oldValue = this.Value;
            }

            double newValue;
            // Every mode parses the text as a double; an empty or non-numeric text fails here.
            if (!this.ConvertTextToValue(base.Text, out newValue))
            {
                string inputValue = base.Text;

                // Restores the last stored value before raising the event, which receives the
                // rejected text.
                base.Text = ConvertValueToText(oldValue, this.DecimalPlaces);
                if (this.InputValidationError != null)
                {
                    this.InputValidationError(this, inputValue, e);
                }
            }
            else if (newValue < this.Minimum || this.Maximum < newValue
                || (DecimalPlaces == 0 && !IsLongValue && (newValue < int.MinValue || int.MaxValue < newValue)))
            {
                // Out-of-range input, including int-mode values outside the int range that the
                // later cast needs, is replaced by the old value text.
                base.Text = ConvertValueToText(oldValue, this.DecimalPlaces);
                if (this.InputRageError != null)
                {
                    this.InputRageError(this, newValue, e);
                }
            }
            else
            {
                string convertedNewValue;
                // Round-trips through text so stored values match what is shown: with
                // DecimalPlaces 2, typed 1.239 becomes "1.23" and then 1.23.
                convertedNewValue = ConvertValueToText(newValue, DecimalPlaces);
                ConvertTextToValue(convertedNewValue, out newValue);

                if (DecimalPlaces == 0 && !IsLongValue)
                {
                    IntValue = (int)newValue;
                    // The property callback runs only when the value actually changes, so Text is
                    // rewritten here to show the normalized form even when the same number was
                    // retyped.
                    base.Text = ConvertValueToText(this.IntValue, 0);
                }
                else if (DecimalPlaces == 0 && IsLongValue)
                {
                    LongValue = (long)newValue;
                    base.Text = ConvertValueToText(this.LongValue, 0);
                }
                else
                {
                    Value = newValue;
                    base.Text = ConvertValueToText(this.Value, this.DecimalPlaces);
                }
            }
        }

        /// <summary>
        /// テキストボックスからフォーカスが外れた時の処理
        /// </summary>
        /// <param name="e">ルーティングイベントのパラメータ</param>
        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Commits before the base handler runs; an error handler that sets e.Handled on this
            // preview event keeps focus in the box.
            this.TextValueInputed(e);
            base.OnPreviewLostKeyboardFocus(e);
            if (e.Handled)
            {
                // When focus is kept, selecting all lets the user retype at once.
                this.SelectAll();
            }
        }

        /// <summary>
        /// 値が変更された時の処理
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericBox box = d as NumericBox;
            if (box != null)
            {
                double value;
                // Going through the string lets int, long and double values share one double parse
                // path.
                string strValue = e.NewValue.ToString();
                TryParse(ref strValue,out value);
                // Formats with the box's current DecimalPlaces, whichever value property changed.
                box.Text = ConvertValueToText(value, box.DecimalPlaces);
            }
        }

        /// <summary>
        /// 小数点以下の桁数が変更された時の処理
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void DecimalPlacesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericBox box = d as NumericBox;
            if (box != null)
            {
                // Same mode choice as TextValueInputed: the int, long or double property is
                // rendered depending on DecimalPlaces and IsLongValue.
                if(box.DecimalPlaces == 0 && !box.IsLongValue)
                {
                    box.Text = ConvertValueToText(box.IntValue, 0);
                }
                else if (box.DecimalPlaces == 0 && box.IsLongValue)
                {
                    box.Text = ConvertValueToText(box.LongValue, 0);
                }
                else
                {
                    box.Text = ConvertValueToText(box.Value, box.DecimalPlaces);
                }
            }
        }
        #endregion
    }
}
