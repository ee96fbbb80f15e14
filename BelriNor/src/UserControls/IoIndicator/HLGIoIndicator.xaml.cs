/*
 * Exposes one input channel as bindable dependency properties: an on/off state, a cable brush and
 * a label. The constructor loads the XAML, then makes the control the DataContext of mainGrid so
 * the inner elements read these properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace BelriNor.UserControls.IoIndicator
{
    /// <summary>
    /// HLG用入出力インジケーター
    /// </summary>
    public partial class HLGIoIndicator : UserControl
    {
        /// <summary>
        /// 入出力状態
        /// </summary>
        public static readonly DependencyProperty IsInput1Property = DependencyProperty.Register("IsInput1", typeof(bool), typeof(HLGIoIndicator), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// ケーブルカラー
        /// </summary>
        public static readonly DependencyProperty Input1CableColor1Property = DependencyProperty.Register("Input1CableColor1", typeof(Brush), typeof(HLGIoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// 文字列
        /// </summary>
        public static readonly DependencyProperty Input1TextProperty = DependencyProperty.Register("Input1Text", typeof(string), typeof(HLGIoIndicator), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsInput1
        {
            // The unboxing cannot fail, because the property is registered as bool with a default
            // of false, so GetValue never returns null here.
            get { return (bool)GetValue(IsInput1Property); }
            set { SetValue(IsInput1Property, value); }
        }

        /// <summary>
        /// ケーブルカラー
        /// </summary>
        public Brush Input1CableColor1
        {
            get { return (Brush)GetValue(Input1CableColor1Property); }
            set { SetValue(Input1CableColor1Property, value); }
        }
        /// <summary>
        /// 文字列
        /// </summary>
        public string Input1Text
        {
            get { return (string)GetValue(Input1TextProperty); }
            set { SetValue(Input1TextProperty, value); }
        }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public HLGIoIndicator()
        {
            // This must come first: it creates mainGrid, which would still be null on the next
            // line otherwise.
            this.InitializeComponent();

            // Only the grid gets this DataContext, so bindings a consumer writes on this control
            // still resolve against the DataContext it inherits.
            this.mainGrid.DataContext = this;
        }
    }
}
