using System;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Collections.Generic;
using System.Windows;

namespace Solriro.Drivers
{
    /// <summary>
    /// Derives from MarshalByRefObject, so callers in other processes hold a proxy and each call
    /// runs on the hosting instance, not on a copy. If a Func property was never assigned, calling
    /// it throws NullReferenceException inside the forwarding method. The remoting layer then
    /// returns that exception to the remote caller.
    /// </summary>
    public class ComObject : MarshalByRefObject
    {
        /// <summary>
        /// Used as the IPC port name in the client URL. The hosting side must register its IPC
        /// server channel under this same port name, or the proxy's first call cannot connect.
        /// </summary>
        public const string SERVERID = "{AD234CC5-F032-4785-B694-1866590D536A}";
        public const string HANDRER = "handler";
        /// <summary>
        /// Cached proxy shared by every reader of Instance in this AppDomain. It stays null until
        /// the first get.
        /// </summary>
        static ComObject instance = null;

        /// <summary>
        /// An explicit static constructor, even an empty one, stops the type from being marked
        /// beforefieldinit. The static field is therefore initialised exactly when the type is
        /// first used.
        /// </summary>
        static ComObject()
        {

        }

        /// <summary>
        /// Lazily creates the client-side proxy. Activator.GetObject only builds a proxy for the
        /// URL and contacts nothing. A missing or unreachable host therefore shows up as a remoting
        /// exception on the first method call, not on this get.
        /// </summary>
        public static ComObject Instance
        {
            get
            {
                // Registration and proxy creation happen on a get that finds the cache null. Once
                // a proxy is stored, later gets skip both and return it.
                if (instance == null)
                {
                    ChannelServices.RegisterChannel(new IpcClientChannel(), true);
                    // Returns a transparent proxy typed as ComObject. The cast succeeds because
                    // the proxy stands in for the requested type, and every later call on it is
                    // sent over the channel to the hosting instance.
                    instance = (ComObject)Activator.GetObject(typeof(ComObject),
                        "ipc://" + SERVERID + "/" + HANDRER);
                }
                return instance;
            }
        }

        /// <summary>
        /// These delegate properties hold the real behaviour of the forwarding methods further
        /// down. Most methods call the property named like themselves plus Func, with the same
        /// parameters and return type. The ones in this first group take no serial number, so they
        /// answer for the host as a whole.
        /// </summary>
        public Func<List<string>> GetDummyComUnitsFunc { get; set; }
        public Func<int> GetDummyControllerCountFunc { get; set; }
        public Func<int> GetDummyHeadModeCodeFunc { get; set; }
        public Func<UInt16> GetErrorStatusFunc { get; set; }
        public Func<bool> GetComErrorStatusFunc { get; set; }
        public Func<byte> GetAlarmStatusFunc { get; set; }
        /// <summary>
        /// The bool is the only argument. GetOperationTime forwards its isController parameter here
        /// unchanged, so the delegate alone decides which operation time comes back.
        /// </summary>
        public Func<bool, UInt16> GetOperationTimeFunc { get; set; }
        public Func<Int32> GetHLG2OperationTimeFunc { get; set; }
        public Func<string> GetLabelFunc { get; set; }
        public Func<string> GetHLG2LabelFunc { get; set; }
        /// <summary>
        /// From here, the delegates take a serial-number string as their first argument. The
        /// forwarding methods pass it through untouched, and the delegate uses it to choose the
        /// unit addressed.
        /// </summary>
        public Func<string, Int32> GetHLG2PanelDisplayFunc { get; set; }

