/*
 * Gives managed code access to the native functions of HLC2_DLL.dll through P/Invoke. Most entry
 * points are declared as private externs, and a few public instance methods wrap them. Each
 * wrapper turns the enum arguments into the UInt32 or Byte the native signature expects, passes
 * ref and out arguments straight through, and returns the native HLC2_STATUS unchanged, never
 * throwing. The class stores no state: the handle filled in by Open or OpenByIndex is kept by the
 * caller and passed back into Init, the Out methods, GetMeasureValue and Close.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Solriro.Drivers.AIS
{
    // HLC-26XXU HLC-2DLL DLL用インターフェースクラス
    class Hlc2Dll
    {
        #region [Define定義] //DLL呼出用定義分（public定義) ==============================================================
        /// <summary>
        /// Return code of every native function. The native integer result is marshalled straight
        /// into this enum, so a code not listed here still arrives as a numeric enum value rather
        /// than failing. Callers must test the result against HLC2_OK themselves, because no
        /// wrapper checks it.
        /// </summary>
        public enum HLC2_STATUS
        {
            /// <summary>
            /// Zero is the only success value; every other member listed here describes a failure.
            /// </summary>
            HLC2_OK = 0,                //0x0000:HLC_OK                            
            HLC2_INVALID_HANDLE = 0x0001,     //0x0001:入力された管理番号異常             	
            HLC2_DEVICE_NOT_FOUND = 0x0002,	    //0x0002:デバイスが見つからないまたはオープン失敗	
            HLC2_DEVICE_NOT_OPENED = 0x0003,	//0x0003:オープンに失敗している                   	
            HLC2_CONTROLLER_ERROR = 0x0004,	    //0x0004:機器ステータス異常                  	
            HLC2_INVALID_PARAMETER = 0x0005,	//0x0005:パラメータ異常						
            HLC2_RECEIVE_ERROR = 0x0006,        //0x0006:レスポンス異常						
            HLC2_FILE_OPEN_ERROR = 0x0007,      //0x0007:データファイル読み込みエラー			
            HLC2_FILE_CREATE_ERROR = 0x0008,    //0x0008:データファイル出力エラー				
            HLC2_SHORTAGE_MEMORY = 0x0009       //0x0009:メモリ容量アンダー                    
        }

        /// <summary>
        /// Direction selector. Wrappers cast it to UInt32 and pass it as dwIO, so INPUT is sent as
        /// 0u and OUTPUT as 1u.
        /// </summary>
        public enum IO
        {
            INPUT = 0, // 入力
            OUTPUT = 1,// 出力
        }

        /// <summary>
        /// Sent as the bccFlg byte. Note that zero means enabled, so a default or zero-initialised
        /// BCC value selects ENABLED rather than DISABLED.
        /// </summary>
        public enum BCC
        {
            ENABLED = 0, // 有効
            DISABLED = 1,// 無効
        }

        /// <summary>
        /// Zero-based output selector, cast to UInt32 for dwOut: OUT1 is sent as 0u and OUT2 as 1u.
        /// </summary>
        public enum OUT_SELECT
        {
            OUT1 = 0,
            OUT2 = 1
        }
        #endregion //[Define定義]

        #region [DLLdefine定義]
        // ==== Main ====
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OpenByIndex(UInt32 dwIndex, out UInt32 hlc2Handle);
        /// <summary>
        /// With no CharSet or CallingConvention given, each import uses the DllImport defaults
        /// (ANSI strings, platform default convention). An out UInt32 is marshalled as a pointer to
        /// a 32-bit value that the native side fills.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_GetCount(out UInt32 numDevs);
        /// <summary>
        /// Takes the handle by value; nothing is written back to the caller.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_Init(UInt32 hlc2Handle);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_Close(UInt32 hlc2Handle);
        /// <summary>
        /// The StringBuilder is marshalled as a writable character buffer. Its capacity, set by the
        /// caller, is the room the native side has to write the serial number.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_GetSerialNumber(UInt32 dwIndex, StringBuilder serialNumber);
        /// <summary>
        /// The serial number goes in as a StringBuilder buffer, and the handle comes back through
        /// the out parameter.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_Open(out UInt32 hlc2Handle, StringBuilder szSerialNumber);

        // ==== Head Config ====
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadSetupMode(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref UInt32 lpReflect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadFloodLightAjust(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref UInt32 lpInfo, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_ExecFloodLight(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref UInt32 lpStatus, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadAlarmDelayTimes(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref UInt32 lpCount, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadHMeasureMode(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadMeasureWorkBasis(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        /// <summary>
        /// The calibration values are doubles passed by ref, marshalled as a pointer to a 64-bit
        /// floating value.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadCalibMeasureValueA(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref double lpdValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadCalibCorrectValueA(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref double lpdValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadCalibMeasureValueB(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref double lpdValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadCalibCorrectValueB(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref double lpdValue, Byte bccFlg);
        /// <summary>
        /// Takes the same argument shape as the head settings above, with the status exchanged
        /// through a ref UInt32.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_ExecCaliburation(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref UInt32 lpStatus, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadLaserOff(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref UInt32 lpOnOff, Byte bccFlg);
        /// <summary>
        /// Has no dwIO argument, so it only exchanges the single ref UInt32 with the caller.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_GetLightWaveData(UInt32 hlc2Handle, UInt32 dwHead, ref UInt32 lpValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadPeakSearchMinLevel(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref UInt32 lpValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadEmissionAdjustmentAreaA(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref UInt32 lpValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_HeadEmissionAdjustmentAreaB(UInt32 hlc2Handle, UInt32 dwHead, UInt32 dwIO, ref UInt32 lpValue, Byte bccFlg);

        // ==== Out Config ====
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutPattern(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpPattern, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutMeasureWork(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpWork, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutReflectionCalc(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        /// <summary>
        /// Rate is exchanged as a ref double rather than a UInt32.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutReflectionRate(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdRate, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutZeroSet(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutTiming(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutReset(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutHold(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutMeasureMode(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpMode, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutFilterSelect(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutAverageTimes(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutCutOffCycle(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutSpan(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutOffsetInput(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdOffset, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutDecisionMax(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutDecisionMin(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutDecisionHisMax(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdHis, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutDecisionHisMin(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdHis, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutScalingMeasureValueA(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutScalingVoltageValueA(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdVoltage, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutScalingMeasureValueB(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutScalingVoltageValueB(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdVoltage, Byte bccFlg);
        /// <summary>
        /// Unlike its neighbours, dwStatus is passed by value, so the native side cannot write
        /// anything back into the caller's variable.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_ExecAnalogScaling(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, UInt32 dwStatus, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutAnalogOutOnAlarm(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutFixedValueInput(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutAnalogOutOnUnfixed(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref double lpdValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutDegitalOutOnAlarm(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutAlarmDelayChange(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_OutDispDigit(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        /// <summary>
        /// The read functions from here on have no dwIO. They pass only the output number and a ref
        /// slot, which holds the native result once the call returns.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_GetMeasureValue(UInt32 hlc2Handle, UInt32 dwOut, ref double lpdValue, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_GetAlarmState(UInt32 hlc2Handle, UInt32 dwOut, ref UInt32 lpStatus, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_GetStrobeState(UInt32 hlc2Handle, UInt32 dwOut, ref UInt32 lpStatus, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_GetHighState(UInt32 hlc2Handle, UInt32 dwOut, ref UInt32 lpStatus, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_GetGoState(UInt32 hlc2Handle, UInt32 dwOut, ref UInt32 lpStatus, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_GetLowState(UInt32 hlc2Handle, UInt32 dwOut, ref UInt32 lpStatus, Byte bccFlg);

        // ==== Common Config ====
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_CmnSamplingCycle(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpCycle, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_CmnPreventInterference(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_CmnTerminalInputCtrl(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_CmnTerminalInputChattering(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_CmnOffDaley(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        /// <summary>
        /// Takes no dwIO, only the ref selector and the check flag.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_ExecOutConfigCopy(UInt32 hlc2Handle, ref UInt32 lpSelect, Byte bccFlg);

        // ==== System Config ====
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_SysMemChangePriority(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpPriority, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_ExecMemChange(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpMemNo, Byte bccFlg);
        /// <summary>
        /// Like ExecMemSave below, it takes only the handle, a ref selector and the check flag.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_ExecMemInitialize(UInt32 hlc2Handle, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_ExecMemSave(UInt32 hlc2Handle, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_SysRs232cBaudrate(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_SysRs232cDataLen(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpLength, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_SysRs232cParity(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_SysRs232cOutMode(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_SysRs232cOutType(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_SysMeasureUpdateCycle(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_SysConsoleStartNo(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_SysConsolePanelLock(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);

        // ==== Buffering ====
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_BufferingMode(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_BufferingType(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_BufferingRate(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpRate, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_BufferStoreNum(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpNum, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_BufferSampleTriggerStoreNum(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpNum, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_BufferTriggerPoint(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpNum, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_BufferTriggerDelay(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpValue, Byte bccFlg);
        /// <summary>
        /// The only buffering setting that also takes dwOut, so its condition is set per output.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_BufferEventCondition(UInt32 hlc2Handle, UInt32 dwOut, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_ExecBuffering(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpStatus, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_BufferSelfStop(UInt32 hlc2Handle, UInt32 dwIO, ref UInt32 lpSelect, Byte bccFlg);
        /// <summary>
        /// Like the two reads after it, it takes dwOut and no dwIO, exchanging its result through a
        /// ref UInt32.
        /// </summary>
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_GetBufferState(UInt32 hlc2Handle, UInt32 dwOut, ref UInt32 lpStatus, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_GetBufferFinalDataPoint(UInt32 hlc2Handle, UInt32 dwOut, ref UInt32 lpNum, Byte bccFlg);
        [DllImport("HLC2_DLL.dll")]
        private static extern HLC2_STATUS HLC2_GetBufferTriggerCount(UInt32 hlc2Handle, UInt32 dwOut, ref UInt32 lpCount, Byte bccFlg);
        #endregion //[DLLdefine定義]

        #region [Method処理] //HLC-DLLのラッパー用Method定義(public method定義) ========================================
        //========================================================================
        // HLC2_OpenByIndex インデックス指定でOpenします
        public HLC2_STATUS OpenByIndex(int index, out UInt32 handle)
        {
            // The int index is cast to UInt32 in the default unchecked context, so a negative
            // index wraps instead of throwing: -1 is sent as 4294967295. The handle comes from the
            // native call through the out parameter, whatever status is returned.
            return (HLC2_OpenByIndex((UInt32)index, out handle));
        }
        //========================================================================
        // HLC2_GetCount PCと接続しているヘッドの台数を取得します            
        public HLC2_STATUS GetCount(out UInt32 numDevs)
        {
            // The count comes straight from the native side; the out parameter means the caller's
            // variable is always assigned once the call returns.
            return (HLC2_GetCount(out numDevs));
        }
        //========================================================================
        // HLC2_Init 指定したヘッドの初期化を行います                    
        public HLC2_STATUS Init(UInt32 hlc2Handle)
        {
            // Expects a handle previously filled by Open or OpenByIndex; the wrapper does not
            // check it and reports problems only through the returned status.
            return (HLC2_Init(hlc2Handle));
        }
        //========================================================================
        // HLC2_Close 指定したヘッドのOpen解除を行います                   
        public HLC2_STATUS Close(UInt32 hlc2Handle)
        {
            // Passes the handle by value, so the caller's copy is not cleared; after closing, the
            // caller should stop using it.
            return (HLC2_Close(hlc2Handle));
        }
        //========================================================================
        // HLC2_GetSerialNumber  PCから接続されているヘッドのシリアルNoを取得します   
        public HLC2_STATUS GetSerialNumber(UInt32 dwIndex, out String serialNumber)
        {
            // A 256-character capacity is the room given to the native call to write the serial
            // number into.
            StringBuilder buf = new StringBuilder(256);
            // This initial value is overwritten by the call on the next line and has no effect on
            // the result.
            HLC2_STATUS status = HLC2_STATUS.HLC2_OK;
            // The index is passed through without a range check.
            status = HLC2_GetSerialNumber(dwIndex, buf);
            // The text is copied out whatever the status. On failure the caller gets whatever the
            // buffer holds, so the status must be checked before the serial number is used.
            serialNumber = buf.ToString();
            // The native status is returned unchanged.
            return status;
        }
        //========================================================================
        // HLC2_Open 指定したヘッドのOpenを行います                       
        public HLC2_STATUS Open(out UInt32 hlc2Handle, String serialNumber)
        {
            // The serial number is copied into a builder sized to fit it. A null serialNumber
            // yields an empty builder, so the native side receives an empty string rather than a
            // null pointer.
            StringBuilder buf = new StringBuilder(serialNumber);
            // The handle written by the native side reaches the caller through the out parameter.
            return (HLC2_Open(out hlc2Handle, buf));
        }
        //========================================================================
        // HLC2_OutZeroSet 指定したアンプの   ZERO SETを設定します         
        public HLC2_STATUS OutZeroSet(UInt32 hlc2Handle, OUT_SELECT dwOut, IO dwIO, ref UInt32 lpSelect, BCC bccFlg)
        {
            // Both enums are cast to the native types: OUT2 with OUTPUT is sent as dwOut 1 and
            // dwIO 1, and BCC.ENABLED as byte 0. lpSelect is passed by ref, so after the call the
            // caller's variable holds whatever the native side left in it.
            return (HLC2_OutZeroSet(hlc2Handle, (UInt32)dwOut, (UInt32)dwIO, ref lpSelect, (Byte)bccFlg));
        }
        // HLC2_OutTiming 指定したアンプの  TIMING を設定します              
        public HLC2_STATUS OutTiming(UInt32 hlc2Handle, OUT_SELECT dwOut, IO dwIO, ref UInt32 lpSelect, BCC bccFlg)
        {
            // Uses the same casting and by-ref exchange as OutZeroSet, applied to the TIMING
            // setting.
            return (HLC2_OutTiming(hlc2Handle, (UInt32)dwOut, (UInt32)dwIO, ref lpSelect, (Byte)bccFlg));
        }
        // HLC2_OutReset   指定したアンプの RESET を設定します              
        public HLC2_STATUS OutReset(UInt32 hlc2Handle, OUT_SELECT dwOut, IO dwIO, ref UInt32 lpSelect, BCC bccFlg)
        {
            // Uses the same casting and by-ref exchange as OutZeroSet, applied to the RESET
            // setting.
            return (HLC2_OutReset(hlc2Handle, (UInt32)dwOut, (UInt32)dwIO, ref lpSelect, (Byte)bccFlg));
        }
        //========================================================================
        // HLC2_GetMeasureValue 指定したアンプの測定値を取得します              
        public HLC2_STATUS GetMeasureValue(UInt32 hlc2Handle, OUT_SELECT dwOut, ref double lpdValue, BCC bccFlg)
        {
            // There is no IO argument: the native call takes only the output number. The measured
            // value is written into the caller's lpdValue through ref, so the caller must
            // initialise it before calling, even though only the returned value matters.
            return (HLC2_GetMeasureValue(hlc2Handle, (UInt32)dwOut, ref lpdValue, (Byte)bccFlg));
        }
        //========================================================================
        #endregion //[Method処理]
    }
}
