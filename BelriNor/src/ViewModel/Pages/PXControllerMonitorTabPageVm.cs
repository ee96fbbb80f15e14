/*
 * Shows the selected device's live scan, zone intrusion results and IO states, and can record
 * scans to a gzip-serialized file. EnterPage takes the selected device, draws zone set 0, reloads
 * the file list and subscribes PollingFunc to the fast polling event; ExitPage unsubscribes and
 * stops any recording. PollingFunc reads the device on the polling thread and applies the results
 * on the UI thread. While IsLogging is true, each scan read is appended to loggingDatas, which
 * StartLogging clears and StopLogging may save. Choosing a saved file shows its last scan.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace BelriNor.ViewModel.Pages
{
    /// <summary>
    /// PXモニタ画面タブの機能を持つクラス（測距データ・侵入判定・IOの表示と、測距データのファイル記録）。
    /// </summary>
    public class PXControllerMonitorTabPageVm : ViewModelBase, IPageVm
    {
        #region フィールド
        /// <summary>
        /// 記録ファイルの拡張子
        /// </summary>
        private const string LoggingFileExtension = ".pxlog";

        /// <summary>
        /// 記録中の測距データ
        /// </summary>
        private readonly List<PXLoggingData> loggingDatas = new List<PXLoggingData>();

        /// <summary>
        /// Backing field; the IsLogging setter also re-evaluates both logging commands.
        /// </summary>
        private bool isLogging;
        /// <summary>
        /// Holds a bare file name, as listed by UpdateLoggingFiles; LoadLoggingFile joins it to the
        /// folder.
        /// </summary>
        private string selectedLoggingFile;
        #endregion

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public PXControllerMonitorTabPageVm()
        {
            // Both predicates read IsLogging, so exactly one of Start and Stop is enabled at a
            // time.
            StartLoggingCommand = new DelegateCommand(ExecuteStartLoggingCommand, () => !IsLogging);
            StopLoggingCommand = new DelegateCommand(ExecuteStopLoggingCommand, () => IsLogging);
        }

        #region コマンド
        /// <summary>
        /// 記録開始ボタンのコマンド。
        /// </summary>
        public DelegateCommand StartLoggingCommand { get; private set; }

        /// <summary>
        /// 記録停止ボタンのコマンド。
        /// </summary>
        public DelegateCommand StopLoggingCommand { get; private set; }
        #endregion

        #region プロパティ
        /// <summary>
        /// 表示中のデバイス
        /// </summary>
        public ConetDevice ConetDevice { get; private set; }

        /// <summary>
        /// セレクト処理でここにキャストして保持するショートハンドプロパティ。
        /// </summary>
        public PXController PXController => ConetDevice as PXController;

        /// <summary>
        /// 最新の測距データ（グラフ表示用）
        /// </summary>
        public ObservableCollection<PXPoint> ViewPoints { get; private set; }

        /// <summary>
        /// 測距データのゾーンセットの警告区域（グラフ表示用）
        /// </summary>
        public ObservableCollection<PXPoint>[] GraphAreas { get; private set; }

        /// <summary>
        /// 選択した記録ファイルの最後の測距データ（グラフ表示用）
        /// </summary>
        public ObservableCollection<PXPoint> LoggedViewPoints { get; private set; }

        /// <summary>
        /// 警告区域ごとの侵入判定結果
        /// </summary>
        public bool[] AreaIntrusionResults => PXController?.AreaIntrusionResults;

        /// <summary>
        /// 入力状態
        /// </summary>
        public bool[] Inputs => PXController?.Inputs;

        /// <summary>
        /// 出力状態
        /// </summary>
        public bool[] Outputs => PXController?.Outputs;

        /// <summary>
        /// 記録中かどうか
        /// </summary>
        public bool IsLogging
        {
            get => isLogging;
            private set
            {
                isLogging = value;
                OnPropertyChanged(() => IsLogging);
                // CanExecute is only re-read when this is raised; without it the buttons would
                // keep their old enabled state.
                StartLoggingCommand.RaiseCanExecuteChanged();
                StopLoggingCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// 記録ファイルの一覧
        /// </summary>
        public List<string> LoggingFiles { get; private set; } = new List<string>();

        /// <summary>
        /// 選択中の記録ファイル。選ぶとそのファイルを読み込む。
        /// </summary>
        public string SelectedLoggingFile
        {
            get => selectedLoggingFile;
            set
            {
                // Re-selecting the current file does not reload it.
                if (value == selectedLoggingFile)
                {
                    return;
                }
                selectedLoggingFile = value;
                OnPropertyChanged(() => SelectedLoggingFile);
                // Clearing the selection (null) loads nothing and keeps the last loaded points on
                // screen.
                if (value != null)
                {
                    LoadLoggingFile(value);
                }
            }
        }

        /// <summary>
        /// 記録ファイルの保存先
        /// </summary>
        private static string LoggingFolderPath => Path.Combine(AppPath.Instance.UserPath, "PXLogging");
        #endregion

        #region IPageVmメソッド
        /// <summary>
        /// この画面ページに遷移する時に実行されるメソッド。
        /// </summary>
        public void EnterPage()
        {
            ConetLog.Assert(AppManager.Instance.SelectedDevice != null, LogTypes.Application, "設計上ここには来ない。");
            ConetDevice = AppManager.Instance.SelectedDevice;

            // Until a scan tells its zone set, the first zone set is shown.
            ViewPoints = null;
            // Zone set 0 is shown until the first scan names its own; this needs the device to be
            // a PXController, as PXController is an as-cast that is null for other devices.
            GraphAreas = GetGraphAreas(0);
            UpdateLoggingFiles();
            // Re-raises every binding so ConetDevice, the IO arrays and the file list are re-read
            // for the new device.
            RaiseAllPropertyChanged();

            // Removing first keeps a second EnterPage without ExitPage from adding a second
            // subscription.
            PollingManager.Instance.EventFast -= PollingFunc;
            PollingManager.Instance.EventFast += PollingFunc;
        }

        /// <summary>
        /// この画面ページから離脱する時に実行されるメソッド。
        /// </summary>
        public bool ExitPage()
        {
            // Unsubscribed first, so no poll updates this page while the save prompt is open.
            PollingManager.Instance.EventFast -= PollingFunc;
            if (IsLogging)
            {
                // Leaving mid-recording goes through the normal stop, so the user is still asked
                // whether to save.
                ExecuteStopLoggingCommand();
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 記録ファイルのコンボボックスを開いたときに一覧を取り直す
        /// </summary>
        public void LoggingFileComboBoxOpened(object sender, EventArgs e)
        {
            // The folder is re-read on each open, so the list shows the folder's current contents.
            UpdateLoggingFiles();
        }

        #region コマンドメソッド
        void ExecuteStartLoggingCommand()
        {
            // Each recording starts empty; the previous one was saved or dropped when it stopped.
            loggingDatas.Clear();
            IsLogging = true;
        }

        /// <summary>
        /// 記録を止め、記録したデータを保存するか問い合わせる
        /// </summary>
        void ExecuteStopLoggingCommand()
        {
            // Cleared before any prompt, so PollingFunc stops appending while the dialog is open.
            IsLogging = false;
            var mainWindowVm = (MainWindowVm)Application.Current.MainWindow.DataContext;
            // An empty recording shows no prompt, and any answer but Yes drops the data; the list
            // is kept until the next start clears it.
            if (loggingDatas.Count == 0
                || mainWindowVm.ShowMessageDialog(Resources.MsgLoggingStopSave, MessageTypes.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            Directory.CreateDirectory(LoggingFolderPath);
            // The fixed-width yyyyMMddHHmmss form makes name order in UpdateLoggingFiles match
            // save order.
            var path = Path.Combine(LoggingFolderPath, DateTime.Now.ToString("yyyyMMddHHmmss") + LoggingFileExtension);
            // A failed save only warns; the list is refreshed either way.
            if (!FileHelper.Serialize(loggingDatas, path, FileHelper.SerializeFormat.Gzip))
            {
                mainWindowVm.ShowMessageDialog(Resources.MsgFileSaveFailure, MessageTypes.Warning);
            }
            UpdateLoggingFiles();
        }
        #endregion

        #region private処理
        /// <summary>
        /// ポーリング処理本体（侵入判定・IO・測距データを読み、表示と記録を行う）
        /// </summary>
        private void PollingFunc(object sender, PollingEventArgs arg)
        {
            // Skips the tick when polling is stopped, the device is not a PXController, or it is
            // offline.
            if (!arg.Running || PXController == null || !PXController.IsOnline)
            {
                return;
            }

            // Device reads run on the polling thread, so the UI thread only handles their results.
            PXController.ReadAreaIntrusionResult();
            PXController.ReadIoIndicator();
            // data is used only when isRead is true.
            bool isRead = PXController.ReadViewData(out var data);

            // UI更新をUIスレッドへ依頼する
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (isRead)
                {
                    ViewPoints = data.GetGraphicDatas(PXController.Settings.MountAngle);
                    // Every sample of a scan carries the zone set it was judged with.
                    GraphAreas = GetGraphAreas(data.ViewDatas.FirstOrDefault().ZoneSetNo);
                    OnPropertyChanged(() => ViewPoints);
                    OnPropertyChanged(() => GraphAreas);
                    if (IsLogging)
                    {
                        loggingDatas.Add(data);
                    }
                }
                // Raised on every online tick, even without a new scan, since intrusion and IO are
                // read each time.
                OnPropertyChanged(() => AreaIntrusionResults);
                OnPropertyChanged(() => Inputs);
                OnPropertyChanged(() => Outputs);
            });
        }

        /// <summary>
        /// 機器のゾーンセットの警告区域の描写用データポイント（使わない区域は描かない）
        /// </summary>
        private ObservableCollection<PXPoint>[] GetGraphAreas(int zoneSetIndex)
        {
            // One entry per area in AreaSettings order, with null for disabled areas so positions
            // still match area numbers; for example, if area 2 is disabled, the result is [pts0,
            // pts1, null, ...].
            return PXController.Settings.ZoneSetting[zoneSetIndex].AreaSettings
                .Select(area => area.IsEnable ? PXController.GetGraphDataPoints(area) : null)
                .ToArray();
        }

        /// <summary>
        /// 記録ファイルの一覧を取り直す
        /// </summary>
        private void UpdateLoggingFiles()
        {
            // With no folder, the list is empty; the folder is only created on the first save.
            LoggingFiles = Directory.Exists(LoggingFolderPath)
                ? Directory.GetFiles(LoggingFolderPath, "*" + LoggingFileExtension).Select(Path.GetFileName).OrderBy(name => name).ToList()
                : new List<string>();
            OnPropertyChanged(() => LoggingFiles);
        }

        /// <summary>
        /// 記録ファイルを読み込み、最後の測距データを表示する
        /// </summary>
        private void LoadLoggingFile(string fileName)
        {
            var error = FileHelper.Deserialize<List<PXLoggingData>>(Path.Combine(LoggingFolderPath, fileName), out var obj, FileHelper.SerializeFormat.Gzip);
            var datas = obj as List<PXLoggingData>;
            // A read error, a different object type or an empty list shows a warning and keeps the
            // previously shown logged points.
            if (error != FileHelper.DeserializeErrors.Success || datas == null || datas.Count == 0)
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileLoadFailure, MessageTypes.Warning);
                return;
            }
            // Drawn with the device's current mount angle, not the angle in use when it was
            // recorded.
            LoggedViewPoints = datas.Last().GetGraphicDatas(PXController.Settings.MountAngle);
            OnPropertyChanged(() => LoggedViewPoints);
        }
        #endregion
    }
}