        public Func<string, Int32> GetHLG2ProductNumberFunc { get; set; }
        public Func<string, Int32> GetHLG2BankNumberFunc { get; set; }
        public Func<string, Int32> GetHLG2HighValueFunc { get; set; }
        public Func<string, Int32> GetHLG2LowValueFunc { get; set; }
        public Func<string, Int32> GetHLG2HysteresisFunc { get; set; }
        public Func<string, Int32> GetHLG2AllowanceFunc { get; set; }
        public Func<string, bool> GetHLG2ConnectionFunc { get; set; }
        public Func<string, Int32> GetHLG2MeasuredModeFunc { get; set; }
        public Func<string, Int32> GetHLG2TimingModeFunc { get; set; }
        public Func<string, bool> GetHLG2TimingInputFunc { get; set; }
        public Func<string, Int32> GetHLG2MeasuredValueFunc { get; set; }
        public Func<string, Int32> GetHLG2ZeroSetValueFunc { get; set; }
        public Func<string, Int32> GetHLG2AverageTimesFunc { get; set; }
        public Func<string, bool> GetHLG2ZeroSetFunc { get; set; }
        public Func<string, Int32> GetHLG2OffSetValueFunc { get; set; }
        public Func<string, Int32> GetHLG2AlarmDelayCountFunc { get; set; }
        public Func<string, Int32> GetHLG2DummyWavePatternFunc { get; set; }
        /// <summary>
        /// The result is a three-dimensional int array. Like other values that are not
        /// MarshalByRefObject, it crosses the channel by value, so a remote caller receives a
        /// serialised copy.
        /// </summary>
        public Func<string, int[,,]> GetHLG2WaveDataFunc { get; set; }
        /// <summary>
        /// The int argument is the count passed in by GetHLG2BuffData.
        /// </summary>
        public Func<string, int, List<int>> GetHLG2BuffDataFunc { get; set; }
        public Func<byte[]> GetIotFlgCommandDataFunc { get; set; }

        /// <summary>
        /// PX accessors follow. Most getters have a matching setter that takes the same key
        /// arguments plus the new value and returns the delegate's bool result.
        /// </summary>
        public Func<string, bool> GetPXConnectionFunc { get; set; }
        public Func<string, bool> GetPXSystemDataCrcErrorFunc { get; set; }
        public Func<string, UInt16> GetPXOperationStatusFunc { get; set; }
        public Func<string, short, bool> SetPXComMotorControlFunc { get; set; }
        public Func<string, short> GetPXMotorCyclesFunc { get; set; }
        public Func<string, short, bool> SetPXMotorCyclesFunc { get; set; }
        public Func<string, short> GetPXOutputModeFunc { get; set; }
        public Func<string, short, bool> SetPXOutputModeFunc { get; set; }
        public Func<string, short> GetPXErrorOutputModeFunc { get; set; }
        public Func<string, short, bool> SetPXErrorOutputModeFunc { get; set; }
        public Func<string, short> GetPXHysteresisModeFunc { get; set; }
        public Func<string, short, bool> SetPXHysteresisModeFunc { get; set; }
        public Func<string, short> GetPXZoneSetFunc { get; set; }
        public Func<string, short, bool> SetPXZoneSetFunc { get; set; }
        /// <summary>
        /// From here, many PX accessors take a zone number and then an area number after the serial
        /// number. Setters add the value last, so SetPXOnDelayTime(serial, 1, 2, 50) reaches
        /// SetPXOnDelayTimeFunc(serial, 1, 2, 50).
        /// </summary>
        public Func<string, short, short, short> GetPXOnDelayTimeFunc { get; set; }
        public Func<string, short, short, short, bool> SetPXOnDelayTimeFunc { get; set; }
        public Func<string, short, short, short> GetPXOffDelayTimeFunc { get; set; }
        public Func<string, short, short, short, bool> SetPXOffDelayTimeFunc { get; set; }
        public Func<string, short, short, short> GetPXMinimumDetectionSizeFunc { get; set; }
        public Func<string, short, short, short, bool> SetPXMinimumDetectionSizeFunc { get; set; }
        /// <summary>
        /// Size is carried as a decimal array. Its length is whatever the getter delegate produces
        /// or the setter's caller supplies, since no count is fixed here.
        /// </summary>
        public Func<string, short, short, decimal[]> GetPXAgvSizeFunc { get; set; }
        public Func<string, short, short, decimal[], bool> SetPXAgvSizeFunc { get; set; }
        public Func<string, short, short, double> GetPXMountAngleFunc { get; set; }
        public Func<string, short, short, double, bool> SetPXMountAngleFunc { get; set; }
        public Func<string, short, short, byte> GetPXAreaSettingModeFunc { get; set; }
        public Func<string, short, short, byte, bool> SetPXAreaSettingModeFunc { get; set; }
        public Func<string, short, short, bool> GetPXIsAreaEnabledFunc { get; set; }
        public Func<string, short, short, bool, bool> SetPXIsAreaEnabledFunc { get; set; }
        public Func<string, short, short, bool> GetPXIsAgvEnabledFunc { get; set; }
        public Func<string, short, short, bool, bool> SetPXIsAgvEnabledFunc { get; set; }
        public Func<string, short, short, bool> GetPXIsUpsideDownFunc { get; set; }
        public Func<string, short, short, bool, bool> SetPXIsUpsideDownFunc { get; set; }
        /// <summary>
        /// Points use the System.Windows Point struct. The list is serialised across the channel,
        /// so changing a returned list on the client does not change the host's data.
        /// </summary>
        public Func<string, short, short, List<Point>> GetPXDataPointsFunc { get; set; }
        public Func<string, short, short, List<Point>, bool> SetPXDataPointsFunc { get; set; }
        public Func<string, short, short, List<double>> GetPXCirclePointsFunc { get; set; }
        public Func<string, short, short, List<double>, bool> SetPXCirclePointsFunc { get; set; }
        public Func<string, short> GetPXTeachingStatusFunc { get; set; }
        public Func<string, short, bool> SetPXTeachingStatusFunc { get; set; }
        public Func<string, short> GetPXTestModeFunc { get; set; }
        public Func<string, short, bool> SetPXTestModeFunc { get; set; }
        public Func<string, short> GetPXViewDataUpdateFlagFunc { get; set; }
        /// <summary>
        /// Raw view bytes are returned as produced by the delegate. GetPXViewDataUpdateFlagFunc is
        /// a separate call, so the flag and the data are read in two round trips.
        /// </summary>
        public Func<string, byte[]> GetPXViewDataFunc { get; set; }
        public Func<string, bool[]> GetPXIoIoIndicatorFunc { get; set; }
        public Func<string, bool[]> GetPXAreaIntrusionResultFunc { get; set; }
        /// <summary>
        /// The bool array is forwarded whole. Its length and element meaning are decided entirely
        /// by the assigned delegate.
        /// </summary>
        public Func<string, bool[], bool> SetPXOutputFunc { get; set; }


