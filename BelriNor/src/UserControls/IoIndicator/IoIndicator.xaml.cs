/*
 * Publishes the state of four output channels and four input channels as dependency properties so
 * a parent view can bind them. The control binds its own XAML to those properties by making itself
 * the DataContext of mainGrid. Each channel has an on/off flag, a forced flag and a Visibility.
 * The panel also carries a preset flag with its own Visibility and one flag for the force feature.
 * Cable brushes exist only for output 1, output 3 and input 1. Labels exist only for output 1 and
 * input 1, and force on/off commands only for the four outputs. The class computes nothing from
 * these values in code: each one is set from outside through SetValue or a binding and read back
 * through GetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SolveRex.ViewModel;

namespace BelriNor.UserControls.IoIndicator
{
    /// <summary>
    /// 入出力インジケーター
    /// </summary>
    public partial class IoIndicator : UserControl
    {
        /// <summary>
        /// 入出力状態
        /// </summary>
        public static readonly DependencyProperty IsOutput1Property = DependencyProperty.Register("IsOutput1", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// 入出力状態
        /// </summary>
        public static readonly DependencyProperty IsOutput2Property = DependencyProperty.Register("IsOutput2", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// 入出力状態
        /// </summary>
        public static readonly DependencyProperty IsOutput3Property = DependencyProperty.Register("IsOutput3", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// 入出力状態
        /// </summary>
        public static readonly DependencyProperty IsOutput4Property = DependencyProperty.Register("IsOutput4", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// 入出力状態
        /// </summary>
        public static readonly DependencyProperty IsInput1Property = DependencyProperty.Register("IsInput1", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// 入出力状態
        /// </summary>
        public static readonly DependencyProperty IsInput2Property = DependencyProperty.Register("IsInput2", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// 入出力状態
        /// </summary>
        public static readonly DependencyProperty IsInput3Property = DependencyProperty.Register("IsInput3", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// 入出力状態
        /// </summary>
        public static readonly DependencyProperty IsInput4Property = DependencyProperty.Register("IsInput4", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// フォース入出力状態
        /// </summary>
        public static readonly DependencyProperty IsForceOutput1Property = DependencyProperty.Register("IsForceOutput1", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// フォース入出力状態
        /// </summary>
        public static readonly DependencyProperty IsForceOutput2Property = DependencyProperty.Register("IsForceOutput2", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// フォース入出力状態
        /// </summary>
        public static readonly DependencyProperty IsForceOutput3Property = DependencyProperty.Register("IsForceOutput3", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// フォース入出力状態
        /// </summary>
        public static readonly DependencyProperty IsForceOutput4Property = DependencyProperty.Register("IsForceOutput4", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// フォース入出力状態
        /// </summary>
        public static readonly DependencyProperty IsForceInput1Property = DependencyProperty.Register("IsForceInput1", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// フォース入出力状態
        /// </summary>
        public static readonly DependencyProperty IsForceInput2Property = DependencyProperty.Register("IsForceInput2", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// フォース入出力状態
        /// </summary>
        public static readonly DependencyProperty IsForceInput3Property = DependencyProperty.Register("IsForceInput3", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// フォース入出力状態
        /// </summary>
        public static readonly DependencyProperty IsForceInput4Property = DependencyProperty.Register("IsForceInput4", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// プリセット状態
        /// </summary>
        public static readonly DependencyProperty IsPresetProperty = DependencyProperty.Register("IsPreset", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// 値の表示
        /// </summary>
        public static readonly DependencyProperty Output1VisibilityProperty = DependencyProperty.Register("Output1Visibility", typeof(System.Windows.Visibility), typeof(IoIndicator), new FrameworkPropertyMetadata(System.Windows.Visibility.Visible));
        /// <summary>
        /// 値の表示
        /// </summary>
        public static readonly DependencyProperty Output2VisibilityProperty = DependencyProperty.Register("Output2Visibility", typeof(System.Windows.Visibility), typeof(IoIndicator), new FrameworkPropertyMetadata(System.Windows.Visibility.Visible));
        /// <summary>
        /// 値の表示
        /// </summary>
        public static readonly DependencyProperty Output3VisibilityProperty = DependencyProperty.Register("Output3Visibility", typeof(System.Windows.Visibility), typeof(IoIndicator), new FrameworkPropertyMetadata(System.Windows.Visibility.Visible));
        /// <summary>
        /// 値の表示
        /// </summary>
        public static readonly DependencyProperty Output4VisibilityProperty = DependencyProperty.Register("Output4Visibility", typeof(System.Windows.Visibility), typeof(IoIndicator), new FrameworkPropertyMetadata(System.Windows.Visibility.Visible));

        /// <summary>
        /// 値の表示
        /// </summary>
        public static readonly DependencyProperty Input1VisibilityProperty = DependencyProperty.Register("Input1Visibility", typeof(System.Windows.Visibility), typeof(IoIndicator), new FrameworkPropertyMetadata(System.Windows.Visibility.Visible));
        /// <summary>
        /// 値の表示
        /// </summary>
        public static readonly DependencyProperty Input2VisibilityProperty = DependencyProperty.Register("Input2Visibility", typeof(System.Windows.Visibility), typeof(IoIndicator), new FrameworkPropertyMetadata(System.Windows.Visibility.Visible));
        /// <summary>
        /// 値の表示
        /// </summary>
        public static readonly DependencyProperty Input3VisibilityProperty = DependencyProperty.Register("Input3Visibility", typeof(System.Windows.Visibility), typeof(IoIndicator), new FrameworkPropertyMetadata(System.Windows.Visibility.Visible));
        /// <summary>
        /// 値の表示
        /// </summary>
        public static readonly DependencyProperty Input4VisibilityProperty = DependencyProperty.Register("Input4Visibility", typeof(System.Windows.Visibility), typeof(IoIndicator), new FrameworkPropertyMetadata(System.Windows.Visibility.Visible));

        /// <summary>
        /// ケーブルカラー
        /// </summary>
        public static readonly DependencyProperty Output1CableColor1Property = DependencyProperty.Register("Output1CableColor1", typeof(Brush), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// ケーブルカラー
        /// </summary>
        public static readonly DependencyProperty Output1CableColor2Property = DependencyProperty.Register("Output1CableColor2", typeof(Brush), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// ケーブルカラー
        /// </summary>
        public static readonly DependencyProperty Output3CableColor1Property = DependencyProperty.Register("Output3CableColor1", typeof(Brush), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// ケーブルカラー
        /// </summary>
        public static readonly DependencyProperty Output3CableColor2Property = DependencyProperty.Register("Output3CableColor2", typeof(Brush), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// ケーブルカラー
        /// </summary>
        public static readonly DependencyProperty Input1CableColor1Property = DependencyProperty.Register("Input1CableColor1", typeof(Brush), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// ケーブルカラー
        /// </summary>
        public static readonly DependencyProperty Input1CableColor2Property = DependencyProperty.Register("Input1CableColor2", typeof(Brush), typeof(IoIndicator), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// 文字列
        /// </summary>
        public static readonly DependencyProperty Output1TextProperty = DependencyProperty.Register("Output1Text", typeof(string), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// 文字列
        /// </summary>
        public static readonly DependencyProperty Input1TextProperty = DependencyProperty.Register("Input1Text", typeof(string), typeof(IoIndicator), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// 値の表示
        /// </summary>
        public static readonly DependencyProperty PresetVisibilityProperty = DependencyProperty.Register("PresetVisibility", typeof(System.Windows.Visibility), typeof(IoIndicator), new FrameworkPropertyMetadata(System.Windows.Visibility.Visible));

        /// <summary>
        /// フォース機能表示使用
        /// </summary>
        public static readonly DependencyProperty IsForceInputOutputEnabledProperty = DependencyProperty.Register("IsForceInputOutputEnabled", typeof(bool), typeof(IoIndicator), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// 表示
        /// </summary>
        public static readonly DependencyProperty ForceOutput1OnCommandProperty = DependencyProperty.Register("ForceOutput1OnCommand", typeof(DelegateCommand), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// 表示
        /// </summary>
        public static readonly DependencyProperty ForceOutput2OnCommandProperty = DependencyProperty.Register("ForceOutput2OnCommand", typeof(DelegateCommand), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// 表示
        /// </summary>
        public static readonly DependencyProperty ForceOutput3OnCommandProperty = DependencyProperty.Register("ForceOutput3OnCommand", typeof(DelegateCommand), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// 表示
        /// </summary>
        public static readonly DependencyProperty ForceOutput4OnCommandProperty = DependencyProperty.Register("ForceOutput4OnCommand", typeof(DelegateCommand), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// 表示
        /// </summary>
        public static readonly DependencyProperty ForceOutput1OffCommandProperty = DependencyProperty.Register("ForceOutput1OffCommand", typeof(DelegateCommand), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// 表示
        /// </summary>
        public static readonly DependencyProperty ForceOutput2OffCommandProperty = DependencyProperty.Register("ForceOutput2OffCommand", typeof(DelegateCommand), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// 表示
        /// </summary>
        public static readonly DependencyProperty ForceOutput3OffCommandProperty = DependencyProperty.Register("ForceOutput3OffCommand", typeof(DelegateCommand), typeof(IoIndicator), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// 表示
        /// </summary>
        public static readonly DependencyProperty ForceOutput4OffCommandProperty = DependencyProperty.Register("ForceOutput4OffCommand", typeof(DelegateCommand), typeof(IoIndicator), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsOutput1
        {
            // GetValue returns the effective value. It reads a local value, a binding result or a
            // style setter in the same way, and falls back to the registered default of false when
            // none is set.
            get { return (bool)GetValue(IsOutput1Property); }
            // Bindings and styles call SetValue directly and skip this setter, so logic added here
            // would not run for them. Change handling belongs in a property-changed callback
            // passed to the FrameworkPropertyMetadata.
            set { SetValue(IsOutput1Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsOutput2
        {
            // The name "IsOutput2" given at registration must stay equal to this property's name,
            // because XAML attributes and bindings look the dependency property up by that name.
            get { return (bool)GetValue(IsOutput2Property); }
            // A local value set here replaces a one-way binding on the same property. With a
            // two-way binding, the value is written back to the binding source instead.
            set { SetValue(IsOutput2Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsOutput3
        {
            // No coercion or validation callback is registered, so any bool is stored as given.
            get { return (bool)GetValue(IsOutput3Property); }
            // The four outputs share one pattern: a static field, a registration under a unique
            // name on this owner type, and a wrapper like this one.
            set { SetValue(IsOutput3Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsOutput4
        {
            // The cast to bool is an unboxing. It cannot meet null, because the registration fixes
            // both the type and the default.
            get { return (bool)GetValue(IsOutput4Property); }
            // Setting the value it already has raises no change notification, since the property
            // system compares the old and new effective values.
            set { SetValue(IsOutput4Property, value); }
        }

        /// <summary>
        /// 表示（赤色、オレンジ・赤色の場合）
        /// </summary>
        public Brush Output1CableColor1
        {
            // The brush default is null, so until a consumer supplies a brush, anything bound to
            // it receives null. Used as a Fill or Background, a null brush paints nothing.
            get { return (Brush)GetValue(Output1CableColor1Property); }
            set { SetValue(Output1CableColor1Property, value); }
        }
        /// <summary>
        /// 表示（オレンジ・赤色の場合）
        /// </summary>
        public Brush Output1CableColor2
        {
            // Nothing links this brush to Output1CableColor1: each brush of the pair is set, bound
            // and reset on its own.
            get { return (Brush)GetValue(Output1CableColor2Property); }
            set { SetValue(Output1CableColor2Property, value); }
        }
        /// <summary>
        /// 表示（黒色、黒・緑色の場合）
        /// </summary>
        public Brush Output3CableColor1
        {
            // Among the outputs, only outputs 1 and 3 have cable brushes; there is no brush
            // property for outputs 2 or 4 to bind.
            get { return (Brush)GetValue(Output3CableColor1Property); }
            set { SetValue(Output3CableColor1Property, value); }
        }

        /// <summary>
        /// 表示（黒・緑色の場合）
        /// </summary>
        public Brush Output3CableColor2
        {
            // SetValue checks the type: a value that is not a Brush makes it throw
            // ArgumentException. A binding that delivers a mismatched type ends in a binding error
            // instead.
            get { return (Brush)GetValue(Output3CableColor2Property); }
            set { SetValue(Output3CableColor2Property, value); }
        }

        /// <summary>
        /// 表示（赤色、オレンジ・赤色の場合）
        /// </summary>
        public Brush Input1CableColor1
        {
            // This is the only input with brushes. HLGIoIndicator registers a property with the
            // same name, which is allowed because each registration belongs to its own owner type.
            get { return (Brush)GetValue(Input1CableColor1Property); }
            set { SetValue(Input1CableColor1Property, value); }
        }
        /// <summary>
        /// 表示（オレンジ・赤色の場合）
        /// </summary>
        public Brush Input1CableColor2
        {
            // It defaults to null like the other brushes, so a single brush can be supplied while
            // this one stays unset.
            get { return (Brush)GetValue(Input1CableColor2Property); }
            set { SetValue(Input1CableColor2Property, value); }
        }

        /// <summary>
        /// 文字列
        /// </summary>
        public string Output1Text
        {
            // The default is null, so a text element bound to it shows nothing until a string is
            // set.
            get { return (string)GetValue(Output1TextProperty); }
            // Only output 1 and input 1 carry a label; no other channel has a text property.
            set { SetValue(Output1TextProperty, value); }
        }

        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsInput1
        {
            // Input states are independent of output states: nothing in this class ties any
            // IsInput flag to an IsOutput flag or to the forced flags.
            get { return (bool)GetValue(IsInput1Property); }
            set { SetValue(IsInput1Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsInput2
        {
            // The default is false, so an input reads as off until a value or binding arrives.
            get { return (bool)GetValue(IsInput2Property); }
            set { SetValue(IsInput2Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsInput3
        {
            // Same pattern as the other inputs: the registered name, the field and the wrapper
            // name must all match.
            get { return (bool)GetValue(IsInput3Property); }
            set { SetValue(IsInput3Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsInput4
        {
            // The last of the four inputs; there is no fifth input property.
            get { return (bool)GetValue(IsInput4Property); }
            set { SetValue(IsInput4Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsForceOutput1
        {
            // The forced flag is stored apart from IsOutput1, so a view can show both the forced
            // mark and the current state. Setting one never changes the other.
            get { return (bool)GetValue(IsForceOutput1Property); }
            set { SetValue(IsForceOutput1Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsForceOutput2
        {
            // The default is false, so the output reads as not forced until the owner supplies a
            // value.
            get { return (bool)GetValue(IsForceOutput2Property); }
            set { SetValue(IsForceOutput2Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsForceOutput3
        {
            // This is a plain flag: setting it starts no command. Forcing is requested only
            // through the ForceOutput commands, which the owner supplies.
            get { return (bool)GetValue(IsForceOutput3Property); }
            set { SetValue(IsForceOutput3Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsForceOutput4
        {
            // Nothing here keeps this flag and ForceOutput4On/OffCommand in step; the owner has to
            // update the flag after running a command.
            get { return (bool)GetValue(IsForceOutput4Property); }
            set { SetValue(IsForceOutput4Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsForceInput1
        {
            // Forced inputs have a state flag but no on/off commands; only outputs 1 to 4 get
            // force commands.
            get { return (bool)GetValue(IsForceInput1Property); }
            set { SetValue(IsForceInput1Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsForceInput2
        {
            // The default is false, like every bool property registered here.
            get { return (bool)GetValue(IsForceInput2Property); }
            set { SetValue(IsForceInput2Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsForceInput3
        {
            // Reading it costs only a property-system lookup, so bindings may poll it freely.
            get { return (bool)GetValue(IsForceInput3Property); }
            set { SetValue(IsForceInput3Property, value); }
        }
        /// <summary>
        /// 入出力状態
        /// </summary>
        public bool IsForceInput4
        {
            // The last forced-input flag; the forced flags total eight, four for outputs and four
            // for inputs.
            get { return (bool)GetValue(IsForceInput4Property); }
            set { SetValue(IsForceInput4Property, value); }
        }
        /// <summary>
        /// プリセット状態
        /// </summary>
        public bool IsPreset
        {
            // IsPreset carries the state and PresetVisibility carries whether it is shown. The two
            // are independent, and each must be set on its own.
            get { return (bool)GetValue(IsPresetProperty); }
            set { SetValue(IsPresetProperty, value); }
        }

        /// <summary>
        /// 値の表示
        /// </summary>
        public System.Windows.Visibility Output1Visibility
        {
            // The default is Visible, so every channel is shown unless a consumer sets Hidden or
            // Collapsed. The value is handed unchanged to whatever binds it.
            get { return (System.Windows.Visibility)GetValue(Output1VisibilityProperty); }
            set { SetValue(Output1VisibilityProperty, value); }
        }
        /// <summary>
        /// 値の表示
        /// </summary>
        public System.Windows.Visibility Output2Visibility
        {
            // For anything bound to this, Hidden keeps the element's layout space while Collapsed
            // releases it.
            get { return (System.Windows.Visibility)GetValue(Output2VisibilityProperty); }
            set { SetValue(Output2VisibilityProperty, value); }
        }
        /// <summary>
        /// 値の表示
        /// </summary>
        public System.Windows.Visibility Output3Visibility
        {
            // Visibility is an enum, so the unboxing cast cannot meet null.
            get { return (System.Windows.Visibility)GetValue(Output3VisibilityProperty); }
            set { SetValue(Output3VisibilityProperty, value); }
        }
        /// <summary>
        /// 値の表示
        /// </summary>
        public System.Windows.Visibility Output4Visibility
        {
            // Each output has its own visibility, so outputs can be hidden one at a time, for
            // example showing outputs 1 to 3 with output 4 Collapsed.
            get { return (System.Windows.Visibility)GetValue(Output4VisibilityProperty); }
            set { SetValue(Output4VisibilityProperty, value); }
        }

        /// <summary>
        /// 値の表示
        /// </summary>
        public System.Windows.Visibility Input1Visibility
        {
            // The input visibilities mirror the output ones: four properties, all defaulting to
            // Visible.
            get { return (System.Windows.Visibility)GetValue(Input1VisibilityProperty); }
            set { SetValue(Input1VisibilityProperty, value); }
        }
        /// <summary>
        /// 値の表示
        /// </summary>
        public System.Windows.Visibility Input2Visibility
        {
            // Hiding a channel does not clear its state flags; IsInput2 keeps its value while
            // hidden.
            get { return (System.Windows.Visibility)GetValue(Input2VisibilityProperty); }
            set { SetValue(Input2VisibilityProperty, value); }
        }
        /// <summary>
        /// 値の表示
        /// </summary>
        public System.Windows.Visibility Input3Visibility
        {
            // Any Visibility value is accepted, because no validation callback is registered.
            get { return (System.Windows.Visibility)GetValue(Input3VisibilityProperty); }
            set { SetValue(Input3VisibilityProperty, value); }
        }
        /// <summary>
        /// 値の表示
        /// </summary>
        public System.Windows.Visibility Input4Visibility
        {
            // The last input visibility; there are eight channel visibilities in all, plus
            // PresetVisibility.
            get { return (System.Windows.Visibility)GetValue(Input4VisibilityProperty); }
            set { SetValue(Input4VisibilityProperty, value); }
        }

        /// <summary>
        /// 値の表示
        /// </summary>
        public System.Windows.Visibility PresetVisibility
        {
            // The default is Visible, so the preset part is shown unless the owner hides it.
            get { return (System.Windows.Visibility)GetValue(PresetVisibilityProperty); }
            set { SetValue(PresetVisibilityProperty, value); }
        }

        /// <summary>
        /// フォース機能表示使用
        /// </summary>
        public bool IsForceInputOutputEnabled
        {
            // The default is false, so the force feature starts off. The flag only carries the
            // setting: this class does not use it to enable or disable the commands.
            get { return (bool)GetValue(IsForceInputOutputEnabledProperty); }
            set { SetValue(IsForceInputOutputEnabledProperty, value); }
        }

        /// <summary>
        /// 表示
        /// </summary>
        public DelegateCommand ForceOutput1OnCommand
        {
            // It is typed as DelegateCommand rather than ICommand, so only that type or a subclass
            // can be assigned. SetValue rejects other command types with ArgumentException.
            get { return (DelegateCommand)GetValue(ForceOutput1OnCommandProperty); }
            // The default is null. A command source bound to a null command stays enabled but runs
            // nothing when invoked.
            set { SetValue(ForceOutput1OnCommandProperty, value); }
        }
        /// <summary>
        /// 表示
        /// </summary>
        public DelegateCommand ForceOutput2OnCommand
        {
            // The control never invokes these commands itself; it only passes the instances
            // supplied by the owner on to its XAML.
            get { return (DelegateCommand)GetValue(ForceOutput2OnCommandProperty); }
            set { SetValue(ForceOutput2OnCommandProperty, value); }
        }
        /// <summary>
        /// 表示
        /// </summary>
        public DelegateCommand ForceOutput3OnCommand
        {
            // The on and off commands are separate, four of each, so each output and direction can
            // carry its own command or be left null.
            get { return (DelegateCommand)GetValue(ForceOutput3OnCommandProperty); }
            set { SetValue(ForceOutput3OnCommandProperty, value); }
        }
        /// <summary>
        /// 表示
        /// </summary>
        public DelegateCommand ForceOutput4OnCommand
        {
            // Assigning a new command replaces the old reference in the property system; nothing
            // here releases or disposes the previous one.
            get { return (DelegateCommand)GetValue(ForceOutput4OnCommandProperty); }
            set { SetValue(ForceOutput4OnCommandProperty, value); }
        }
        /// <summary>
        /// 表示
        /// </summary>
        public DelegateCommand ForceOutput1OffCommand
        {
            // The off commands follow the same rules as the on commands: null by default and typed
            // as DelegateCommand.
            get { return (DelegateCommand)GetValue(ForceOutput1OffCommandProperty); }
            set { SetValue(ForceOutput1OffCommandProperty, value); }
        }
        /// <summary>
        /// 表示
        /// </summary>
        public DelegateCommand ForceOutput2OffCommand
        {
            // The on and off commands for one output are independent, so an owner may supply only
            // one of them.
            get { return (DelegateCommand)GetValue(ForceOutput2OffCommandProperty); }
            set { SetValue(ForceOutput2OffCommandProperty, value); }
        }
        /// <summary>
        /// 表示
        /// </summary>
        public DelegateCommand ForceOutput3OffCommand
        {
            // Only outputs have off commands; the forced input flags have no matching commands.
            get { return (DelegateCommand)GetValue(ForceOutput3OffCommandProperty); }
            set { SetValue(ForceOutput3OffCommandProperty, value); }
        }
        /// <summary>
        /// 表示
        /// </summary>
        public DelegateCommand ForceOutput4OffCommand
        {
            // The last of the eight force commands.
            get { return (DelegateCommand)GetValue(ForceOutput4OffCommandProperty); }
            set { SetValue(ForceOutput4OffCommandProperty, value); }
        }

        /// <summary>
        /// 文字列
        /// </summary>
        public string Input1Text
        {
            // The wrapper sits apart from Output1Text, but its dependency property was registered
            // beside it above; the order of declarations has no effect.
            get { return (string)GetValue(Input1TextProperty); }
            // A null string is accepted and stored as given, which is also the default.
            set { SetValue(Input1TextProperty, value); }
        }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public IoIndicator()
        {
            // This loads the XAML and assigns its named elements, such as mainGrid. Without it,
            // mainGrid would still be null on the next line and the assignment would throw
            // NullReferenceException.
            this.InitializeComponent();

            // Only mainGrid gets this DataContext, so the inner bindings read the control's own
            // properties while the control keeps the DataContext it inherits. Bindings a consumer
            // writes on this control's attributes therefore still resolve against the outer data.
            // Setting this.DataContext instead would redirect those outer bindings to the control
            // itself.
            this.mainGrid.DataContext = this;
        }
    }
}
