/*
 * Shows a modal message box as a WPF window, with a chosen button set, an icon and optional button
 * captions. ShowDialog and ShowDialogEx build the dialog, and its constructor turns the message
 * kind into a button set, creates only that set's commands and focuses the default button. They
 * then set the icon, block in Window.ShowDialog until the window closes, and return Result. Each
 * command stores its result and closes through the hiding Close, which sets a flag so OnClosing
 * keeps it; any other close replaces Result with a default taken from the button set.
 * OnSourceInitialized strips the title bar icon and the resize menu entries once the native handle
 * exists.
 */
using SolveRex.ViewModel;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SolveRex {
	public partial class MessageDialog : Window {

		/// <summary>
		/// Win32 values for the extended window style index, the modal-frame style bit, the
		/// SetWindowPos flags and the WM_SETICON message used in OnSourceInitialized.
		/// </summary>
		private const int GWLEXSTYLE = -20;
		private const int WSEXDLGMODALFRAME = 0x00000001;
		private const int SWPNOSIZE = 0x0001;
		private const int SWPNOMOVE = 0x0002;
		private const int SWPNOZORDER = 0x0004;
		private const int SWPFRAMECHANGED = 0x0020;
		private const int WMSETICON = 0x0080;
		private const int WSEXTOOLWINDOW = 0x0080; // tool window - small title bar, not shown in taskbar and not in alt-tab
		
		/// <summary>
		/// Win32 system menu command IDs and EnableMenuItem flags used by SetNoResize.
		/// </summary>
		private const UInt32 MFBYCOMMAND = 0x00000000;
		private const UInt32 MFDISABLED = 0x00000002;
		private const UInt32 SCMAXIMIZE = 0xF030;
		private const UInt32 SCMINIMIZE = 0xF020;
		private const UInt32 SCRESTORE = 0xF120;
		private const UInt32 SCSIZE = 0xF000; // resize or restore button

		/// <summary>
		/// Set by the command handlers, or by OnClosing when the window closes some other way.
		/// </summary>
		private MessageBoxResult result;
		/// <summary>
		/// Becomes true only in this class's Close, which tells OnClosing that Result was already
		/// chosen by a button.
		/// </summary>
		private bool close;
		/// <summary>
		/// Holds the button set after ButtonsOf, so it is always None, OK, YesNo, OkCancel or
		/// YesNoCancel, and never a message kind like Error.
		/// </summary>
		private MessageTypes messageTypes;
		/// <summary>
		/// Taken from the window resources in the constructor and started by SetDialogIcon for the
		/// Loading icon.
		/// </summary>
		private Storyboard loadingAnimation;
		
		[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
		private static extern int GetWindowLong(IntPtr hwnd, int index);
		
		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);
		
		[DllImport("user32.dll", EntryPoint = "SetWindowPos")]
		private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		private static extern IntPtr SendMessage(IntPtr hwnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

		private static class NativeMethods{
			[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
			internal static extern int GetWindowLong(IntPtr hwnd, int index);

			[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
			internal static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

			[DllImport("user32.dll", EntryPoint = "SetWindowPos")]
			internal static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

			[DllImport("user32.dll", EntryPoint = "SendMessage")]
			internal static extern IntPtr SendMessage(IntPtr hwnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

			[DllImport("user32.dll")]
			internal static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

			[DllImport("user32.dll")]
			internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		}

		/// <summary>
		/// Button sets, and message kinds that imply a button set and an icon (see ButtonsOf, IconOf).
		/// </summary>
		public enum MessageTypes{
			None,
			OK,
			YesNo,
			OkCancel,
			YesNoCancel,
			/// <summary>
			/// The aliases share their target's value, so a switch on OK also handles Message, and
			/// likewise for the other pairs.
			/// </summary>
			Message = OK,
			TwoButtonWithMessage = YesNo,
			ThreeButtonsWithCancel = YesNoCancel,
			/// <summary>
			/// Error comes after ThreeButtonsWithCancel (4), so it gets 5, and Warning, Information
			/// and Question get 6 to 8, apart from every button set that ButtonsOf passes through.
			/// </summary>
			Error,
			Warning,
			Information,
			Notice = Information,
			Question,
			Confirm = Question
		}

		/// <summary>
		/// Chooses which button gets focus. A button the set lacks falls back to the set's first
		/// button, and Default behaves like Yes.
		/// </summary>
		public enum DefaultButton{
			Yes,
			No,
			Cancel,
			Default
		}

		/// <summary>
		/// MessageBoxのIcon指定用列挙型
		/// </summary>
		public enum MessageBoxIcon{
			/// <summary>
			/// アイコンなし。
			/// </summary>
			None,
			/// <summary>
			/// 関連情報を含むメッセージを伝えるアイコン。
			/// </summary>
			Asterisk,
			/// <summary>
			/// 致命的なエラーメッセージを伝えるアイコン。結果によっては、システムが異常終了する危険性があることを表します。
			/// </summary>
			Error,
			/// <summary>
			/// 操作上の問題発生の可能性を伝えるアイコン。
			/// </summary>
			Exclamation,
			/// <summary>
			/// Errorと同様。
			/// </summary>
			Hand,
			/// <summary>
			/// Asteriskと同様。
			/// </summary>
			Information,
			/// <summary>
			/// 疑問符を含んだメッセージを伝えるアイコン。
			/// </summary>
			Question,
			/// <summary>
			/// Exclamationと同様。
			/// </summary>
			Warning,
			/// <summary>
			/// ウエイトアイコン。
			/// </summary>
			Loading
		}

		/// <summary>
		/// Builds the dialog, wiring a command only for each button in the resolved button set and
		/// focusing one of them; icon and text are set afterwards by the static helpers.
		/// </summary>
		public MessageDialog(
			MessageTypes type,
			Window owner,
			DefaultButton defaultButton
		){
			InitializeComponent();
			Owner = owner;
			this.Loaded += MessageDialog_Loaded;
			// From here on, the message kind is lost: for example, Error becomes OK, and
			// messageTypes stores only the button set.
			type = ButtonsOf(type);

			switch (type) {
				// With no buttons, all four commands stay null, so only the window frame or Close
				// can end the dialog, and Result then stays None.
				case MessageTypes.None:
					this.YesCommand = null;
					this.NoCommand = null;
					this.OkCommand = null;
					this.CancelCommand = null;
					break;
				case MessageTypes.OK:
					this.YesCommand = null;
					this.NoCommand = null;
					this.OkCommand = new DelegateCommand(ExecuteOkCommand);
					this.CancelCommand = null;
					OKButton.Focus();
				break;
				case MessageTypes.YesNo:
					this.YesCommand = new DelegateCommand(ExecuteYesCommand);
					this.NoCommand = new DelegateCommand(ExecuteNoCommand);
					this.OkCommand = null;
					this.CancelCommand = null;
					switch (defaultButton) {
						case DefaultButton.Yes:
							YesButton.Focus();
							break;
						case DefaultButton.No:
							NoButton.Focus();
							break;
						case DefaultButton.Cancel:
							YesButton.Focus();
							break;
						default:
							YesButton.Focus();
							break;
					}
					break;
				case MessageTypes.OkCancel:
					this.YesCommand = null;
					this.NoCommand = null;
					this.OkCommand = new DelegateCommand(ExecuteOkCommand);
					this.CancelCommand = new DelegateCommand(ExecuteCancelCommand);
					switch (defaultButton) {
						case DefaultButton.Yes:
							OKButton.Focus();
							break;
						case DefaultButton.No:
							OKButton.Focus();
							break;
						case DefaultButton.Cancel:
							CancelButton.Focus();
							break;
						default:
							OKButton.Focus();
							break;
					}
					break;
				case MessageTypes.YesNoCancel:
					this.YesCommand = new DelegateCommand(ExecuteYesCommand);
					this.NoCommand = new DelegateCommand(ExecuteNoCommand);
					this.OkCommand = null;
					this.CancelCommand = new DelegateCommand(ExecuteCancelCommand);
					switch (defaultButton) {
						case DefaultButton.Yes:
							YesButton.Focus();
							break;
						case DefaultButton.No:
							NoButton.Focus();
							break;
						case DefaultButton.Cancel:
							CancelButton.Focus();
							break;
						default:
							YesButton.Focus();
							break;
					}
					break;
			}

			messageTypes = type;
			// This must run before SetDialogIcon, which starts this storyboard for the Loading
			// icon.
			loadingAnimation = (Storyboard)(this.Resources["LoadingAnimation"]);
			
		}

		public MessageBoxResult Result {
			get {
				return result;
			}
            // Protected, so outside code only reads it, and the command handlers and OnClosing
            // write it.
            protected set
            {
                result = value;
            }

		}

		/// <summary>
		/// Each command is a dependency property defaulting to null. The constructor leaves it null
		/// when its button isn't in the set.
		/// </summary>
		public DelegateCommand YesCommand
		{
			get { return (DelegateCommand)GetValue(YesCommandProperty); }
			set { SetValue(YesCommandProperty, value); }
		}
		public static readonly DependencyProperty YesCommandProperty =
			DependencyProperty.Register("YesCommand", typeof(DelegateCommand), typeof(MessageDialog), new PropertyMetadata(null));

		public DelegateCommand NoCommand
		{
			get { return (DelegateCommand)GetValue(NoCommandProperty); }
			set { SetValue(NoCommandProperty, value); }
		}
		public static readonly DependencyProperty NoCommandProperty =
			DependencyProperty.Register("NoCommand", typeof(DelegateCommand), typeof(MessageDialog), new PropertyMetadata(null));

		public DelegateCommand OkCommand
		{
			get { return (DelegateCommand)GetValue(OkCommandProperty); }
			set { SetValue(OkCommandProperty, value); }
		}
		public static readonly DependencyProperty OkCommandProperty =
			DependencyProperty.Register("OkCommand", typeof(DelegateCommand), typeof(MessageDialog), new PropertyMetadata(null));

		public DelegateCommand CancelCommand
		{
			get { return (DelegateCommand)GetValue(CancelCommandProperty); }
			set { SetValue(CancelCommandProperty, value); }
		}
		public static readonly DependencyProperty CancelCommandProperty =
			DependencyProperty.Register("CancelCommand", typeof(DelegateCommand), typeof(MessageDialog), new PropertyMetadata(null));

        /// <summary>
        /// Example: ShowDialog(MessageTypes.Error, "Failed", owner) gives one OK button and, since
        /// iconType is None, the Error icon from IconOf. The icon is worked out from the original
        /// type, not the mapped button set, so the kind still picks the picture.
        /// </summary>
        public static MessageBoxResult ShowDialog(MessageTypes type, String message, Window owner, DefaultButton defaultButton = DefaultButton.Yes, String title = "", MessageBoxIcon iconType = MessageBoxIcon.None)
        {
            // The nested initializer sets Text on the existing message element rather than
            // replacing it.
            MessageDialog d = new MessageDialog(type, owner, defaultButton) {
                Title = title, 
                message = { Text = message }
            };

            SetDialogIcon(d, iconType == MessageBoxIcon.None ? IconOf(type) : iconType);

            // This is Window.ShowDialog on the instance. It blocks until the dialog closes, so
            // Result is final when read below.
            d.ShowDialog();
            return d.Result;
        }

        /// <summary>
        /// Shows the dialog with custom captions, given in button order, for the resolved set. The
        /// focus always follows DefaultButton.Yes. buttonContents must be non-null because its
        /// Length is read. An empty string keeps that button's default caption.
        /// </summary>
        public static MessageBoxResult ShowDialogEx(MessageTypes type, String message, Window owner, String[] buttonContents, MessageBoxIcon iconType = MessageBoxIcon.None)
        {
            MessageDialog d = new MessageDialog(type, owner, DefaultButton.Yes);
            d.message.Text = message;
            SetDialogIcon(d, iconType == MessageBoxIcon.None ? IconOf(type) : iconType);

            // This switches on the mapped button set, so a Question kind uses the YesNo case. If
            // the array has fewer entries than the set has buttons, no caption is changed. For
            // example, YesNoCancel with { "Save", "Discard" } keeps all three defaults.
            switch (d.messageTypes)
            {
                case MessageTypes.OK:
                    if (buttonContents.Length >= 1 && buttonContents[0] != String.Empty)
                    {
                        d.OKButton.Content = buttonContents[0];
                    }
                    break;

                case MessageTypes.YesNo:
                    if (buttonContents.Length >= 2)
                    {
                        if (buttonContents[0] != String.Empty)
                        {
                            d.YesButton.Content = buttonContents[0];
                        }

                        if (buttonContents[1] != String.Empty)
                        {
                            d.NoButton.Content = buttonContents[1];
                        }
                    }
                    break;

                case MessageTypes.OkCancel:
                    if (buttonContents.Length >= 2)
                    {
                        if (buttonContents[0] != String.Empty)
                        {
                            d.OKButton.Content = buttonContents[0];
                        }

                        if (buttonContents[1] != String.Empty)
                        {
                            d.CancelButton.Content = buttonContents[1];
                        }
                    }
                    break;

                case MessageTypes.YesNoCancel:
                    if (buttonContents.Length >= 3)
                    {
                        if (buttonContents[0] != String.Empty)
                        {
                            d.YesButton.Content = buttonContents[0];
                        }

                        if (buttonContents[1] != String.Empty)
                        {
                            d.NoButton.Content = buttonContents[1];
                        }

                        if (buttonContents[2] != String.Empty)
                        {
                            d.CancelButton.Content = buttonContents[2];
                        }
                    }
                    break;
            }

            d.ShowDialog();

            return d.Result;
        }

		/*
		 * サイズ変更を禁止設定
		 */
		public void SetNoResize(){
			IntPtr m_hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			IntPtr systemMenu = NativeMethods.GetSystemMenu(m_hWnd, false);
			// MFBYCOMMAND is zero, so passing MFDISABLED alone makes the second argument a command
			// ID, not a menu position.
			NativeMethods.EnableMenuItem(systemMenu, SCMAXIMIZE, MFDISABLED);  // maximize
			NativeMethods.EnableMenuItem(systemMenu, SCSIZE, MFDISABLED);       // resize
			NativeMethods.EnableMenuItem(systemMenu, SCMINIMIZE, MFDISABLED);   // minimize
			NativeMethods.EnableMenuItem(systemMenu, SCRESTORE, MFDISABLED);    // restore
		}
		
		/// <summary>
		/// This hides Window.Close rather than overriding it, so only calls made through a
		/// MessageDialog reference set the flag. A close through a Window reference or from the
		/// title bar leaves it false.
		/// </summary>
		public new void Close(){
			close = true;
			base.Close();
		}
		
		/// <summary>
		/// When no button closed the window, Result becomes the button set's default. YesNo gives
		/// No, OkCancel gives Cancel, and OK, YesNoCancel and None give None.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e){
			if (!close)
			{
				Result =
					messageTypes == MessageTypes.YesNo ?
						MessageBoxResult.No :
					messageTypes == MessageTypes.OkCancel ?
						MessageBoxResult.Cancel :
						MessageBoxResult.None;
			}
			base.OnClosing(e);
		}
		
		/// <summary>
		/// Runs once the HWND exists, which the style, icon and system menu changes all need.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e){
			base.OnSourceInitialized(e);
		    IntPtr hwnd = new WindowInteropHelper(this).Handle;
			int extendedStyle = GetWindowLong(hwnd, GWLEXSTYLE);
			// Adds the modal-frame style bit to the existing extended style and keeps the other
			// bits.
			SetWindowLong(hwnd, GWLEXSTYLE, extendedStyle | WSEXDLGMODALFRAME);
			// Sending WM_SETICON with a null icon, first for the large slot (wParam 1) and then
			// for the small slot (0), removes the title bar icon.
			SendMessage(hwnd, WMSETICON, new IntPtr(1), IntPtr.Zero);
			SendMessage(hwnd, WMSETICON, IntPtr.Zero, IntPtr.Zero);
			// update the window frame after having modified extended style
			// otherwise custom frame remains partially visible
			SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0,
			             SWPNOSIZE | SWPNOMOVE | SWPNOZORDER | SWPFRAMECHANGED);
			// 最大化、サイズ変更を禁止
			SetNoResize();
		}
		
		/// <summary>
		/// The button set of a message kind: errors, warnings and information have OK, questions
		/// Yes and No. A button set stands for itself.
		/// </summary>
		private static MessageTypes ButtonsOf(MessageTypes type){
			switch (type){
				case MessageTypes.Error:
				case MessageTypes.Warning:
				case MessageTypes.Information:
					return MessageTypes.OK;
				case MessageTypes.Question:
					return MessageTypes.YesNo;
				default:
					return type;
			}
		}

		/// <summary>
		/// The icon of a message kind; a plain button set has none.
		/// </summary>
		private static MessageBoxIcon IconOf(MessageTypes type){
			// IconOf reads the unmapped kind, which ShowDialog passes in. Button sets such as OK
			// or YesNo fall to the default and get no icon.
			switch (type){
				case MessageTypes.Error:
					return MessageBoxIcon.Error;
				case MessageTypes.Warning:
					return MessageBoxIcon.Warning;
				case MessageTypes.Information:
					return MessageBoxIcon.Information;
				case MessageTypes.Question:
					return MessageBoxIcon.Question;
				default:
					return MessageBoxIcon.None;
			}
		}

		/// <summary>
		/// Shows at most one of the two icon elements. Both are collapsed first, so None leaves
		/// neither visible.
		/// </summary>
		private static void SetDialogIcon(MessageDialog dialog, MessageBoxIcon iconType){
			System.Drawing.Icon icon = null;
			dialog.Icon_1.Visibility = System.Windows.Visibility.Collapsed;
			dialog.WaitIcon.Visibility = System.Windows.Visibility.Collapsed;

			switch (iconType){
				case MessageBoxIcon.Asterisk:
					icon = System.Drawing.SystemIcons.Asterisk;
					dialog.Icon_1.Visibility = System.Windows.Visibility.Visible;
					break;
				case MessageBoxIcon.Error:
					icon = System.Drawing.SystemIcons.Error;
					dialog.Icon_1.Visibility = System.Windows.Visibility.Visible;
					break;
				case MessageBoxIcon.Exclamation:
					icon = System.Drawing.SystemIcons.Exclamation;
					dialog.Icon_1.Visibility = System.Windows.Visibility.Visible;
					break;
				case MessageBoxIcon.Hand:
					icon = System.Drawing.SystemIcons.Hand;
					dialog.Icon_1.Visibility = System.Windows.Visibility.Visible;
					break;
				case MessageBoxIcon.Information:
					icon = System.Drawing.SystemIcons.Information;
					dialog.Icon_1.Visibility = System.Windows.Visibility.Visible;
					break;
				case MessageBoxIcon.Question:
					icon = System.Drawing.SystemIcons.Question;
					dialog.Icon_1.Visibility = System.Windows.Visibility.Visible;
					break;
				case MessageBoxIcon.Warning:
					icon = System.Drawing.SystemIcons.Warning;
					dialog.Icon_1.Visibility = System.Windows.Visibility.Visible;
					break;
				// Loading uses the animated wait icon and leaves icon null, so no bitmap is built
				// below.
				case MessageBoxIcon.Loading:
					dialog.loadingAnimation.Begin();
					dialog.WaitIcon.Visibility = System.Windows.Visibility.Visible;
					break;
			}
			if (icon != null){
				// The bitmap is made from a clone, and the clone is disposed once the bitmap
				// source exists. The shared SystemIcons instance is never disposed here.
				icon = (System.Drawing.Icon)icon.Clone();
				dialog.Icon_1.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
					icon.Handle,
					System.Windows.Int32Rect.Empty,
					System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
				icon.Dispose();
			}
		}
		
		private void MessageDialog_Loaded(object sender, RoutedEventArgs e) {
		}
		private void MessageDialog_LocationChanged(object sender, EventArgs e) {
			
		}
		private void MessageDialog_SizeChanged(object sender, SizeChangedEventArgs e) {
		}
		private void MessageDialog_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			// Pressing the left button anywhere on the dialog drags the whole window.
			this.DragMove();
		}
		private void MessageDialog_StateChanged(object sender, EventArgs e) {
			// Mirrors minimize or maximize onto the owner. This needs a non-null Owner.
			Owner.WindowState = this.WindowState;
		}
		/// <summary>
		/// Each handler stores its result before calling this class's Close. That sets the flag, so
		/// OnClosing keeps the result rather than replacing it.
		/// </summary>
		private void ExecuteYesCommand(){
			Result = MessageBoxResult.Yes;
			this.Close();
		}
		private void ExecuteNoCommand(){
			Result = MessageBoxResult.No;
			this.Close();
		}
		private void ExecuteOkCommand(){
			Result = MessageBoxResult.OK;
			this.Close();
		}
		private void ExecuteCancelCommand(){
			Result = MessageBoxResult.Cancel;
			this.Close();
		}
	}
}