        /// <summary>
        /// HLG2 state getters. The error state is Int32 and the other states are Int16, and the
        /// forwarding methods return them in those same widths.
        /// </summary>
        public Func<string, Int32> GetHLG2ErrorStateFunc { get; set; }
        public Func<string, Int16> GetHLG2SensorStateFunc { get; set; }
        public Func<string, Int16> GetHLG2AlarmStateFunc { get; set; }
        public Func<string, Int16> GetHLG2WarnIOTStateFunc { get; set; }
        public Func<string, Int16> GetHLG2ErrorIOTStateFunc { get; set; }
        /// <summary>
        /// HLG2 setters. Each takes the serial number and one value, and each returns the
        /// delegate's bool without further checks.
        /// </summary>
        public Func<string, int, bool> SetHLG2PanelDisplayFunc { get; set; }
        public Func<string, int, bool> SetHLG2BankNumberFunc { get; set; }
        public Func<string, int, bool> SetHLG2HighValueFunc { get; set; }
        public Func<string, int, bool> SetHLG2LowValueFunc { get; set; }
        public Func<string, int, bool> SetHLG2HysteresisFunc { get; set; }
        public Func<string, int, bool> SetHLG2AllowanceFunc { get; set; }
        public Func<string, int, bool> SetHLG2MeasuredModeFunc { get; set; }
        public Func<string, int, bool> SetHLG2TimingModeFunc { get; set; }
        public Func<string, bool, bool> SetHLG2TimingInputFunc { get; set; }
        public Func<string, bool, bool> SetHLG2MeasuredValueResetFunc { get; set; }
        public Func<string, bool, bool> SetHLG2IsLaserFunc { get; set; }
        public Func<string, int, bool> SetHLG2AverageTimesFunc { get; set; }
        public Func<string, bool, bool> SetHLG2ZeroSetFunc { get; set; }
        public Func<string, int, bool> SetHLG2OffSetValueFunc { get; set; }
        public Func<string, int, bool> SetHLG2AlarmDelayCountFunc { get; set; }

