using System;
using System.Threading.Tasks;
using System.Windows;

namespace BelriNor.ViewModel.Dialogs
{
	/// <summary>
	/// メッセージ画面関係のViewModelのInterfaceです。
	/// </summary>
	public interface IDialogVm
	{
		/// <summary>
		/// ダイアログを閉じます。
		/// </summary>
		Action CloseDialogWindow { get; set; }

		/// <summary>
		/// メッセージを表示します。
		/// <para>第一引数：表示するメッセージ</para>
		/// <para>第２引数：表示の種類</para>
		/// <para>返戻値：選択したボタンタイプ</para>
		/// </summary>
		Func<string, SolveRex.MessageDialog.MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

		/// <summary>
		/// メッセージを表示します。
		/// <para>第一引数：表示するメッセージ</para>
		/// <para>第２引数：表示の種類</para>
		/// <para>返戻値：選択したボタンタイプ</para>
		/// </summary>
		Func<string, SolveRex.MessageDialog.MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

		/// <summary>
		/// スプラッシュを表示
		/// </summary>
		Action<string, Action> ShowSplash { get; set; }

		/// <summary>
		/// スプラッシュを処理終了
		/// </summary>
		Action CloseSplash { get; set; }

		/// <summary>
		/// スプラッシュが処理終了するまで待機
		/// </summary>
		Func<Task> WaitSplash { get; set; }

		/// <summary>
		/// ダイアログ表示
		/// </summary>
		Action<IDialogVm> ShowDialogWindow { get; set; }

		/// <summary>
		/// ダイアログを開いた時の処理を記述します。
		/// </summary>
		void EnterDialog();

		/// <summary>
		/// ダイアログを閉じる時の処理を記述します。
		/// </summary>
		void ExitDialog();

		/// <summary>
		/// 選択しているデバイスの状態に依存して、変更されるプロパティを更新します。
		/// </summary>
		void SelectedDeviceChanged();
	}
}
