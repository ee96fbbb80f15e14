/*
 * Talks to a gateway master through EZSocketManager: it reads each port's mode and configuration
 * blocks from the station's dual-port memory over SLMP, reads the event area of buffer memory into
 * a CCLGWMasterEvent, and writes a per-port flag byte to the RY link device. Connect succeeds only
 * when GetPortMode returns one entry per port. GetPortConfig stores each parsed PortConfig on its
 * CCLGWPort, so CreateProcessDataBitInfo must run after it, because it reads those configs to lay
 * out the input and output process-data words. Both SLMP reads share one retry policy keyed on a
 * single end code, and CCLGWMasterEvent turns the raw event words into one flag per event type
 * using the index and mask pairs given at construction.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IOLinkCore.IODD;
using IOLinkCore.Commons;
using IOLinkCore.Commons.Tools;
using IOLinkCore.Communications.Responses;

using EZSocketWrapper;
using Solriro.Drivers.EZSocket;

namespace IOLinkCore.Communications
{
    public class CCLGWMaster : GWMasterBase
    {
        /// <summary>
        /// Only this end code is retried; any other nonzero end code makes the reading method
        /// return an empty list at once. With 20 tries and a 1000 ms sleep, a read can block for
        /// about 20 seconds before giving up.
        /// </summary>
        public const UInt16 TryRetryErrorCode = 0x82C9; //一時的なエラーのためリトライ
        public const Byte TryRetryCount = 20;           //リトライ回数
        public const Int32 TryRetrySleepTime = 1000;     //リトライ時間

        /// <summary>
        /// Offset added to CCLinkParam.RyTopAddr to form the device address written by
        /// SetIOLinkModeChangeFlag.
        /// </summary>
        private const UInt32 IOLinkModeChangeFlgAddress = 48;   //RYblockNo3 work0
        
        public CPUINFO Cpuinfo { get; set; }
        public EZSocketInfo EZSocketInfo { get; set; }
        public Int32 NetworkNo { get; set; }

        /// <summary>
        /// Last event snapshot built by GetEvent, replaced on each call.
        /// </summary>
        private CCLGWMasterEvent masterEvent;
        /// <summary>
        /// Maps each event type value to the word index and mask that hold its bit; passed
        /// unchanged to every CCLGWMasterEvent, which casts the keys to CCLGWEventType.
        /// </summary>
        private Dictionary<UInt32, CCLGWEventBitInfo> EventBitData { get; set; }

        /// <summary>
        /// Supplies the RY device name and top address; only SetIOLinkModeChangeFlag reads it.
        /// </summary>
        private CCLinkParam cclinkParam = null;

        public CCLGWMaster(CPUINFO cpuinfo, Byte portCount,
            EZSocketInfo ezSocketInfo, Dictionary<UInt32, CCLGWEventBitInfo> eventBitData,CCLinkParam param,int networkNo)
            : base(cpuinfo.CpuName, portCount)
        {
            Cpuinfo = cpuinfo;
            EZSocketInfo = ezSocketInfo;
            EventBitData = eventBitData;
            cclinkParam = param;
            NetworkNo = networkNo;
            // One CCLGWPort per port, each given its zero-based index and a reference back to this
            // master.
            Ports = new CCLGWPort[portCount];
            for (Byte i = 0; i < portCount; i++)
            {
                Ports[i] = new CCLGWPort(this, i);
            }
        }

        #region パブリックメソッド
        /// <summary>
        /// Only clears the connected flag; no driver call is made.
        /// </summary>
        public override void Disconnect()
        {
            if (IsConnected == false)
            {
                //なにもしない
                return;
            }
            IsConnected = false;
        }
        public override void Connect()
        {
            if (IsConnected == true)
            {
                //なにもしない
                return;
            }
            
            //ポートモードを取得
            List<PortMode> modeList = GetPortMode();
            // GetPortMode returns an empty list on any read failure, so a rejected read, a retry
            // timeout or a short answer all end in this exception and leave IsConnected false.
            if (modeList == null || modeList.Count != this.PortCount)
            {
                throw new Exception("CCLGWMaster Connect GetPortMode Missing");
            }
            IsConnected = true;
        }

        /// <summary>
        /// Reads RxOffsetSizeInfo.Size 64-bit values from buffer memory at the configured offset
        /// and wraps them in a new CCLGWMasterEvent. The event class accepts exactly seven values;
        /// with any other size it logs and its EventSignalList stays empty.
        /// </summary>
        public CCLGWMasterEvent GetEvent()
        {
            CCLGWMasterEvent ret = null;

            UInt64[] data = new UInt64[EZSocketInfo.RxOffsetSizeInfo.Size];
            
            EZSocketManager.Instance.ReadBufferMemory(Cpuinfo,EZSocketInfo.XyTop, EZSocketInfo.RxOffsetSizeInfo.Offset, EZSocketInfo.RxOffsetSizeInfo.Size, ref data);

            masterEvent = ret = new CCLGWMasterEvent(data, EventBitData);
            return ret;
        }

        /// <summary>
        /// Reads five words per port from dual-port memory and parses each port's ten bytes into a
        /// PortMode. Every failure path (non-retryable end code, retries used up, null or empty
        /// data) returns the list empty instead of throwing, so callers must check the count.
        /// </summary>
        public override List<PortMode> GetPortMode()
        {
            List<PortMode> ret = new List<PortMode>();
            
            UInt16[] readData = null;

            Byte tryCount = 0;
            for(tryCount=0; tryCount < TryRetryCount; tryCount++)
            {
                UInt16 endCode = 0;
                readData = EZSocketManager.Instance.SLMP_DualPortMemoryRead(Cpuinfo, 0x0D000000, (UInt16)(5 * PortCount), NetworkNo, EZSocketInfo.StationNo, 0, out endCode);

                if (endCode == 0)
                {
                    break;
                }

                DebugLog.Output("CCLGWMaster GetPortMode SLMP_DualPortMemoryRead is Error Code:0x" + endCode.ToString("x"), AldaTia.Logs.LogLevels.Debug);

                if (endCode == TryRetryErrorCode)
                {
					DebugLog.Output(string.Format("CCLGWMaster GetPortMode SLMP_DualPortMemoryRead is Error Code:0x{0} TryRetry Cnt:{1}", endCode.ToString("x"), tryCount), AldaTia.Logs.LogLevels.Debug);

                    Thread.Sleep(TryRetrySleepTime);
                }
                else
                {
                    return ret;
                }
            }
            // tryCount reaches TryRetryCount only when all twenty attempts returned the retryable
            // end code; a successful read breaks out of the loop earlier.
            if (tryCount >= TryRetryCount)
            {
                DebugLog.Output("CCLGWMaster GetPortMode SLMP_DualPortMemoryRead is TryRetryCount Over", AldaTia.Logs.LogLevels.Debug);
                return ret;
            }

            if (readData == null)
            {
                DebugLog.Output("CCLGWMaster GetPortMode readData is null", AldaTia.Logs.LogLevels.Debug);
                return ret;
            }
            if (readData.Length == 0)
            {
                DebugLog.Output("GetPortMode GetPortMode readData is Zero", AldaTia.Logs.LogLevels.Debug);
                return ret;
            }
            
            DebugLog.Output("CCLGWMaster GetPortMode dt:" + DebugLog.UShortCodeToString(readData), AldaTia.Logs.LogLevels.Debug);

            Byte[] readByteData = ByteConvertTool.GetBytes(readData);
            DebugLog.Output("CCLGWMaster GetPortMode bt:" + DebugLog.ByteCodeToString(readByteData), AldaTia.Logs.LogLevels.Debug);
            for(Byte i = 0;i < PortCount;i++)
            {
                Byte[] targetData = new Byte[10];
                // Port i starts at byte i * 10, treating each of its five words as two bytes; the
                // third port (i = 2), for example, uses bytes 20 to 29. The first byte of the copy
                // is zeroed before GetModeBody parses it.
                System.Buffer.BlockCopy(readByteData, i * 5 * 2, targetData, 0, 10);
                targetData[0] = 0;
                DebugLog.Output(string.Format("CCLGWMaster GetPortMode p:{0} bt:{1}", i + 1, DebugLog.ByteCodeToString(targetData)), AldaTia.Logs.LogLevels.Debug);
                GetModeBody body = new GetModeBody(targetData);
                ret.Add(new PortMode(body));
            }
            return ret;
        }

        /// <summary>
        /// Uses the same retry policy as GetPortMode, but reads sixteen words per port and also
        /// stores each parsed config on its CCLGWPort, which CreateProcessDataBitInfo depends on.
        /// On a failed read the method returns early and every port keeps the PortConfig it had
        /// before.
        /// </summary>
        public override List<PortConfig> GetPortConfig()
        {
            List<PortConfig> ret = new List<PortConfig>();

            UInt16[] readData = null;
            UInt16 endCode = 0;
            Byte tryCount = 0;
            for (tryCount = 0; tryCount < TryRetryCount; tryCount++)
            {
                readData = EZSocketManager.Instance.SLMP_DualPortMemoryRead(Cpuinfo, 0x0E000000, (UInt16)(16 * PortCount), NetworkNo, EZSocketInfo.StationNo, 0, out endCode);

                if (endCode != 0)
                {
                    DebugLog.Output("CCLGWMaster GetPortConfig SLMP_DualPortMemoryRead is Error Code:0x" + endCode.ToString("x"), AldaTia.Logs.LogLevels.Debug);

                    if (endCode == TryRetryErrorCode)
                    {
						DebugLog.Output(string.Format("CCLGWMaster GetPortConfig SLMP_DualPortMemoryRead is Error Code:0x{0} TryRetry Cnt:{1}", endCode.ToString("x"), tryCount + 1), AldaTia.Logs.LogLevels.Debug);

                        Thread.Sleep(TryRetrySleepTime);
                    }
                    else
                    {
                        return ret;
                    }
                }
                else
                {
                    break;
                }
            }
            if (tryCount >= TryRetryCount)
            {
                DebugLog.Output("CCLGWMaster GetPortConfig SLMP_DualPortMemoryRead is TryRetryCount Over", AldaTia.Logs.LogLevels.Debug);
                return ret;
            }

            for (Byte i = 0; i < PortCount; i++)
            {
                UInt16[] targetData = new UInt16[16];//16
                // BlockCopy counts bytes, so port i's sixteen words start at byte i * 32 of the
                // UInt16 array; the second port (i = 1) copies bytes 32 to 63.
                System.Buffer.BlockCopy(readData, i * 16 * 2, targetData, 0, 16 * 2);
                Byte[] readByteData = ByteConvertTool.GetBytes(targetData);
                // As in GetPortMode, the first byte is zeroed before the body is parsed.
                readByteData[0] = 0;
                GetPortConfigBody body = new GetPortConfigBody(readByteData);
                ((CCLGWPort)Ports[i]).PortConfig = new PortConfig(body);
                ret.Add(((CCLGWPort)Ports[i]).PortConfig);
            }

            return ret;
        }

        /// <summary>
        /// Lays out where each port's process data sits in a packed area: pass 0 uses InputLength
        /// and pass 1 uses OutputLength, both counted in bytes. Ports are placed in order, and each
        /// starts on a word boundary. GetPortConfig must already have set PortConfig on every port;
        /// if any port's PortConfig is null, the method returns before changing anything.
        /// </summary>
        public void CreateProcessDataBitInfo()
        {
            DebugLog.Output("CreateProcessDataBitInfo Run", AldaTia.Logs.LogLevels.Debug);
            foreach (var port in Ports)
            {
                CCLGWPort p = port as CCLGWPort;
                if (p != null && p.PortConfig == null)
                {
                    DebugLog.Output(string.Format("CCLGWMaster CreateProcessDataBitInfo cclgPort.PortConfig is null No:{0}", p.Num), AldaTia.Logs.LogLevels.Debug);
                    return;
                }
            }
            
            for (Byte i = 0; i < 2; i++)
            {
                // Running byte offset within the current direction, reset to zero for each pass.
                UInt32 DataIndex = 0;

                for (Byte j = 0; j < Ports.Length; j++)
                {
                    CCLGWProcessDataBitInfo iodd = null;
                    CCLGWPort cclgPort = (CCLGWPort)Ports[j];
                    // Existing bit-info objects are updated in place; a new one is created only
                    // when the slot is empty.
                    if (cclgPort.ProccesDataBitInfo[i] == null)
                    {
                        cclgPort.ProccesDataBitInfo[i] = iodd = new CCLGWProcessDataBitInfo();
                    }
                    else
                    {
                        iodd = cclgPort.ProccesDataBitInfo[i];
                    }

                    Byte dataSize = 0;
                    if (i == 0)
                    {
                        dataSize = cclgPort.PortConfig.InputLength;
                    }
                    else
                    {
                        dataSize = cclgPort.PortConfig.OutputLength;
                    }
                    DebugLog.Output(string.Format("CreateProcessDataBitInfo PortNum:{0}", cclgPort.Num + 1), AldaTia.Logs.LogLevels.Debug);
                    DebugLog.Output(string.Format("CreateProcessDataBitInfo dataSize:{0}", dataSize), AldaTia.Logs.LogLevels.Debug);

                    // A port with no data in this direction takes no space, and its bit info keeps
                    // whatever values it already had.
                    if (dataSize == 0)
                    {
                        continue;
                    }
                    else
                    {
                        // ReadIndex is the word index and ReadSize the number of words covering
                        // this port's bytes, with an odd byte count rounded up. Example: port 1
                        // with 3 bytes at DataIndex 0 gets ReadIndex 0 and ReadSize 2, and
                        // DataIndex becomes 4 after padding; port 2 with 4 bytes then gets
                        // ReadIndex 2 and ReadSize 2, which leaves DataIndex at 8.
                        UInt32 readIndex = DataIndex / 2;
                        UInt32 readSize = 0;
                        if (dataSize % 2 != 0)
                        {
                            readSize = (UInt32)(dataSize / 2 + dataSize % 2);
                        }
                        else
                        {
                            if (DataIndex % 2 == 0)
                            {
                                readSize = (UInt32)(dataSize / 2);
                            }
                            else
                            {
                                readSize = (UInt32)(dataSize / 2 + DataIndex % 2);
                            }
                        }
                        iodd.ReadIndex = readIndex;
                        iodd.ReadSize = readSize;
                        iodd.Index = 0;
                        iodd.Size = dataSize;
                        DataIndex += dataSize;
                        // Padding an odd size by one byte keeps the next port on a word boundary.
                        if (dataSize % 2 != 0)
                        {
                            DataIndex++;
                        }

                        DebugLog.Output(string.Format("CreateProcessDataBitInfo ReadIndex:{0}", iodd.ReadIndex), AldaTia.Logs.LogLevels.Debug);
                        DebugLog.Output(string.Format("CreateProcessDataBitInfo ReadSize:{0}", iodd.ReadSize), AldaTia.Logs.LogLevels.Debug);
                        DebugLog.Output(string.Format("CreateProcessDataBitInfo Index:{0}", iodd.Index), AldaTia.Logs.LogLevels.Debug);
                        DebugLog.Output(string.Format("CreateProcessDataBitInfo Size:{0}", iodd.Size), AldaTia.Logs.LogLevels.Debug);
                    }
                }
            }
        }

        /// <summary>
        /// Packs one bit per port into a byte, with the first list entry as bit 0, and writes it to
        /// the RY device at RyTopAddr + 48. The list must have exactly PortCount entries, or
        /// nothing is written. The device is first written as zero; if any entry is true, it is
        /// then read back, and after a 50 ms pause the value read, ORed with the new bits, is
        /// written.
        /// </summary>
        public void SetIOLinkModeChangeFlag(List<bool> setValue)
        {
            if (setValue.Count != this.PortCount)
            {
                DebugLog.Output(string.Format("CCLGWMaster SetIOLinkModeChangeFlag PCountError p:{0} s:{1}", this.PortCount, setValue.Count), AldaTia.Logs.LogLevels.Debug);
                return;
            }

            UInt32 address = cclinkParam.RyTopAddr + IOLinkModeChangeFlgAddress;
            // The device name is RyDevice followed by the address in uppercase hex; with RyTopAddr
            // 0x100 the address is 0x130, so the name ends in 130.
            string name = cclinkParam.RyDevice + address.ToString("X");
            Byte data = 0;
            Byte work = 0x01;
            // Example: [true, false, true, false] gives data 0x05.
            foreach (var sw in setValue)
            {
                if (sw)
                {
                    data = (Byte)(data | work);
                }
                work = (Byte)(work << 1);
            }

            Boolean isLinkDevice = false;
            // The direct read and write calls are told to use link devices only when the CPU
            // series is CCLink.
            if (Cpuinfo.SeriesType == SeriesType.CCLink)
            {
                isLinkDevice = true;
            }

            // Once the count check has passed, this zero write always happens, so an all-false
            // list just leaves the device cleared.
            ulong[] writeData = new ulong[] { 0x00 };
            DebugLog.Output("CCLGWMaster SetIOLinkModeChangeFlag EZDeviceBlockWriteDirect name:" + name + " wd:" + writeData[0].ToString("X"), AldaTia.Logs.LogLevels.Debug);
            EZSocketManager.Instance.EZDeviceBlockWriteDirect(isLinkDevice, name, ref writeData, false);

            if (setValue.Contains(true) == false)
            {
                DebugLog.Output("CCLGWMaster SetIOLinkModeChangeFlag ALLOFF", AldaTia.Logs.LogLevels.Debug);
                return;
            }
            ulong[] readData = new ulong[1];
            EZSocketManager.Instance.EZDeviceBlockReadDirect(isLinkDevice, 0x01, name, ref readData, false);
            if (readData == null || readData.Length == 0)
            {
                DebugLog.Output("CCLGWMaster SetIOLinkModeChangeFlag EZDeviceBlockReadDirect is readData notReturn", AldaTia.Logs.LogLevels.Debug);
                return;
            }

            Thread.Sleep(50);

            // Bits already set in the value read back are kept, and the new port bits are added
            // with OR.
            writeData = new ulong[] { readData[0] | data };
            DebugLog.Output("CCLGWMaster SetIOLinkModeChangeFlag EZDeviceBlockWriteDirect name:" + name + " wd:" + writeData[0].ToString("X"), AldaTia.Logs.LogLevels.Debug);
            EZSocketManager.Instance.EZDeviceBlockWriteDirect(isLinkDevice, name, ref writeData, false);
            
        }
        #endregion

    }

    /// <summary>
    /// Snapshot of the gateway's event signals: the raw 64-bit values are converted to 16-bit
    /// words, and each entry of the bit-info map becomes one flag in EventSignalList.
    /// </summary>
    public class CCLGWMasterEvent
    {
        /// <summary>
        /// Number of 64-bit values the constructor accepts; with any other length the fields stay
        /// unset and EventSignalList stays empty.
        /// </summary>
        private const byte DataLength = 7;

        private ulong[] baseData;
        private ushort[] baseConvertData;
        private Dictionary<uint,CCLGWEventBitInfo> baseBitInfo;

        public Dictionary<CCLGWEventType, bool> EventSignalList { get; set; } = new Dictionary<CCLGWEventType, bool>();

        public CCLGWMasterEvent(ulong[] data, Dictionary<uint,CCLGWEventBitInfo> bitInfo)
        {
            if (data.Length != DataLength)
            {
                DebugLog.Output(string.Format("CCLGWMasterEvent data.Length is LengthError Length = {0}", data.Length), AldaTia.Logs.LogLevels.Debug);
                return;
            }
            baseData = data;
            baseBitInfo = bitInfo;
            baseConvertData = ByteConvertTool.GetULongForUShort(data);
            Convert();
        }
  
        /// <summary>
        /// True for any nonzero value, so a masked word signals when at least one masked bit is
        /// set.
        /// </summary>
        public static bool GetSingal(ushort data)
        {
            if (data == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// For each key, the word at bitInfo.Index is ANDed with bitInfo.Mask. For example, a word
        /// of 0x0030 with mask 0x0010 gives 0x0010, so that event is true, while mask 0x0001 gives
        /// 0 and the event is false.
        /// </summary>
        private void Convert()
        {
            foreach(uint e in baseBitInfo.Keys)
            {
                var bitInfo = baseBitInfo[e];
                EventSignalList[(CCLGWEventType)e] = GetSingal((ushort)(baseConvertData[bitInfo.Index] & bitInfo.Mask));
            }
        }
    }
}