        /// <summary>
        /// Logging data comes back as a list of int arrays. Each array is serialised separately
        /// when crossing the channel.
        /// </summary>
        public Func<string, List<int[]>> GetHLG2LoggingDataFunc { get; set; }
        public Func<string, Byte> GetHLG2BuffInfoFunc { get; set; }
        /// <summary>
        /// Raw byte access by address and size. The setter also carries the bytes. Whether the
        /// array length must equal size is up to the assigned delegate, because the forwarding
        /// methods pass all three through unchanged.
        /// </summary>
        public Func<string, int, int, byte[]> GetSystemDataFunc { get; set; }
        public Func<string, int, int, byte[], bool> SetSystemDataFunc { get; set; }

        /// <summary>
        /// CEF port accessors take a serial number and an int port selector. Configuration is
        /// exchanged as a list of strings in both directions.
        /// </summary>
        public Func<string, int, List<string>> GetScLg2CEFPortConfigFunc { get; set; }
        public Func<string, int, List<string>, bool> SetScLg2CEFPortConfigFunc { get; set; }
        public Func<string, int, List<string>> GetScLg2CEFDeviceStatusFunc { get; set; }
        /// <summary>
        /// Parameters are addressed by port, index and subIndex, in that order, and are moved as
        /// raw bytes. The setter appends the byte array as the last argument.
        /// </summary>
        public Func<string, int, int, int, byte[]> GetScLg2CEFPortParameterFunc { get; set; }
        public Func<string, int, int, int, byte[], bool> SetScLg2CEFPortParameterFunc { get; set; }

        /// <summary>
        /// Returning null means no lease is created for this object. The remoting lease manager
        /// never disconnects it, so a proxy keeps working however long it sits idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// A pure forwarder, like every method that follows. Nothing is validated, cached or
        /// converted, and any exception raised by the delegate reaches the remote caller after
        /// crossing the channel.
        /// </summary>
        public List<string> GetDummyComUnits()
        {
            return GetDummyComUnitsFunc();
        }

        public int GetDummyControllerCount()
        {
            return GetDummyControllerCountFunc();
        }

        /// <summary>
        /// Forwards to GetDummyHeadModeCodeFunc, whose name differs from this method's. That is the
        /// property to assign to supply this value.
        /// </summary>
        public int GetDummyHeadModelCode()
        {
            return GetDummyHeadModeCodeFunc();
        }

        public UInt16 GetErrorStatus()
        {
            return GetErrorStatusFunc();
        }

        public bool GetComErrorStatus()
        {
            return GetComErrorStatusFunc();
        }

        public byte GetAlarmStatus()
        {
            return GetAlarmStatusFunc();
        }

        /// <summary>
        /// isController becomes the delegate's only argument, and the UInt16 it returns is handed
        /// back as is.
        /// </summary>
        public UInt16 GetOperationTime(bool isController)
        {
            return GetOperationTimeFunc(isController);
        }

        public Int32 GetHLG2OperationTime()
        {
            return GetHLG2OperationTimeFunc();
        }

        public string GetLabel()
        {
            return GetLabelFunc();
        }

        public string GetHLG2Label()
        {
            return GetHLG2LabelFunc();
        }

        public Int32 GetHLG2PanelDisplay(string serialNo)
        {
            return GetHLG2PanelDisplayFunc(serialNo);
        }

        public Int32 GetHLG2ProductNumber(string serialNo)
        {
            return GetHLG2ProductNumberFunc(serialNo);
        }

        public Int32 GetHLG2BankNumber(string serialNo)
        {
            return GetHLG2BankNumberFunc(serialNo);
        }

        public Int32 GetHLG2HighValue(string serialNo)
        {
            return GetHLG2HighValueFunc(serialNo);
        }

        public Int32 GetHLG2LowValue(string serialNo)
        {
            return GetHLG2LowValueFunc(serialNo);
        }

        public Int32 GetHLG2Hysteresis(string serialNo)
        {
            return GetHLG2HysteresisFunc(serialNo);
        }

        public Int32 GetHLG2Allowance(string serialNo)
        {
            return GetHLG2AllowanceFunc(serialNo);
        }
        
        public bool GetHLG2Connection(string serialNo)
        {
            return GetHLG2ConnectionFunc(serialNo);
        }

        public Int32 GetHLG2MeasuredMode(string serialNo)
        {
            return GetHLG2MeasuredModeFunc(serialNo);
        }

