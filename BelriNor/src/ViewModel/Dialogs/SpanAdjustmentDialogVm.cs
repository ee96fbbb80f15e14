/*
 * View model of the span adjustment dialog. The constructor takes the selected device as an
 * HLGController, copies six span values from its DisplaySettings into plain properties, and
 * creates the OK and Cancel commands. OK writes all six values back and closes; Cancel only
 * closes. The host functions it receives through IDialogVm are stored but never called here, and
 * the enter, exit and device-change hooks do no work beyond one log entry.
 */
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model;
using BelriNor.Model.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// スパン調整ダイアログのVMクラス。
    /// 選択中のHL-G2コントローラーの画面表示用設定値(DisplaySettings)のスパン関連項目を編集する。
    /// </summary>
    public class SpanAdjustmentDialogVm : ViewModelBase, IDialogVm
    {
        #region フィールド

        /// <summary>
        /// 表示対象となっているコントローラー
        /// </summary>
        private readonly HLGController controller;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SpanAdjustmentDialogVm()
        {
            // Both commands end by calling CloseDialogWindow, which the host assigns before the
            // window is shown.
            OkCommand = new DelegateCommand(ExecuteOkCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);

            // The cast assumes the selected device is an HLGController.
            controller = (HLGController)AppManager.Instance.SelectedDevice;

            // The dialog edits copies; DisplaySettings changes only on OK.
            Span = controller.DisplaySettings.Span;
            // These are auto-properties with no change notification, so their values have to be in
            // place before the view binds. That is why they are filled here in the constructor.
            SpanAdjustmentType = controller.DisplaySettings.SpanAdjustmentType;
            SpanAdjustmentAngle = controller.DisplaySettings.SpanAdjustmentAngle;
            SpanAdjustmentHorizontal = controller.DisplaySettings.SpanAdjustmentHorizontal;
            SpanAdjustmentVertical = controller.DisplaySettings.SpanAdjustmentVertical;
            SpanAdjustmentHypotenuse = controller.DisplaySettings.SpanAdjustmentHypotenuse;
        }

        #endregion

        #region プロパティ

        #region コマンド

        /// <summary>
        /// OKボタンコマンド
        /// </summary>
        public DelegateCommand OkCommand { get; private set; }

        /// <summary>
        /// 左上×ボタンまたはキャンセルボタンコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        #endregion

        #region バインディングプロパティ

        /// <summary>
        /// スパン
        /// </summary>
        public double Span { get; set; }

        /// <summary>
        /// スパン調整種別
        /// </summary>
        public HLG2SpanAdjustmentTypes SpanAdjustmentType { get; set; }

        /// <summary>
        /// スパン調整種別の配列
        /// </summary>
        public List<HLG2SpanAdjustmentTypes> SpanAdjustmentTypeItems =>
            Enum.GetValues(typeof(HLG2SpanAdjustmentTypes)).Cast<HLG2SpanAdjustmentTypes>().ToList();

        /// <summary>
        /// スパン調整の角度
        /// </summary>
        public double SpanAdjustmentAngle { get; set; }

        /// <summary>
        /// スパン調整の水平
        /// </summary>
        public double SpanAdjustmentHorizontal { get; set; }

        /// <summary>
        /// スパン調整の垂直
        /// </summary>
        public double SpanAdjustmentVertical { get; set; }

        /// <summary>
        /// スパン調整の斜辺
        /// </summary>
        public double SpanAdjustmentHypotenuse { get; set; }

        #endregion

        #endregion

        /// <summary>
        /// ダイアログを閉じるメソッド
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// These host functions are set by MainWindowVm.ShowDialogWindow through IDialogVm before
        /// the window opens. This dialog does not call any of them.
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        public Action<string, Action> ShowSplash { get; set; }

        public Action CloseSplash { get; set; }

        public Func<Task> WaitSplash { get; set; }

        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// There is nothing to load on entry, because all state is read in the constructor.
        /// </summary>
        public void EnterDialog()
        {
        }

        /// <summary>
        /// There is nothing to release on exit either.
        /// </summary>
        public void ExitDialog()
        {
        }

        /// <summary>
        /// Only a warning is logged; the dialog keeps editing the controller it captured at
        /// construction.
        /// </summary>
        public void SelectedDeviceChanged()
        {
            AldaTia.Logs.ConetLog.Print(
                AldaTia.Logs.LogLevels.Warn,
                AldaTia.Logs.LogTypes.Ldc_Info,
                "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        #region コマンドのメソッド

        /// <summary>
        /// OKコマンドの実行メソッド。編集した値を画面表示用設定値に反映して閉じる。
        /// </summary>
        private void ExecuteOkCommand()
        {
            // Writes back the same six fields the constructor read, so an untouched dialog leaves
            // DisplaySettings with the values it already had.
            controller.DisplaySettings.Span = Span;
            controller.DisplaySettings.SpanAdjustmentType = SpanAdjustmentType;
            controller.DisplaySettings.SpanAdjustmentAngle = SpanAdjustmentAngle;
            controller.DisplaySettings.SpanAdjustmentHorizontal = SpanAdjustmentHorizontal;
            controller.DisplaySettings.SpanAdjustmentVertical = SpanAdjustmentVertical;
            controller.DisplaySettings.SpanAdjustmentHypotenuse = SpanAdjustmentHypotenuse;
            // The window closes only after every value has been stored.
            CloseDialogWindow();
        }

        /// <summary>
        /// キャンセルコマンドの実行メソッド
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // The edited properties are dropped with the view model, and nothing is written to the
            // controller.
            CloseDialogWindow();
        }

        #endregion
    }
}
