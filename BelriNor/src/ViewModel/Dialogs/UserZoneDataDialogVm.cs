/*
 * Lets the user store the current three-area zone configuration in one of four named user slots
 * kept in application settings, and builds graph series that preview what the slots already hold.
 * All settings arrays are flat, with slot and area addressed together as slot*3+area, so the
 * constructor fills twelve preview series. It also builds one fixed undetected sector and one
 * reference circle. Choosing ZoneDataNo loads that slot's stored name into SaveName. Save copies
 * Setting's three AreaSettings into the chosen slot, records the outcome for the caller and closes
 * through CloseDialogWindow, which the host must assign before either command runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Drivers.PX.Commnad;
using BelriNor.Properties;

namespace BelriNor.ViewModel.Dialogs
{
    public class UserZoneDataDialogVm : ViewModelBase, IDialogVm
    {
        public Action CloseDialogWindow { get; set; }

        public DelegateCommand SaveCommand { get; set; }

        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Until the user picks a slot this holds the enum's default value, and Save casts it to
        /// the slot index. SaveName starts as the first stored name whatever this value is.
        /// </summary>
        private UserZoneDataNos zoneDataNo;

        /// <summary>
        /// A closed fan that starts and ends at the origin and spans -40 to 40 degrees at radius
        /// 4000, rotated by the mount angle.
        /// </summary>
        public ObservableCollection<PXPoint> UndetectAreaSeries { get; set; } =
            new ObservableCollection<PXPoint>();

        /// <summary>
        /// A full circle of 360 points at radius 4000, built with a mount angle of 0 so it does not
        /// turn when the mount angle changes.
        /// </summary>
        public ObservableCollection<PXPoint> MemoryLineSeries { get; set; } =
            new ObservableCollection<PXPoint>();

        public UserZoneDataDialogVm(PXZoneSetSetting setting, bool isUpsideDown, double mountAngle)
        {
            SaveCommand = new DelegateCommand(ExecuteSaveCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);

            Setting = setting;
            this.isUpsideDown = isUpsideDown;
            this.mountAngle = mountAngle;

            PXUserZoneSetting uSetting = AppSettings.Instance.PXUserZoneSetting;

            // Null names fall back to placeholders. Indexes 0 to 3 require UserZoneDataName to
            // hold at least four entries.
            UserZoneDataName1 = uSetting.UserZoneDataName[0] ?? "name1";
            UserZoneDataName2 = uSetting.UserZoneDataName[1] ?? "name2";
            UserZoneDataName3 = uSetting.UserZoneDataName[2] ?? "name3";
            UserZoneDataName4 = uSetting.UserZoneDataName[3] ?? "name4";

            SaveName = UserZoneDataName1;

            // One series per slot-area pair at index i*3+j. For example, slot 2 and area 1 map to
            // index 7. Disabled pairs keep an empty collection.
            GraphDataPoints = new ObservableCollection<PXPoint>[4 * 3];

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    GraphDataPoints[i * 3 + j] = new ObservableCollection<PXPoint>();

                    if (uSetting.UserZoneDataIsEnable[i * 3 + j])
                    {
                        if (uSetting.UserZoneDataAreaSettingMode[i * 3 + j] == AreaSettingModes.Angle)
                        {
                            // The new collection holds the same stored PXPoint objects, because
                            // the foreach assignment below only compiles for a reference type.
                            // Setting Th0 therefore also changes the points kept in settings.
                            var oc = new ObservableCollection<PXPoint>(uSetting.UserZoneDataPoints[i * 3 + j]);

                            foreach (PXPoint point in oc)
                            {
                                point.Th0 = this.mountAngle;
                            }

                            PXPoint.ConvertPolygon(oc, GraphDataPoints[i * 3 + j]);
                        }
                        //円弧データの場合
                        else
                        {
                            // Arc mode stores only two endpoints, and the radius is taken from the
                            // first one alone.
                            var arcPoints = new PXPoint[2]
                            {
                                uSetting.UserZoneDataPointsArc[i*3+j][0],
                                uSetting.UserZoneDataPointsArc[i*3+j][1]
                            };
                            // Min and Max make the result independent of the order the endpoints
                            // were stored in.
                            double startTh = Math.Min(arcPoints[0].Th, arcPoints[1].Th);
                            double endTh = Math.Max(arcPoints[0].Th, arcPoints[1].Th);
                            var oc = GraphDataPoints[i * 3 + j];
                            oc.Clear();
                            // The origin is placed at both ends so the arc is drawn as a closed
                            // fan.
                            oc.Add(new PXPoint(0, 0, 0, 0));
                            // Steps of 5 degrees reach endTh only when the span is a multiple of
                            // 5. For example, 10 to 32 yields 10, 15, 20, 25 and 30 and stops
                            // short of 32. Equal angles give a single arc point.
                            for (double th = startTh; th <= endTh; th += 5)
                            {
                                oc.Add(new PXPoint(0, 0, 0, arcPoints[0].R, th, mountAngle));
                            }
                            oc.Add(new PXPoint(0, 0, 0, 0));
                        }
                    }
                }
            }


            UndetectAreaSeries.Add(new PXPoint(0, 0, 0, 0));

            // The loop runs -40 to 40 inclusive, which gives 81 rim points at 4*1000 = 4000
            // between the two origin points.
            for (int th = -40; th <= 40; th++)
            {
                UndetectAreaSeries.Add(new PXPoint(0, 0, 0, 4 * 1000, th, mountAngle));
            }

            UndetectAreaSeries.Add(new PXPoint(0, 0, 0, 0));

            for (int th = 0; th < 360; th++)
            {
                MemoryLineSeries.Add(new PXPoint(0, 0, 0, 4 * 1000, th, 0));
            }
        }

        private bool isUpsideDown;

        private double mountAngle;

        public UserZoneDataNos ZoneDataNo
        {
            get => zoneDataNo;
            set
            {
                // Nothing happens when the same slot is chosen again, so a SaveName the user has
                // edited survives reselection.
                if (zoneDataNo != value)
                {
                    zoneDataNo = value;

                    OnPropertyChanged(() => ZoneDataNo);

                    // Any enum value other than the four listed leaves SaveName as it was.
                    switch (value)
                    {
                        case UserZoneDataNos.Data1:
                            SaveName = UserZoneDataName1;
                            break;
                        case UserZoneDataNos.Data2:
                            SaveName = UserZoneDataName2;
                            break;
                        case UserZoneDataNos.Data3:
                            SaveName = UserZoneDataName3;
                            break;
                        case UserZoneDataNos.Data4:
                            SaveName = UserZoneDataName4;
                            break;
                    }
                }
            }
        }

        private string saveName = string.Empty;

        public string SaveName
        {
            get => saveName;
            set
            {
                // The change is raised on every assignment, even when the value is the same.
                saveName = value;

                OnPropertyChanged(() => SaveName);
            }
        }


        public ObservableCollection<PXPoint>[] GraphDataPoints { get; set; }

        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        public Action<string, Action> ShowSplash { get; set; }

        public Action CloseSplash { get; set; }

        public Func<System.Threading.Tasks.Task> WaitSplash { get; set; }

        public Action<IDialogVm> ShowDialogWindow { get; set; }

        public PXZoneSetSetting Setting { get; private set; }

        public string UserZoneDataName1 { get; set; }

        public string UserZoneDataName2 { get; set; }

        public string UserZoneDataName3 { get; set; }

        public string UserZoneDataName4 { get; set; }

        public bool UserZoneDataSaved { get; private set; } = false;

        public int UserZoneDataSavedIndex { get; private set; }

        /// <summary>
        /// Being upside down swaps the two indexes, so StartPosition and EndPosition are 0 and 1
        /// normally and 1 and 0 when inverted.
        /// </summary>
        public int StartPosition => isUpsideDown ? 1 : 0;
        public int EndPosition => isUpsideDown ? 0 : 1;

        public void EnterDialog()
        {

        }


        public void ExitDialog()
        {

        }

        public void SelectedDeviceChanged()
        {
            ConetLog.Print(LogLevels.Warn, LogTypes.Ldc_Info, "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        private void ExecuteSaveCommand()
        {
            // A null or empty name shows a warning and returns before anything is written. The
            // dialog stays open and UserZoneDataSaved keeps its value.
            if (string.IsNullOrEmpty(SaveName))
            {
                ShowMessageDialog(Resources.MsgPXUserZoneSetEmpty, MessageTypes.Warning);
                return;
            }

            // The enum value selects the slot. For example, index 2 writes array entries 6, 7 and
            // 8 and UserZoneDataName[2].
            int index = (int) ZoneDataNo;
            var uSetting = AppSettings.Instance.PXUserZoneSetting;

            for (int i = 0; i < 3; i++)
            {
                uSetting.UserZoneDataIsEnable[index * 3 + i] = Setting.AreaSettings[i].IsEnable;
                uSetting.UserZoneDataOnDelayTimes[index * 3 + i] = Setting.AreaSettings[i].OnDelayTime;
                uSetting.UserZoneDataOffDelayTimes[index * 3 + i] = Setting.AreaSettings[i].OffDelayTime;
                uSetting.UserZoneDataMinimumDetectionSize[index * 3 + i] = Setting.AreaSettings[i].MinimumDetectionSize;
                uSetting.UserZoneDataAreaSettingMode[index * 3 + i] = Setting.AreaSettings[i].AreaSettingMode;
                // ToList stores new lists, so later adds or removes on Setting's collections do
                // not change the saved slot.
                uSetting.UserZoneDataPoints[index * 3 + i] = Setting.AreaSettings[i].DataPoints.ToList();
                uSetting.UserZoneDataPointsArc[index * 3 + i] = Setting.AreaSettings[i].ArcPoints.ToList();
            }

            uSetting.UserZoneDataName[index] = SaveName;

            AppSettings.Instance.PXUserZoneSetting = uSetting;

            // The host reads these two values after CloseDialogWindow to learn whether a slot was
            // written, and which one.
            UserZoneDataSaved = true;
            UserZoneDataSavedIndex = index;

            CloseDialogWindow();
        }

        private void ExecuteCancelCommand()
        {
            // Cancel clears the flag even if an earlier Save had set it on this instance.
            UserZoneDataSaved = false;

            CloseDialogWindow();
        }
    }
}