        public Int32 GetHLG2TimingMode(string serialNo)
        {
            return GetHLG2TimingModeFunc(serialNo);
        }

        public bool GetHLG2TimingInput(string serialNo)
        {
            return GetHLG2TimingInputFunc(serialNo);
        }

        public Int32 GetHLG2MeasuredValue(string serialNo)
        {
            return GetHLG2MeasuredValueFunc(serialNo);
        }
        
        public Int32 GetHLG2AverageTimes(string serialNo)
        {
            return GetHLG2AverageTimesFunc(serialNo);
        }
        public bool GetHLG2ZeroSet(string serialNo)
        {
            return GetHLG2ZeroSetFunc(serialNo);
        }
        public Int32 GetHLG2ZeroSetValue(string serialNo)
        {
            return GetHLG2ZeroSetValueFunc(serialNo);
        }
        public Int32 GetHLG2OffSetValue(string serialNo)
        {
            return GetHLG2OffSetValueFunc(serialNo);
        }

        public Int32 GetHLG2AlarmDelayCount(string serialNo)
        {
            return GetHLG2AlarmDelayCountFunc(serialNo);
        }

        public Int32 GetHLG2DummyWavePattern(string serialNo)
        {
            return GetHLG2DummyWavePatternFunc(serialNo);
        }

        /// <summary>
        /// The array produced by the delegate is serialised as a whole for the remote caller, so
        /// large dimensions mean a large message on each call.
        /// </summary>
        public int[,,] GetHLG2WaveData(string serialNo)
        {
            return GetHLG2WaveDataFunc(serialNo);
        }

        /// <summary>
        /// count is passed straight to the delegate. This method neither checks it against the
        /// returned list's length nor trims the result.
        /// </summary>
        public List<int> GetHLG2BuffData(string serialNo, int count)
        {
            return GetHLG2BuffDataFunc(serialNo, count);
        }

        public List<int[]> GetHLG2LoggingData(string serialNo)
        {
            return GetHLG2LoggingDataFunc(serialNo);
        }

        public byte[] GetIotFlgCommandData()
        {
            return GetIotFlgCommandDataFunc();
        }

        public bool GetPXConnection(string serialNo)
        {
            return GetPXConnectionFunc(serialNo);
        }

        public bool GetPXSystemDataCrcError(string serialNo)
        {
            return GetPXSystemDataCrcErrorFunc(serialNo);
        }

        public UInt16 GetPXOperationStatus(string serialNo)
        {
            return GetPXOperationStatusFunc(serialNo);
        }
        
        /// <summary>
        /// isControl is a short, not a bool, and reaches the delegate unchanged. What each value
        /// means is therefore decided by the assigned delegate.
        /// </summary>
        public bool SetPXComMotorControl(string serialNo, short isControl)
        {
            return SetPXComMotorControlFunc(serialNo, isControl);
        }

        public short GetPXMotorCycles(string serialNo)
        {
            return GetPXMotorCyclesFunc(serialNo);
        }

        public bool SetPXMotorCycles(string serialNo, short value)
        {
            return SetPXMotorCyclesFunc(serialNo, value);
        }

        public short GetPXOutputMode(string serialNo)
        {
            return GetPXOutputModeFunc(serialNo);
        }

        public bool SetPXOutputMode(string serialNo, short value)
        {
            return SetPXOutputModeFunc(serialNo, value);
        }

        public short GetPXErrorOutputMode(string serialNo)
        {
            return GetPXErrorOutputModeFunc(serialNo);
        }

        public bool SetPXErrorOutputMode(string serialNo, short value)
        {
            return SetPXErrorOutputModeFunc(serialNo, value);
        }

        public short GetPXHysteresisMode(string serialNo)
        {
            return GetPXHysteresisModeFunc(serialNo);
        }

        public bool SetPXHysteresisMode(string serialNo, short value)
        {
            return SetPXHysteresisModeFunc(serialNo, value);
        }

        /// <summary>
        /// Although the name ends in ZoneSetType, this forwards to GetPXZoneSetFunc.
        /// SetPXZoneSetType likewise forwards to SetPXZoneSetFunc.
        /// </summary>
        public short GetPXZoneSetType(string serialNo)
        {
            return GetPXZoneSetFunc(serialNo);
        }

