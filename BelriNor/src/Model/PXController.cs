/*
 * Represents a PX area sensor in the device tree and as a settings target that can be read,
 * written, copied and pasted. Settings holds what the device last reported or accepted, and
 * DisplaySettings holds the edits. IsModified and WriteSettings compare the two field by field and
 * then area by area in each zone set, and WriteSettings sends only the differences, updating
 * Settings after each accepted command. All device traffic passes through SendCommand, which
 * serializes commands on the comm object, answers from dummy data on mock connections, and moves
 * ConnectionState between Connected and Disconnected. Instances come from a detected device, from
 * a product chosen offline, or from deserialization, and each path sets up its own state that is
 * not persisted.
 */
using CommonUI.UserControls.DeviceTree;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using DordeLin;
using Solriro.Models;
using static Solriro.Types.ConetEnums;
using BelriNor.Drivers.PX;
using BelriNor.Drivers.PX.Commnad;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel.Items;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;

namespace BelriNor.Model
{
    /// <summary>
    /// PXエリアセンサーのModelクラス
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class PXController : ConetDevice, IDeviceTreeItem, ISetting
    {
        #region フィールド
        /// <summary>
        /// 通信クラス
        /// </summary>
        private readonly PXComm comm;

        /// <summary>
        /// 一時退避した設定値
        /// </summary>
        private PXControllerSetting tmpSettings;

        /// <summary>
        /// Backing field for IsSelected, whose setter raises PropertyChanged on every assignment.
        /// </summary>
        private bool isSelected;
        /// <summary>
        /// Backing field for Visibility, whose setter also notifies on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        private Visibility visibility;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 検出した機器から作る場合（オンライン）
        /// </summary>
        /// <param name="device">機器情報</param>
        public PXController(Device device) : base(device)
        {
            // An online device keeps its device code as Id, so its stored label is found again.
            Id = device.DeviceId.DeviceCodeString;
            Label = AppSettings.Instance.GetLabel(Id);
            // New controllers start enabled in the tree; the offline constructor and
            // OnDeserialized do the same.
            IsEnabled = true;
            // Dispatcher.Invoke runs the lambda on the UI thread and waits for it, so DeviceImage
            // is created on the thread that owns the view before the constructor continues.
            Application.Current.Dispatcher.Invoke(() =>
            {
                DeviceImage = AppManager.Instance.GetDeviceImage(ProductInfo.Thumbnail);
            });

            // On a miss, connectionType keeps its default value and is still assigned below; the
            // failure is only logged.
            if (!AppManager.ConnectionTypeMapping.TryGetValue(ProductInfo.Key, out var connectionType))
            {
                ConetLog.Print(LogLevels.ERROR, LogTypes.ERROR, "Productが取れていて、ここで非対応と判断されるのは、設計上ありえない。");
            }
            ConnectionType = connectionType;

            // Only this constructor creates comm, from the serial options of the detected device;
            // SendCommand locks on it and sends through it.
            comm = new PXComm(DeviceInfo.ConnectionInfo.SerialOptions);
            // The serial number is the 8 ASCII bytes at offset 4 of the device code.
            SerialNo = Encoding.ASCII.GetString(device.DeviceId.DeviceCode, 4, 8);
            // The product name is used until ReadInfo replaces it with the name the device
            // reports.
            ModelName = ProductInfo.Name;

            Settings = new PXControllerSetting();
            // 画面バインドで変化前と変化後の値を比較するため、ディープコピー
            DisplaySettings = DeepCopyHelper.DeepCopy(Settings);

            // Set on DeviceInfo directly rather than through ConnectionState, so no change
            // notification is raised during construction.
            DeviceInfo.ConnectionInfo.ConnectionState = ConnectionStatus.Connected;
        }

        /// <summary>
        /// 製品情報から作る場合（オフライン）
        /// </summary>
        /// <param name="product">製品情報</param>
        public PXController(Product product) : base(product)
        {
            IsEnabled = true;
            Application.Current.Dispatcher.Invoke(() =>
            {
                DeviceImage = AppManager.Instance.GetDeviceImage(ProductInfo.Thumbnail);
            });

            if (!AppManager.ConnectionTypeMapping.TryGetValue(ProductInfo.Key, out var connectionType))
            {
                ConetLog.Print(LogLevels.ERROR, LogTypes.ERROR, "対応していない機器です。");
            }
            ConnectionType = connectionType;
            ModelName = ProductInfo.Name;

            Settings = new PXControllerSetting();
            // Unlike the online constructor, this path assigns no Id, label, comm or serial number
            // itself; Settings and DisplaySettings start from defaults as separate copies.
            DisplaySettings = DeepCopyHelper.DeepCopy(Settings);
        }

        /// <summary>
        /// デシリアライズで復帰したときの読み込み完了事象ハンドラ
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // No constructor runs on deserialization, so everything that is not a data member is
            // set here.
            Id = GetUniqueId();
            // The Id comes fresh from GetUniqueId, not from the device code the online constructor
            // uses.
            IsEnabled = true;
            // Property initializers do not run on this path either, so the error list is created
            // here.
            ErrorItems = new ObservableCollection<DeviceErrorItem>();
            // Only Settings is a data member, so the edited copy is rebuilt from it and starts
            // with no pending edits.
            DisplaySettings = DeepCopyHelper.DeepCopy(Settings);
            DeviceImage = AppManager.Instance.GetDeviceImage(ProductInfo.Thumbnail);
            if (!AppManager.ConnectionTypeMapping.TryGetValue(ProductInfo.Key, out var connectionType))
            {
                ConetLog.Print(LogLevels.ERROR, LogTypes.ERROR, "Productが取れていて、ここで非対応と判断されるのは、設計上ありえない。");
            }
            ConnectionType = connectionType;
            ModelName = ProductInfo.Name;
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// 設定値（機器の値）
        /// </summary>
        [DataMember]
        public PXControllerSetting Settings { get; set; }

        /// <summary>
        /// 表示・編集中の設定値
        /// </summary>
        public PXControllerSetting DisplaySettings { get; set; }

        /// <summary>
        /// Get/Set書き込み確認を必要とするか
        /// </summary>
        public bool IsWriteConfirmation { get; set; }

        /// <summary>
        /// エラー一覧
        /// </summary>
        public ObservableCollection<DeviceErrorItem> ErrorItems { get; private set; } = new ObservableCollection<DeviceErrorItem>();

        /// <summary>
        /// 接続方式
        /// </summary>
        public ConnectionTypes ConnectionType { get; private set; }

        /// <summary>
        /// 接続状態
        /// </summary>
        public ConnectionStatus ConnectionState
        {
            get
            {
                // An offline controller reports Disconnected whatever DeviceInfo holds.
                if (!IsOnline)
                {
                    return ConnectionStatus.Disconnected;
                }
                return DeviceInfo.ConnectionInfo.ConnectionState;
            }
            set
            {
                // Offline, the assignment is dropped and nothing is notified.
                if (IsOnline)
                {
                    DeviceInfo.ConnectionInfo.ConnectionState = value;
                    OnPropertyChanged(() => ConnectionState);
                }
            }
        }

        /// <summary>
        /// 型番
        /// </summary>
        public string ModelName { get; private set; }

        /// <summary>
        /// 警告区域ごとの侵入判定結果（ComAreaIntrusionResult）
        /// </summary>
        public bool[] AreaIntrusionResults { get; private set; } = new bool[PXZoneSetSetting.AreaSetNum];

        /// <summary>
        /// 入力状態（ComIoState）
        /// </summary>
        public bool[] Inputs { get; private set; } = new bool[4];

        /// <summary>
        /// 出力状態（ComIoState）
        /// </summary>
        public bool[] Outputs { get; private set; } = new bool[4];
        #endregion

        #region IDeviceTreeItem
        /// <summary>
        /// IDeviceTreeItemのDeviceTreeItemType値を取得
        /// </summary>
        public DeviceTreeItemTypes DeviceTreeItemTypes => DeviceTreeItemTypes.Device;

        /// <summary>
        /// IDeviceTreeItemのDeviceTreeDeviceTypes値を取得
        /// </summary>
        public DeviceTreeDeviceTypes DeviceTreeDeviceTypes => DeviceTreeDeviceTypes.PX321;

        /// <summary>
        /// シーケンス番号を取得
        /// </summary>
        public int SequenceNo => 0;

        /// <summary>
        /// エラー件数
        /// </summary>
        public int ErrorCount => ErrorItems.Count(error => error.Type == DeviceNotifyTypes.Error);

        /// <summary>
        /// 警告件数
        /// </summary>
        public int WarningCount => ErrorItems.Count(error => error.Type == DeviceNotifyTypes.Warning);

        /// <summary>
        /// ツリー上で下位のアイテムがあるかどうか。
        /// </summary>
        public bool HasChildrenItem => false;

        /// <summary>
        /// クリッピング状態を取得・設定します。
        /// </summary>
        public bool IsClipping { get; set; }

        /// <summary>
        /// 子階層リスト
        /// </summary>
        public List<IDeviceTreeItem> Children => null;

        /// <summary>
        /// 表示状態（アイコン）
        /// </summary>
        public DisplayStates DisplayState => ErrorCount > 0 ? DisplayStates.Error : DisplayStates.Off;

        /// <summary>
        /// 表示状態のTextBlockに直接バインドしたい文字列を取得。
        /// </summary>
        public string DisplayStateText => ErrorCount > 0 ? Resources.ControllerStatusError : Resources.ControllerStatusOff;

        /// <summary>
        /// 動作アプリを表すTextBlockに直接バインドしたい文字列を取得。
        /// </summary>
        public string OperationAppText => string.Empty;

        /// <summary>
        /// 計測値を表すTextBlockに直接バインドしたい文字列を取得。
        /// </summary>
        public string MeasuredValueText => string.Empty;

        /// <summary>
        /// 計測値の下に表示する文字列を取得。
        /// </summary>
        public string MeasuredValueDetailText => string.Empty;

        /// <summary>
        /// IoTのデータ収集モードを取得。
        /// </summary>
        public IoTFlagTypes IoTFlagType => IoTFlagTypes.Normal;

        /// <summary>
        /// ヘッド種名を表すTextBlockに直接バインドしたい文字列を取得。
        /// </summary>
        public string HeadTypeText => string.Empty;

        /// <summary>
        /// 機器追加ボタンを押せるかどうかを表すフラグを取得
        /// </summary>
        public bool IsAddDeviceButtonEnabled => false;

        /// <summary>
        /// オブジェクトのアクティブ状態を示す値を取得・設定します。
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 展開状態
        /// </summary>
        public bool IsExpanded
        {
            // A fixed value with an ignored setter, since the controller has no children in the
            // tree.
            get { return false; }
            set { }
        }

        /// <summary>
        /// 選択状態
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// ツリー上で自分の親グループの一番下のアイテムかどうか。
        /// </summary>
        public bool IsLastItem
        {
            // Reported as the last item of its group; assignments from the tree are ignored.
            get { return true; }
            set { }
        }

        /// <summary>
        /// 親がセレクテッドアイテムかどうか
        /// </summary>
        public bool IsParentSelected
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// マスターフラグを取得します。
        /// </summary>
        public bool IsMaster => false;

        /// <summary>
        /// マーカーなどを処理する場合に見えなくするのに使う。
        /// </summary>
        public Visibility Visibility
        {
            get { return visibility; }
            set
            {
                visibility = value;
                OnPropertyChanged(() => Visibility);
            }
        }

        /// <summary>
        /// ラベルエラーフラグ
        /// </summary>
        public bool IsLabelError { get; set; }
        #endregion

        #region 設定値
        /// <summary>
        /// 設定値をパラメータへ保存する
        /// </summary>
        public void SaveSettingsToTemp()
        {
            // Snapshots the device values, not the edits, so a later LoadSettingsFromTemp restores
            // Settings only.
            tmpSettings = DeepCopyHelper.DeepCopy(Settings);
        }

        /// <summary>
        /// 設定値をパラメータから読込む
        /// </summary>
        public void LoadSettingsFromTemp()
        {
            // The snapshot is used once and then cleared, so a second load without a new save
            // leaves Settings alone.
            if (tmpSettings != null)
            {
                Settings = DeepCopyHelper.DeepCopy(tmpSettings);
                tmpSettings = null;
            }
        }

        /// <summary>
        /// 現在の設定が読み込んだ設定から変更されているかどうかを判定する。
        /// </summary>
        /// <returns>変更されていればtrue</returns>
        public bool IsModified()
        {
            // Top-level fields and the sensor-wide values are checked first, then each area of
            // each zone set; the first difference found returns true.
            if (Settings.MotorCyclesType != DisplaySettings.MotorCyclesType
                || Settings.ErrorOutputMode != DisplaySettings.ErrorOutputMode
                || Settings.HysteresisType != DisplaySettings.HysteresisType
                || Settings.ZoneSetType != DisplaySettings.ZoneSetType
                || IsAreaCommonModified())
            {
                return true;
            }
            // Both settings objects must hold at least ZoneSetNum zone sets of AreaSetNum areas,
            // or the indexing throws.
            for (int i = 0; i < PXControllerSetting.ZoneSetNum; i++)
            {
                for (int j = 0; j < PXZoneSetSetting.AreaSetNum; j++)
                {
                    if (IsAreaModified(Settings.ZoneSetting[i].AreaSettings[j], DisplaySettings.ZoneSetting[i].AreaSettings[j]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 機器情報（型番・ファームバージョン）の読み込み
        /// </summary>
        public bool ReadInfo()
        {
            // The model name is read first, then the firmware version; each is one request, and a
            // failure stops the method.
            var comModelName = new ComModelName();
            if (!SendCommand(comModelName))
            {
                LogPrint(LogLevels.Error, "型番の取得に失敗しました");
                return false;
            }
            // The 20-byte field keeps its padding, so trailing NULs and blanks are cut for display.
            ModelName = comModelName.ModelName.TrimEnd('\0', ' ');

            var comFirmwareVersion = new ComFirmwareVersion();
            if (!SendCommand(comFirmwareVersion))
            {
                LogPrint(LogLevels.Error, "ファームバージョンの取得に失敗しました");
                return false;
            }
            Version = comFirmwareVersion.Version.TrimEnd('\0', ' ');

            // Notifications are raised only after both reads have succeeded.
            OnPropertyChanged(() => ModelName);
            OnPropertyChanged(() => Version);
            return true;
        }

        /// <summary>
        /// 設定値の読み込み
        /// </summary>
        public bool ReadSettings()
        {
            // Values are gathered into a new object and assigned to Settings only at the end, so a
            // failure at any step leaves Settings and DisplaySettings as they were.
            var setting = new PXControllerSetting();

            // Four single-value reads come first, then one area frame is read per area.
            var comMotorCycles = new ComMotorCycles();
            if (!SendCommand(comMotorCycles))
            {
                LogPrint(LogLevels.Error, "回転周期の取得に失敗しました");
                return false;
            }
            setting.MotorCyclesType = comMotorCycles.MotorCyclesType;

            var comErrorOutputMode = new ComErrorOutputMode();
            if (!SendCommand(comErrorOutputMode))
            {
                LogPrint(LogLevels.Error, "故障出力モードの取得に失敗しました");
                return false;
            }
            setting.ErrorOutputMode = comErrorOutputMode.ErrorOutputMode;

            var comHysteresisMode = new ComHysteresisMode();
            if (!SendCommand(comHysteresisMode))
            {
                LogPrint(LogLevels.Error, "ヒステリシスの取得に失敗しました");
                return false;
            }
            setting.HysteresisType = comHysteresisMode.HysteresisType;

            var comZoneSet = new ComZoneSet();
            if (!SendCommand(comZoneSet))
            {
                LogPrint(LogLevels.Error, "ゾーンセットの取得に失敗しました");
                return false;
            }
            setting.ZoneSetType = comZoneSet.ZoneSetType;

            // The indices are short and are passed straight to ComDataPoints; the log numbers zone
            // sets and areas from 1.
            for (short i = 0; i < PXControllerSetting.ZoneSetNum; i++)
            {
                for (short j = 0; j < PXZoneSetSetting.AreaSetNum; j++)
                {
                    var comDataPoints = new ComDataPoints(i, j);
                    if (!SendCommand(comDataPoints))
                    {
                        LogPrint(LogLevels.Error, $"エリア設定（ゾーンセット{i + 1} エリア{j + 1}）の取得に失敗しました");
                        return false;
                    }

                    // This writes into the area object the new setting already holds, so the
                    // setting has to come with every zone set and area in place.
                    var area = setting.ZoneSetting[i].AreaSettings[j];
                    // Recorded before the skip, so an unconfigured area is still marked as such in
                    // Settings.
                    area.IsInital = comDataPoints.IsInital;
                    // An area the device never configured keeps the default outline.
                    if (comDataPoints.IsInital)
                    {
                        continue;
                    }
                    area.IsEnable = comDataPoints.IsAreaEnabled;
                    area.AreaSettingMode = comDataPoints.AreaSettingMode;
                    // New collections are built from the reply's point lists, so Settings does not
                    // share them with the command object.
                    area.DataPoints = new ObservableCollection<PXPoint>(comDataPoints.DataPoints);
                    area.ArcPoints = new ObservableCollection<PXPoint>(comDataPoints.CircleData);

                    // Every area frame carries the sensor-wide values; the setting holds them once.
                    setting.IsAgvSizeEnabled = comDataPoints.IsAgvEnabled;
                    // Each configured area overwrites these in turn, so the last one read wins; if
                    // every area is unconfigured, they keep their defaults.
                    setting.IsUpsideDown = comDataPoints.IsUpsideDown;
                    setting.AgvSize = comDataPoints.AgvSize;
                    setting.MountAngle = comDataPoints.MountAngle;
                }
            }

            Settings = setting;
            // Pending edits are discarded, and the edited copy restarts from what was just read.
            DisplaySettings = DeepCopyHelper.DeepCopy(Settings);
            return true;
        }

        /// <summary>
        /// 設定値の書き込み。表示中の設定と機器の設定で違う項目だけを送る。
        /// </summary>
        public bool WriteSettings()
        {
            // Each field is sent only when it differs, and Settings takes the new value as soon as
            // the device accepts it. After a failure, Settings therefore matches what was written,
            // and a retry sends only what is left.
            if (DisplaySettings.MotorCyclesType != Settings.MotorCyclesType)
            {
                if (!SendCommand(new ComMotorCycles(DisplaySettings.MotorCyclesType)))
                {
                    LogPrint(LogLevels.Error, "回転周期の書き込みに失敗しました");
                    return false;
                }
                Settings.MotorCyclesType = DisplaySettings.MotorCyclesType;
            }

            if (DisplaySettings.ErrorOutputMode != Settings.ErrorOutputMode)
            {
                if (!SendCommand(new ComErrorOutputMode(DisplaySettings.ErrorOutputMode)))
                {
                    LogPrint(LogLevels.Error, "故障出力モードの書き込みに失敗しました");
                    return false;
                }
                Settings.ErrorOutputMode = DisplaySettings.ErrorOutputMode;
            }

            if (DisplaySettings.HysteresisType != Settings.HysteresisType)
            {
                if (!SendCommand(new ComHysteresisMode(DisplaySettings.HysteresisType)))
                {
                    LogPrint(LogLevels.Error, "ヒステリシスの書き込みに失敗しました");
                    return false;
                }
                Settings.HysteresisType = DisplaySettings.HysteresisType;
            }

            if (DisplaySettings.ZoneSetType != Settings.ZoneSetType)
            {
                if (!SendCommand(new ComZoneSet(DisplaySettings.ZoneSetType)))
                {
                    LogPrint(LogLevels.Error, "ゾーンセットの書き込みに失敗しました");
                    return false;
                }
                Settings.ZoneSetType = DisplaySettings.ZoneSetType;
            }

            // The sensor-wide values travel in every area frame, so a change to them resends all areas.
            bool isCommonModified = IsAreaCommonModified();
            // isCommonModified is taken before the loop, and the common values reach Settings only
            // after it, so the flag stays true for every area in this call.
            for (short i = 0; i < PXControllerSetting.ZoneSetNum; i++)
            {
                for (short j = 0; j < PXZoneSetSetting.AreaSetNum; j++)
                {
                    var area = DisplaySettings.ZoneSetting[i].AreaSettings[j];
                    // With no common change, areas that IsAreaModified finds unchanged are
                    // skipped.
                    if (!isCommonModified && !IsAreaModified(Settings.ZoneSetting[i].AreaSettings[j], area))
                    {
                        continue;
                    }

                    // The area frame carries the area's own mode and points together with the
                    // sensor-wide values from DisplaySettings.
                    var comDataPoints = new ComDataPoints(i, j, area.AreaSettingMode, area.DataPoints.ToList(), area.ArcPoints.ToList(),
                        DisplaySettings.AgvSize, area.IsEnable, DisplaySettings.IsAgvSizeEnabled, DisplaySettings.IsUpsideDown, DisplaySettings.MountAngle);
                    if (!SendCommand(comDataPoints))
                    {
                        LogPrint(LogLevels.Error, $"エリア設定（ゾーンセット{i + 1} エリア{j + 1}）の書き込みに失敗しました");
                        return false;
                    }

                    // The zone data is the outline as one radius per half degree, as the device checks it.
                    var polarPoints = area.AreaSettingMode == AreaSettingModes.Arc
                        ? PXPoint.PolarConverterForArc(area.ArcPoints)
                        : PXPoint.PolarConverterForPolygon(area.DataPoints);
                    // A second request per area sends the polar outline; the area counts as
                    // written only after both requests succeed.
                    if (!SendCommand(new ComZoneData(i, j, polarPoints.ToList())))
                    {
                        LogPrint(LogLevels.Error, $"ゾーンデータ（ゾーンセット{i + 1} エリア{j + 1}）の書き込みに失敗しました");
                        return false;
                    }
                    // A deep copy, so later edits to the displayed area do not reach Settings.
                    Settings.ZoneSetting[i].AreaSettings[j] = DeepCopyHelper.DeepCopy(area);
                }
            }

            // Copied only after every area has gone through. If a write fails first, the common
            // values still differ, and the next call resends every area.
            if (isCommonModified)
            {
                Settings.IsAgvSizeEnabled = DisplaySettings.IsAgvSizeEnabled;
                Settings.IsUpsideDown = DisplaySettings.IsUpsideDown;
                // AgvSize is deep-copied, while the other three values are assigned directly.
                Settings.AgvSize = DeepCopyHelper.DeepCopy(DisplaySettings.AgvSize);
                Settings.MountAngle = DisplaySettings.MountAngle;
            }
            return true;
        }
        #endregion

        #region モニタ
        /// <summary>
        /// 測距データ（1スキャン分）の読み込み
        /// </summary>
        /// <param name="data">読み込んだデータ</param>
        /// <returns>成功ならtrue</returns>
        public bool ReadViewData(out PXLoggingData data)
        {
            // Drivers/PX/Commnad holds no command that reads the ranging data, so it cannot be read.
            data = null;
            LogPrint(LogLevels.Error, "測距データを読み出すコマンドがないため、測距データを取得できません");
            return false;
        }

        /// <summary>
        /// 警告区域の侵入判定結果の読み込み
        /// </summary>
        public bool ReadAreaIntrusionResult()
        {
            // On failure, the previous results stay in place.
            var comAreaIntrusionResult = new ComAreaIntrusionResult();
            if (!SendCommand(comAreaIntrusionResult))
            {
                LogPrint(LogLevels.Error, "侵入判定結果の取得に失敗しました");
                return false;
            }
            // The array from the reply replaces the property without a change notification.
            AreaIntrusionResults = comAreaIntrusionResult.AreaIntrusionResults;
            return true;
        }

        /// <summary>
        /// IO表示値の読み込み
        /// </summary>
        public bool ReadIoIndicator()
        {
            var comIoState = new ComIoState();
            if (!SendCommand(comIoState))
            {
                LogPrint(LogLevels.Error, "IO状態の取得に失敗しました");
                return false;
            }
            // Inputs and outputs are replaced together, only after a successful read, and without
            // a change notification.
            Inputs = comIoState.Inputs;
            Outputs = comIoState.Outputs;
            return true;
        }

        /// <summary>
        /// ティーチング用の現在の測距データを取得する
        /// </summary>
        /// <param name="items">取得先リスト</param>
        /// <returns>成功ならtrue</returns>
        public bool TeachingGetViewData(List<PXPoint> items)
        {
            // On failure, items is left untouched, so the caller's list keeps its earlier points.
            if (!ReadViewData(out var data))
            {
                return false;
            }
            items.Clear();
            // The points are computed with the edited mount angle from DisplaySettings.
            items.AddRange(data.GetGraphicDatas(DisplaySettings.MountAngle));
            return true;
        }
        #endregion

        #region ファームウェア更新
        /// <summary>
        /// 更新モードかどうか
        /// </summary>
        public bool IsUpdateMode()
        {
            // No command reads the update mode, so it cannot be checked.
            LogPrint(LogLevels.Error, "更新モードを読み出すコマンドがないため、更新モードを確認できません");
            return false;
        }

        /// <summary>
        /// 更新モードへの切り替え
        /// </summary>
        /// <param name="isUpdate">trueで更新モード、falseで通常モード</param>
        public bool ToUpdateMode(bool isUpdate)
        {
            // No command switches the update mode, so the switch cannot be made.
            LogPrint(LogLevels.Error, $"更新モードを切り替えるコマンドがないため、更新モードを切り替えられません（{isUpdate}）");
            return false;
        }

        /// <summary>
        /// ファームウェアのサイズとCRCの書き込み
        /// </summary>
        /// <param name="size">サイズ</param>
        /// <param name="crc">CRC32</param>
        public bool SetFirmSize(ushort size, uint crc)
        {
            // The size is sent before the CRC, and the CRC is not sent if the size write fails.
            if (!SendCommand(new ComFirmwareSize(size)))
            {
                LogPrint(LogLevels.Error, "ファームウェアサイズの書き込みに失敗しました");
                return false;
            }
            if (!SendCommand(new ComFirmwareCRC(crc)))
            {
                LogPrint(LogLevels.Error, "ファームウェアCRCの書き込みに失敗しました");
                return false;
            }
            return true;
        }

        /// <summary>
        /// ファームウェアのブロック書き込み
        /// </summary>
        /// <param name="offset">イメージ内の位置</param>
        /// <param name="data">ブロック</param>
        public bool WriteFirm(ushort offset, byte[] data)
        {
            // No command writes a firmware block, so the block cannot be written.
            LogPrint(LogLevels.Error, $"ファームウェアを書き込むコマンドがないため、書き込めません（{offset}, {data.Length}byte）");
            return false;
        }
        #endregion

        #region ISetting
        /// <summary>
        /// バンクはないため読み込めない
        /// </summary>
        public bool ReadBank(BankNumbers number)
        {
            return false;
        }

        /// <summary>
        /// バンクはないため書き込めない
        /// </summary>
        public bool WriteBank(BankNumbers number)
        {
            return false;
        }

        /// <summary>
        /// コピー可能か確認する
        /// </summary>
        public CopyStatus CanCopy()
        {
            // Copying is allowed in every case.
            return CopyStatus.Possibility;
        }

        /// <summary>
        /// Paste and SelectPaste take the controller itself, so no copy object is made.
        /// </summary>
        public object Copy()
        {
            return null;
        }

        /// <summary>
        /// 貼り付け可能か確認する
        /// </summary>
        public PasteStatus CanPaste(object sourceObject)
        {
            // Only another PXController is accepted.
            return sourceObject is PXController ? PasteStatus.Possibility : PasteStatus.Impossible;
        }

        /// <summary>
        /// 渡されたコントローラーへ表示中の設定をすべて貼り付ける
        /// </summary>
        public bool Paste(object sourceObject)
        {
            // sourceObject receives this controller's edits, so it is the paste destination.
            if (!(sourceObject is PXController pasteController))
            {
                return false;
            }
            // Only the target's DisplaySettings changes, so the pasted values appear as pending
            // edits against its unchanged Settings and go out through its WriteSettings.
            pasteController.DisplaySettings = DeepCopyHelper.DeepCopy(DisplaySettings);
            return true;
        }

        /// <summary>
        /// 渡されたコントローラーへ指定した項目だけを貼り付ける
        /// </summary>
        /// <param name="pasteDevice">貼り付け先</param>
        /// <param name="parameterList">貼り付ける項目</param>
        public bool SelectPaste(object pasteDevice, List<Enum> parameterList)
        {
            if (!(pasteDevice is PXController pasteController))
            {
                return false;
            }
            // Fields are assigned into the target's existing edited-settings object, not into a
            // copy.
            var target = pasteController.DisplaySettings;

            // Each parameter type copies its own fields; types missing from the list leave the
            // target's values as they were.
            if (parameterList.Contains(ParameterTypes.MotorCycle))
            {
                target.MotorCyclesType = DisplaySettings.MotorCyclesType;
            }
            if (parameterList.Contains(ParameterTypes.Hyster))
            {
                target.HysteresisType = DisplaySettings.HysteresisType;
            }
            if (parameterList.Contains(ParameterTypes.DOType))
            {
                target.OutputMode = DisplaySettings.OutputMode;
            }
            if (parameterList.Contains(ParameterTypes.DEOType))
            {
                target.ErrorOutputMode = DisplaySettings.ErrorOutputMode;
            }
            if (parameterList.Contains(ParameterTypes.Zone))
            {
                target.ZoneSetType = DisplaySettings.ZoneSetType;
                // Zone pastes the selected zone set along with a deep copy of all zone settings.
                target.ZoneSetting = DeepCopyHelper.DeepCopy(DisplaySettings.ZoneSetting);
            }
            if (parameterList.Contains(ParameterTypes.AGV))
            {
                // AGV copies the enable flag and the size; upside-down and mount angle are not
                // part of it.
                target.IsAgvSizeEnabled = DisplaySettings.IsAgvSizeEnabled;
                target.AgvSize = DeepCopyHelper.DeepCopy(DisplaySettings.AgvSize);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 警告区域のグラフ描写用データポイントを作る（円弧は扇形、多角形は始点で閉じる）
        /// </summary>
        /// <param name="area">エリア設定</param>
        /// <returns>描写用データポイント</returns>
        public static ObservableCollection<PXPoint> GetGraphDataPoints(PXAreaSetting area)
        {
            // Arc areas are drawn from their arc points only, and polygon areas go through
            // ConvertPolygon.
            if (area.AreaSettingMode == AreaSettingModes.Arc)
            {
                // Angles outside the arc get radius 0, so the line runs through the origin and
                // closes the sector.
                return PXPoint.PolarConverterForArc(area.ArcPoints);
            }
            // An empty collection is returned when a polygon area has no points.
            var graphDataPoints = new ObservableCollection<PXPoint>();
            // An area read in arc mode may hold no polygon points; ConvertPolygon needs at least one.
            if (area.DataPoints.Count > 0)
            {
                // ConvertPolygon fills graphDataPoints in place.
                PXPoint.ConvertPolygon(area.DataPoints, graphDataPoints);
            }
            return graphDataPoints;
        }

        #region private処理
        /// <summary>
        /// 全エリア共通の値（AGV寸法・取り付け角度・天地）が変更されているか
        /// </summary>
        private bool IsAreaCommonModified()
        {
            // MountAngle and AgvSize go through ValueEquals, so they are compared by value whether
            // they are value types or reference types.
            return Settings.IsAgvSizeEnabled != DisplaySettings.IsAgvSizeEnabled
                || Settings.IsUpsideDown != DisplaySettings.IsUpsideDown
                || !EqualsHelper.ValueEquals(Settings.MountAngle, DisplaySettings.MountAngle)
                || !EqualsHelper.ValueEquals(Settings.AgvSize, DisplaySettings.AgvSize);
        }

        /// <summary>
        /// エリア設定が変更されているか
        /// </summary>
        private static bool IsAreaModified(PXAreaSetting setting, PXAreaSetting displaySetting)
        {
            // The point collections are compared by content through ValueEquals, because Settings
            // and DisplaySettings hold separate collection instances.
            return setting.IsEnable != displaySetting.IsEnable
                || setting.AreaSettingMode != displaySetting.AreaSettingMode
                || !EqualsHelper.ValueEquals(setting.DataPoints, displaySetting.DataPoints)
                || !EqualsHelper.ValueEquals(setting.ArcPoints, displaySetting.ArcPoints);
        }

        /// <summary>
        /// 機器の通信ログを出力する
        /// </summary>
        private void LogPrint(LogLevels level, string message)
        {
            // Depth 2 makes ConetLog record the method that called LogPrint, and the serial-number
            // prefix tells devices apart in the shared log.
            ConetLog.Print(level, LogTypes.DeviceComLog, $"[{SerialNo}] {message}", 2);
        }

        /// <summary>
        /// PXと通信を行う
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <returns>true成功/false失敗</returns>
        private bool SendCommand(CommandBase command)
        {
            // Starts as Connected and turns Disconnected only for a timeout or exception result.
            var nextState = ConnectionStatus.Connected;
            bool result;
            // Locking on comm keeps commands from several threads from interleaving on one link.
            lock (comm)
            {
                // ダミー接続の場合
                if (DeviceInfo.ConnectionInfo.Type.HasFlag(ConnectionTypes.Mock))
                {
                    // Mock connections answer through DummyResponse and DummyConnection. A false
                    // result is recorded as Exception, so a failing mock also shows as
                    // disconnected.
                    command.DummyResponse(SerialNo);
                    result = command.DummyConnection(SerialNo);
                    command.Result = result ? CommandBase.CommandResultTypes.OkResponse : CommandBase.CommandResultTypes.Exception;
                }
                else
                {
                    // The check below reads command.Result after the send.
                    result = comm.SendCommand(command);
                }
            }

            // A timeout or exception marks the link as disconnected; the next success restores it.
            if (command.Result == CommandBase.CommandResultTypes.Timeout || command.Result == CommandBase.CommandResultTypes.Exception)
            {
                nextState = ConnectionStatus.Disconnected;
            }
            // Assigning only on a change avoids a notification on every command; offline, the
            // setter ignores the value.
            if (ConnectionState != nextState)
            {
                ConnectionState = nextState;
            }
            // The return value is the send result itself, apart from any change to the connection
            // state.
            return result;
        }
        #endregion
    }
}
