// Stand-in for the device emulator host (HGComMock.exe), which is not at hand: it publishes one
// Solriro.Drivers.ComObject on the IPC server channel ComObject.SERVERID under ComObject.HANDRER and
// assigns the Funcs that the emulated devices' Com* commands call. Values are kept per call name and
// per key the call passes (serial number, zone/area, port/index); a value written is the value read
// back, a value never written reads as a plain default sized for what the callers index.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using Solriro.Drivers;

namespace HGComMock
{
    internal class Program
    {
        private static readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();

        private static void Main()
        {
            // The client registers its channel with ensureSecurity: true, so the server does too.
            ChannelServices.RegisterChannel(new IpcServerChannel(ComObject.SERVERID), true);
            var com = new ComObject();

            // HG (controller and units); these calls pass no key.
            com.GetErrorStatusFunc = () => 0;
            com.GetComErrorStatusFunc = () => false;
            com.GetAlarmStatusFunc = () => 0;
            com.GetOperationTimeFunc = isController => 0;
            com.GetLabelFunc = () => "";
            com.GetDummyControllerCountFunc = () => 0;
            com.GetDummyHeadModeCodeFunc = () => 0;
            com.GetIotFlgCommandDataFunc = () => null;

            // HL-G2
            com.GetHLG2OperationTimeFunc = () => 0;
            com.GetHLG2ConnectionFunc = s => true;
            com.GetHLG2ProductNumberFunc = s => 0;
            com.GetHLG2MeasuredValueFunc = s => 0;
            com.GetHLG2ZeroSetValueFunc = s => 0;
            com.GetHLG2ErrorStateFunc = s => 0;
            com.GetHLG2SensorStateFunc = s => 0;
            com.GetHLG2AlarmStateFunc = s => 0;
            com.GetHLG2WarnIOTStateFunc = s => 0;
            com.GetHLG2ErrorIOTStateFunc = s => 0;
            com.GetHLG2BuffInfoFunc = s => 0;
            com.GetHLG2BuffDataFunc = (s, count) => new List<int>(new int[count]);
            // 40 rows of source, type, value (ComLoggingData.LoggingDataCountNum).
            com.GetHLG2LoggingDataFunc = s => Enumerable.Range(0, 40).Select(i => new int[3]).ToList();
            // [pattern, frame, cell]: 512 cells, then the peak and the peak cell (ComReceivedWave).
            com.GetHLG2DummyWavePatternFunc = s => 0;
            com.GetHLG2WaveDataFunc = s => new int[1, 1, 514];
            com.GetHLG2PanelDisplayFunc = s => Get<int>(0, "HLG2PanelDisplay", s);
            com.SetHLG2PanelDisplayFunc = (s, v) => Set(v, "HLG2PanelDisplay", s);
            // Banks are numbered 1 to 4 (BankNumbers); a controller starts on bank 1.
            com.GetHLG2BankNumberFunc = s => Get<int>(1, "HLG2BankNumber", s);
            com.SetHLG2BankNumberFunc = (s, v) => Set(v, "HLG2BankNumber", s);
            com.GetHLG2HighValueFunc = s => Get<int>(0, "HLG2HighValue", s);
            com.SetHLG2HighValueFunc = (s, v) => Set(v, "HLG2HighValue", s);
            com.GetHLG2LowValueFunc = s => Get<int>(0, "HLG2LowValue", s);
            com.SetHLG2LowValueFunc = (s, v) => Set(v, "HLG2LowValue", s);
            com.GetHLG2HysteresisFunc = s => Get<int>(0, "HLG2Hysteresis", s);
            com.SetHLG2HysteresisFunc = (s, v) => Set(v, "HLG2Hysteresis", s);
            com.GetHLG2AllowanceFunc = s => Get<int>(0, "HLG2Allowance", s);
            com.SetHLG2AllowanceFunc = (s, v) => Set(v, "HLG2Allowance", s);
            com.GetHLG2MeasuredModeFunc = s => Get<int>(0, "HLG2MeasuredMode", s);
            com.SetHLG2MeasuredModeFunc = (s, v) => Set(v, "HLG2MeasuredMode", s);
            com.GetHLG2TimingModeFunc = s => Get<int>(0, "HLG2TimingMode", s);
            com.SetHLG2TimingModeFunc = (s, v) => Set(v, "HLG2TimingMode", s);
            com.GetHLG2TimingInputFunc = s => Get<bool>(false, "HLG2TimingInput", s);
            com.SetHLG2TimingInputFunc = (s, v) => Set(v, "HLG2TimingInput", s);
            com.GetHLG2AverageTimesFunc = s => Get<int>(0, "HLG2AverageTimes", s);
            com.SetHLG2AverageTimesFunc = (s, v) => Set(v, "HLG2AverageTimes", s);
            com.GetHLG2ZeroSetFunc = s => Get<bool>(false, "HLG2ZeroSet", s);
            com.SetHLG2ZeroSetFunc = (s, v) => Set(v, "HLG2ZeroSet", s);
            com.GetHLG2OffSetValueFunc = s => Get<int>(0, "HLG2OffSetValue", s);
            com.SetHLG2OffSetValueFunc = (s, v) => Set(v, "HLG2OffSetValue", s);
            com.GetHLG2AlarmDelayCountFunc = s => Get<int>(0, "HLG2AlarmDelayCount", s);
            com.SetHLG2AlarmDelayCountFunc = (s, v) => Set(v, "HLG2AlarmDelayCount", s);
            com.SetHLG2MeasuredValueResetFunc = (s, v) => Set(v, "HLG2MeasuredValueReset", s);
            com.SetHLG2IsLaserFunc = (s, v) => Set(v, "HLG2IsLaser", s);

            // PX
            com.GetPXConnectionFunc = s => true;
            com.SetPXComMotorControlFunc = (s, v) => Set(v, "PXComMotorControl", s);
            com.GetPXIoIoIndicatorFunc = s => new bool[8];
            com.GetPXAreaIntrusionResultFunc = s => new bool[3];
            com.GetPXMotorCyclesFunc = s => Get<short>(0, "PXMotorCycles", s);
            com.SetPXMotorCyclesFunc = (s, v) => Set(v, "PXMotorCycles", s);
            com.GetPXErrorOutputModeFunc = s => Get<short>(0, "PXErrorOutputMode", s);
            com.SetPXErrorOutputModeFunc = (s, v) => Set(v, "PXErrorOutputMode", s);
            com.GetPXHysteresisModeFunc = s => Get<short>(0, "PXHysteresisMode", s);
            com.SetPXHysteresisModeFunc = (s, v) => Set(v, "PXHysteresisMode", s);
            com.GetPXZoneSetFunc = s => Get<short>(0, "PXZoneSet", s);
            com.SetPXZoneSetFunc = (s, v) => Set(v, "PXZoneSet", s);
            com.GetPXAreaSettingModeFunc = (s, z, a) => Get<byte>(0, "PXAreaSettingMode", s, z, a);
            com.SetPXAreaSettingModeFunc = (s, z, a, v) => Set(v, "PXAreaSettingMode", s, z, a);
            com.GetPXIsAreaEnabledFunc = (s, z, a) => Get<bool>(false, "PXIsAreaEnabled", s, z, a);
            com.SetPXIsAreaEnabledFunc = (s, z, a, v) => Set(v, "PXIsAreaEnabled", s, z, a);
            com.GetPXIsAgvEnabledFunc = (s, z, a) => Get<bool>(false, "PXIsAgvEnabled", s, z, a);
            com.SetPXIsAgvEnabledFunc = (s, z, a, v) => Set(v, "PXIsAgvEnabled", s, z, a);
            com.GetPXIsUpsideDownFunc = (s, z, a) => Get<bool>(false, "PXIsUpsideDown", s, z, a);
            com.SetPXIsUpsideDownFunc = (s, z, a, v) => Set(v, "PXIsUpsideDown", s, z, a);
            com.GetPXDataPointsFunc = (s, z, a) => Get(new List<Point>(), "PXDataPoints", s, z, a);
            com.SetPXDataPointsFunc = (s, z, a, v) => Set(v, "PXDataPoints", s, z, a);
            // First angle, second angle, radius (ComDataPoints).
            com.GetPXCirclePointsFunc = (s, z, a) => Get(new List<double> { 0, 0, 0 }, "PXCirclePoints", s, z, a);
            com.SetPXCirclePointsFunc = (s, z, a, v) => Set(v, "PXCirclePoints", s, z, a);
            com.GetPXAgvSizeFunc = (s, z, a) => Get(new decimal[4], "PXAgvSize", s, z, a);
            com.SetPXAgvSizeFunc = (s, z, a, v) => Set(v, "PXAgvSize", s, z, a);
            com.GetPXMountAngleFunc = (s, z, a) => Get<double>(0, "PXMountAngle", s, z, a);
            com.SetPXMountAngleFunc = (s, z, a, v) => Set(v, "PXMountAngle", s, z, a);

            // IO-Link: seven fields, index 0 unused; "0" parses where the callers parse a number.
            com.GetScLg2CEFDeviceStatusFunc = (s, no) => Enumerable.Repeat("0", 7).ToList();
            com.GetScLg2CEFPortConfigFunc = (s, no) => Enumerable.Repeat("0", 7).ToList();
            // Four bytes cover the 16- and 32-bit values the callers read from a parameter.
            com.GetScLg2CEFPortParameterFunc = (s, no, index, sub) => Get(new byte[4], "ScLg2CEFPortParameter", s, no, index, sub);
            com.SetScLg2CEFPortParameterFunc = (s, no, index, sub, v) => Set(v, "ScLg2CEFPortParameter", s, no, index, sub);

            RemotingServices.Marshal(com, ComObject.HANDRER);
            Console.WriteLine("HGComMock stand-in on ipc://{0}/{1}", ComObject.SERVERID, ComObject.HANDRER);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>The value last written under this call name and key, or the default.</summary>
        private static T Get<T>(T initial, string name, params object[] key)
        {
            object value;
            return values.TryGetValue(name + "|" + string.Join("|", key), out value) ? (T)value : initial;
        }

        /// <summary>Keeps the value under this call name and key.</summary>
        private static bool Set(object value, string name, params object[] key)
        {
            values[name + "|" + string.Join("|", key)] = value;
            return true;
        }
    }
}