        public bool SetPXZoneSetType(string serialNo, short value)
        {
            return SetPXZoneSetFunc(serialNo, value);
        }

        /// <summary>
        /// zoneNo and areaNo are forwarded in the order received. Swapping them at a call site
        /// would address a different zone and area without any error here.
        /// </summary>
        public short GetPXOnDelayTime(string serialNo, short zoneNo, short areaNo)
        {
            return GetPXOnDelayTimeFunc(serialNo, zoneNo, areaNo);
        }

        public bool SetPXOnDelayTime(string serialNo, short zoneNo, short areaNo, short value)
        {
            return SetPXOnDelayTimeFunc(serialNo, zoneNo, areaNo, value);
        }

        public short GetPXOffDelayTime(string serialNo, short zoneNo, short areaNo)
        {
            return GetPXOffDelayTimeFunc(serialNo, zoneNo, areaNo);
        }

        public bool SetPXOffDelayTime(string serialNo, short zoneNo, short areaNo, short value)
        {
            return SetPXOffDelayTimeFunc(serialNo, zoneNo, areaNo, value);
        }

        public short GetPXMinimumDetectionSize(string serialNo, short zoneNo, short areaNo)
        {
            return GetPXMinimumDetectionSizeFunc(serialNo, zoneNo, areaNo);
        }

        public bool SetPXMinimumDetectionSize(string serialNo, short zoneNo, short areaNo, short value)
        {
            return SetPXMinimumDetectionSizeFunc(serialNo, zoneNo, areaNo, value);
        }

        /// <summary>
        /// The decimal array returned to a remote caller is a copy. To change the stored size, call
        /// SetPXAgvSize rather than editing the array.
        /// </summary>
        public decimal[] GetPXAgvSize(string serialNo, short zoneNo, short areaNo)
        {
            return GetPXAgvSizeFunc(serialNo, zoneNo, areaNo);
        }

        public bool SetPXAgvSize(string serialNo, short zoneNo, short areaNo, decimal[] size)
        {
            return SetPXAgvSizeFunc(serialNo, zoneNo, areaNo, size);
        }

        public double GetPXMountAngle(string serialNo, short zoneNo, short areaNo)
        {
            return GetPXMountAngleFunc(serialNo, zoneNo, areaNo);
        }

        public bool SetPXMountAngle(string serialNo, short zoneNo, short areaNo, double angle)
        {
            return SetPXMountAngleFunc(serialNo, zoneNo, areaNo, angle);
        }

        public byte GetPXAreaSettingMode(string serialNo, short zoneNo, short areaNo)
        {
            return GetPXAreaSettingModeFunc(serialNo, zoneNo, areaNo);
        }

        public bool SetPXAreaSettingMode(string serialNo, short zoneNo, short areaNo, byte mode)
        {
            return SetPXAreaSettingModeFunc(serialNo, zoneNo, areaNo, mode);
        }

        public bool GetPXIsAreaEnabled(string serialNo, short zoneNo, short areaNo)
        {
            return GetPXIsAreaEnabledFunc(serialNo, zoneNo, areaNo);
        }

        public bool SetPXIsAreaEnabled(string serialNo, short zoneNo, short areaNo, bool isEnable)
        {
            return SetPXIsAreaEnabledFunc(serialNo, zoneNo, areaNo, isEnable);
        }

        public bool GetPXIsAgvEnabled(string serialNo, short zoneNo, short areaNo)
        {
            return GetPXIsAgvEnabledFunc(serialNo, zoneNo, areaNo);
        }

        public bool SetPXIsAgvEnabled(string serialNo, short zoneNo, short areaNo, bool isEnable)
        {
            return SetPXIsAgvEnabledFunc(serialNo, zoneNo, areaNo, isEnable);
        }

        public bool GetPXIsUpsideDown(string serialNo, short zoneNo, short areaNo)
        {
            return GetPXIsUpsideDownFunc(serialNo, zoneNo, areaNo);
        }

        public bool SetPXIsUpsideDown(string serialNo, short zoneNo, short areaNo, bool isEnable)
        {
            return SetPXIsUpsideDownFunc(serialNo, zoneNo, areaNo, isEnable);
        }

        /// <summary>
        /// The returned list is serialised, so a remote caller's edits stay local until passed back
        /// through SetPXDataPoints.
        /// </summary>
        public List<Point> GetPXDataPoints(string serialNo, short zoneNo, short areaNo)
        {
            return GetPXDataPointsFunc(serialNo, zoneNo, areaNo);
        }

        public bool SetPXDataPoints(string serialNo, short zoneNo, short areaNo, List<Point> dataPoints)
        {
            return SetPXDataPointsFunc(serialNo, zoneNo, areaNo, dataPoints);
        }
        
        public List<double> GetPXCirclePoints(string serialNo, short zoneNo, short areaNo)
        {
            return GetPXCirclePointsFunc(serialNo, zoneNo, areaNo);
        }

        public bool SetPXCirclePoints(string serialNo, short zoneNo, short areaNo, List<double> circleData)
        {
            return SetPXCirclePointsFunc(serialNo, zoneNo, areaNo, circleData);
        }

        public short GetPXTeachingStatus(string serialNo)
        {
            return GetPXTeachingStatusFunc(serialNo);
        }

        public bool SetPXTeachingStatus(string serialNo, short value)
        {
            return SetPXTeachingStatusFunc(serialNo, value);
        }

        public short GetPXTestMode(string serialNo)
        {
            return GetPXTestModeFunc(serialNo);
        }

        public bool SetPXTestMode(string serialNo, short value)
        {
            return SetPXTestModeFunc(serialNo, value);
        }

        public short GetPXViewDataUpdateFlag(string serialNo)
        {
            return GetPXViewDataUpdateFlagFunc(serialNo);
        }

        /// <summary>
        /// The byte array is forwarded exactly as the delegate returns it, including null.
        /// </summary>
        public byte[] GetPXViewData(string serialNo)
        {
            return GetPXViewDataFunc(serialNo);
        }

        public bool[] GetPXIoIoIndicator(string serialNo)
        {
            return GetPXIoIoIndicatorFunc(serialNo);
        }

        public bool[] GetPXAreaIntrusionResult(string serialNo)
        {
            return GetPXAreaIntrusionResultFunc(serialNo);
        }

        /// <summary>
        /// The outputs array is serialised to the host as a copy. Changes the delegate makes to its
        /// elements are not seen by a remote caller.
        /// </summary>
        public bool SetPXOutput(string serialNo, bool[] outputs)
        {
            return SetPXOutputFunc(serialNo, outputs);
        }

        public int GetHLG2ErrorState(string serialNo)
        {
            return GetHLG2ErrorStateFunc(serialNo);
        }

        public short GetHLG2SensorState(string serialNo)
        {
            return GetHLG2SensorStateFunc(serialNo);
        }

        public short GetHLG2AlarmState(string serialNo)
        {
            return GetHLG2AlarmStateFunc(serialNo);
        }

        public short GetHLG2WarnIOTState(string serialNo)
        {
            return GetHLG2WarnIOTStateFunc(serialNo);
        }

        public short GetHLG2ErrorIOTState(string serialNo)
        {
            return GetHLG2ErrorIOTStateFunc(serialNo);
        }

        /// <summary>
        /// Like the other HLG2 setters, this returns the delegate's own bool. No success check or
        /// retry is added here.
        /// </summary>
        public bool SetHLG2PanelDisplay(string serialNo, int type)
        {
            return SetHLG2PanelDisplayFunc(serialNo, type);
        }

        public bool SetHLG2BankNumber(string serialNo, int mode)
        {
            return SetHLG2BankNumberFunc(serialNo, mode);
        }

        public bool SetHLG2HighValue(string serialNo, int mode)
        {
            return SetHLG2HighValueFunc(serialNo, mode);
        }

        public bool SetHLG2LowValue(string serialNo, int mode)
        {
            return SetHLG2LowValueFunc(serialNo, mode);
        }

        public bool SetHLG2Hysteresis(string serialNo, int mode)
        {
            return SetHLG2HysteresisFunc(serialNo, mode);
        }

        public bool SetHLG2Allowance(string serialNo, int allowance)
        {
            return SetHLG2AllowanceFunc(serialNo, allowance);
        }

        public bool SetHLG2MeasuredMode(string serialNo, int mode)
        {
            return SetHLG2MeasuredModeFunc(serialNo, mode);
        }

        public bool SetHLG2TimingMode(string serialNo, int mode)
        {
            return SetHLG2TimingModeFunc(serialNo, mode);
        }

        public bool SetHLG2TimingInput(string serialNo, bool input)
        {
            return SetHLG2TimingInputFunc(serialNo, input);
        }

        public bool SetHLG2MeasuredValueReset(string serialNo, bool input)
        {
            return SetHLG2MeasuredValueResetFunc(serialNo, input);
        }

        public bool SetHLG2IsLaser(string serialNo, bool isLaser)
        {
            return SetHLG2IsLaserFunc(serialNo, isLaser);
        }

        public bool SetHLG2AverageTimes(string serialNo, int averageTimes)
        {
            return SetHLG2AverageTimesFunc(serialNo, averageTimes);
        }

        public bool SetHLG2ZeroSet(string serialNo, bool isZeroSetOn)
        {
            return SetHLG2ZeroSetFunc(serialNo, isZeroSetOn);
        }

        public bool SetHLG2OffSetValue(string serialNo, int offSetValue)
        {
            return SetHLG2OffSetValueFunc(serialNo, offSetValue);
        }

        /// <summary>
        /// The int parameter, named offSetValue, is what SetHLG2AlarmDelayCountFunc receives as the
        /// alarm delay count.
        /// </summary>
        public bool SetHLG2AlarmDelayCount(string serialNo, int offSetValue)
        {
            return SetHLG2AlarmDelayCountFunc(serialNo, offSetValue);
        }

        public Byte GetHLG2BuffInfo(string serialNo)
        {
            return GetHLG2BuffInfoFunc(serialNo);
        }

        /// <summary>
        /// Address and size are passed on unchanged. The length of the returned array depends on
        /// the delegate, not on a check here.
        /// </summary>
        public byte[] GetSystemData(string serialNo, int address, int size)
        {
            return GetSystemDataFunc(serialNo, address, size);
        }

        /// <summary>
        /// The bytes array travels by value to the host. The bool returned is the delegate's report
        /// of the write.
        /// </summary>
        public bool SetSystemData(string serialNo, int address, int size, byte[] bytes)
        {
            return SetSystemDataFunc(serialNo, address, size, bytes);
        }

        public List<string> GetScLg2CEFPortConfig(string serialNo, int no)
        {
            return GetScLg2CEFPortConfigFunc(serialNo, no);
        }

        public bool SetScLg2CEFPortConfig(string serialNo, int no, List<string> configs)
        {
            return SetScLg2CEFPortConfigFunc(serialNo, no, configs);
        }

        public List<string> GetScLg2CEFDeviceStatus(string serialNo, int no)
        {
            return GetScLg2CEFDeviceStatusFunc(serialNo, no);
        }

        /// <summary>
        /// The four key arguments reach the delegate in the order serialNo, no, index, subIndex.
        /// The raw bytes come back unparsed.
        /// </summary>
        public byte[] GetScLg2CEFPortParameter(string serialNo, int no, int index, int subIndex)
        {
            return GetScLg2CEFPortParameterFunc(serialNo, no, index, subIndex);
        }

        public bool SetScLg2CEFPortParameter(string serialNo, int no, int index, int subIndex, byte[] param)
        {
            return SetScLg2CEFPortParameterFunc(serialNo, no, index, subIndex, param);
        }
    }

    /// <summary>
    /// TimeOutПЗЙщСд
    /// </summary>
    public class InfiniteSponsor : MarshalByRefObject, ISponsor
    {
        /// <summary>
        /// ТќЛАИќаТЪБМфЃЈзмаТМьГ§ЪБМфЃЉ
        /// </summary>
        /// <param name="lease">ТРДцЖдЯѓ</param>
        public TimeSpan Renewal(ILease lease)
        {
            // Whenever the lease manager consults this sponsor, the lease is extended by its full
            // initial lease time, so any lease holding this sponsor keeps being renewed. Because
            // the class is a MarshalByRefObject, the lease manager reaches it by a callback over
            // the channel rather than through a copy.
            return lease.InitialLeaseTime;
        }
    }
}
