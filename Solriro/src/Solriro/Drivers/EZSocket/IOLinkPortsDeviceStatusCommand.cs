/*
 * Reads the device status of every IO-Link port in one request and splits the reply into one
 * IOLinkDeviceStatus per port. GetData always sends the read command for a block at 0x0D00_0000
 * whose size, 5 words per port, comes from PortNum. SetData checks the reply header, requires
 * exactly that many bytes and decodes one 10-byte record per port. PortNum therefore has to stay
 * the same between GetData and SetData. DummyResponse instead builds eight statuses from simulator
 * strings.
 */
using System;
using System.Linq;
using System.Text;
using AldaTia.Logs;

namespace Solriro.Drivers.EZSocket
{
    /// <summary>
    /// IOリンクポートの機器ステータスコマンド
    /// </summary>
    public class IOLinkPortsDeviceStatusCommand : EZSCommandBase
    {
        private const ushort CommandCode = 0x613;   //コマンドコード 0613[16進]
        private const ushort CommandSubCode = 0x0;   //コマンドサブコード 0000[16進]
        private const int MinFrameSize = 15;
        private const UInt16 MinimumReqDataLength = 6;
        private const UInt16 MinimumResDataLength = 2;
        private const UInt16 CorrectFType = 0xD4;

        /// <summary>
        /// These are offsets within each port's 10-byte record. Byte 0 is not read, VendorId takes
        /// bytes 5-6 and DeviceId takes bytes 7-9, both most significant byte first.
        /// </summary>
        private const int PortModeIndex = 1;
        private const int MasterCycleIndex = 2;
        private const int ComModeIndex = 3;
        private const int SensorConnectedIndex = 4;
        private const int VenderIdIndex = 5;
        private const int DeviceIdIndex = 7;


        private const UInt32 PortConfigBaseAddress = 0x0D00_0000;

        /// <summary>
        /// ポート設定
        /// </summary>
        public int PortNum { get; set; }

        /// <summary>
        /// 機器ステータス
        /// </summary>
        public IOLinkDeviceStatus[] DeviceStatuses { get; private set; }

        /// <summary>
        /// The address is fixed and, unlike in the per-port configuration command, does not depend
        /// on a port number.
        /// </summary>
        private UInt32 FirstWordNo
        {
            get
            {
                return PortConfigBaseAddress;
            }
        }

        /// <summary>
        /// Each port takes five words, which is 10 bytes, so PortNum 8 gives 40 words, and SetData
        /// then expects an 80-byte payload.
        /// </summary>
        private UInt16 WordSize
        {
            get
            {
                return (UInt16)(5 * PortNum);
            }
        }

        /// <summary>
        /// IOリンクポートの機器ステータスコマンドのコンストラクタ
        /// </summary>
        public IOLinkPortsDeviceStatusCommand()
        {
            CommType = CommTypes.SLMPDualPortMemory;
        }

        /// <summary>
        /// Code is not consulted, so this always builds the read frame: a 19-byte header plus 6
        /// bytes of address and word count, 25 bytes in all, with data length 12.
        /// </summary>
        public override byte[] GetData()
        {

            var reqDeviceSetting = new byte[]
            {
                BitConverter.GetBytes(FirstWordNo)[0],
                BitConverter.GetBytes(FirstWordNo)[1],
                BitConverter.GetBytes(FirstWordNo)[2],
                BitConverter.GetBytes(FirstWordNo)[3],
                BitConverter.GetBytes(WordSize)[0],
                BitConverter.GetBytes(WordSize)[1]
            };

            var dataLength = checked((ushort)(MinimumReqDataLength + reqDeviceSetting.Length));
            var reqData = new byte[]
            {
                BitConverter.GetBytes(0x54)[0], BitConverter.GetBytes(0x54)[1], //サブヘッダ
                BitConverter.GetBytes(0)[0], BitConverter.GetBytes(0)[1], //シリアルNo
                BitConverter.GetBytes(0)[0], BitConverter.GetBytes(0)[1], //Reserved
                0x00, //ネットワーク番号
                0x00, //局番
                BitConverter.GetBytes(0)[0], BitConverter.GetBytes(0)[1], //要求先ユニットI/O番号
                0x00, //要求先マルチドロップ局番
                BitConverter.GetBytes(dataLength)[0],
                BitConverter.GetBytes(dataLength)[1],
                BitConverter.GetBytes(0)[0], BitConverter.GetBytes(0)[1], //監視タイマ
                System.BitConverter.GetBytes(CommandCode)[0],
                System.BitConverter.GetBytes(CommandCode)[1],
                System.BitConverter.GetBytes(CommandSubCode)[0],
                System.BitConverter.GetBytes(CommandSubCode)[1],
            };

            // コマンドの連結
            return reqData.Concat(reqDeviceSetting).ToArray();
        }

        public override bool SetData(byte[] data)
        {
            // Short replies are rejected before any header field is read.
            if (data.Length < MinFrameSize)
            {
                ConetLog.Assert(false, LogTypes.EcatSystem, $"IOLinkPortsDeviceStatusCommand SetData 解析するコマンドが規定サイズを下回っています size:{data.Length}");
                return false;
            }

            var fType = BitConverter.ToUInt16(data, 0);
            var serialNo = BitConverter.ToUInt16(data, 2);
            var reservedData = BitConverter.ToUInt16(data, 4);
            var netWorkNo = data[6];
            var nodeNo = data[7];
            var dstProcNo = BitConverter.ToUInt16(data, 8);
            var srcCpuUnitNumberInformationNo = data[10];
            var dataLenght = BitConverter.ToUInt16(data, 11);
            var endCode = BitConverter.ToUInt16(data, 13);
            // A nonzero end code is logged as a warning instead of an assertion and returns false
            // without touching DeviceStatuses.
            if (endCode != 0x00)
            {
                ConetLog.Print(LogLevels.WARN, LogTypes.EcatSystem,
                    "IOLinkPortsDeviceStatusCommand SetData エラーが発生しています");
                return false;
            }
            // The payload begins at byte 15 and is limited to the declared length minus the 2-byte
            // end code, so any bytes past that are ignored.
            int responseDataLength = data.Length - MinFrameSize;
            if (responseDataLength > dataLenght - MinimumResDataLength)
            {
                responseDataLength = dataLenght - MinimumResDataLength;
            }
            var dataValue = new byte[responseDataLength];
            for (var i = 0; i < responseDataLength; i++)
            {
                dataValue[i] = data[MinFrameSize + i];
            }



            if (fType != CorrectFType)
            {
                ConetLog.Assert(false, LogTypes.EcatSystem,
                    "IOLinkPortsDeviceStatusCommand SetData FTypeが違っています");
                return false;
            }

            if (serialNo != 0)
            {
                ConetLog.Assert(false, LogTypes.EcatSystem,
                    "IOLinkPortsDeviceStatusCommand SetData SerialNoが違っています");
                return false;
            }
            if (netWorkNo != 0)
            {
                ConetLog.Assert(false, LogTypes.EcatSystem,
                    "IOLinkPortsDeviceStatusCommand SetData NetNoが違っています");
                return false;
            }
            if (nodeNo != 0)
            {
                ConetLog.Assert(false, LogTypes.EcatSystem,
                    "IOLinkPortsDeviceStatusCommand SetData NodeNoが違っています");
                return false;
            }
            if (dstProcNo != 0)
            {
                ConetLog.Assert(false, LogTypes.EcatSystem,
                    "IOLinkPortsDeviceStatusCommand SetData DstProcNoが違っています");
                return false;
            }
            // With PortNum 0 the expected payload is empty, and a valid reply produces an empty
            // DeviceStatuses array.
            if (dataValue.Length != WordSize * 2)
            {
                ConetLog.Assert(false, LogTypes.EcatSystem,
                    $"IOLinkPortsDeviceStatusCommand SetData サイズ異常 size:{dataValue.Length}");
                return false;
            }

            // Round-tripping through 16-bit words on the same host leaves the bytes unchanged, so
            // bytes holds the payload as received.
            var shorts = new ushort[dataValue.Length / sizeof(short)];
            for (var i = 0; i < shorts.Length; i++)
            {
                shorts[i] = BitConverter.ToUInt16(dataValue, sizeof(short) * i);
            }
            var bytes = EZSocketCommandHelper.UshortArrayConvertOutputByteArray(shorts);

            // A new array is assigned only after every check has passed, so a rejected reply keeps
            // the statuses from the previous call.
            DeviceStatuses = new IOLinkDeviceStatus[PortNum];
            for (int i = 0; i < PortNum; i++)
            {
                DeviceStatuses[i] = new IOLinkDeviceStatus();
            }
            for (int i = 0; i < DeviceStatuses.Length; i++)
            {
                // Port i's record starts at byte i*10. For i = 2 the port mode is byte 21 and the
                // vendor id is bytes 25 and 26.
                DeviceStatuses[i].PortMode = (PortModes)bytes[PortModeIndex + (i * 10)];
                DeviceStatuses[i].MasterCycle = bytes[MasterCycleIndex + (i * 10)];
                DeviceStatuses[i].CommMode = (CommModes)bytes[ComModeIndex + (i * 10)];
                DeviceStatuses[i].SensorState = (SensorStatusTypes)bytes[SensorConnectedIndex + (i * 10)];

                // On a little-endian host the bytes are reversed before conversion, so bytes 0x03
                // 0x10 give VendorId 0x0310. The 3-byte device id fills the low 24 bits and the
                // top byte is zero.
                if (BitConverter.IsLittleEndian)
                {
                    DeviceStatuses[i].VendorId = BitConverter.ToUInt16(new byte[] { bytes[VenderIdIndex + (i * 10) + 1], bytes[VenderIdIndex + (i * 10)] }, 0);
                    DeviceStatuses[i].DeviceId = BitConverter.ToUInt32(new byte[] { bytes[DeviceIdIndex + (i * 10) + 2], bytes[DeviceIdIndex + (i * 10) + 1], bytes[DeviceIdIndex + (i * 10)], 0 }, 0);
                }
                else
                {
                    DeviceStatuses[i].VendorId = BitConverter.ToUInt16(new byte[] { bytes[VenderIdIndex + (i * 10)], bytes[VenderIdIndex + (i * 10) + 1] }, 0);
                    DeviceStatuses[i].DeviceId = BitConverter.ToUInt32(new byte[] { bytes[DeviceIdIndex + (i * 10)], bytes[DeviceIdIndex + (i * 10) + 1], bytes[DeviceIdIndex + (i * 10) + 2], 0 }, 0);
                }
            }

            return true;
        }

        public override void DummyResponse(string serialNo)
        {
            // The simulator always reports eight ports, asking for ports 1 to 8 whatever PortNum
            // is.
            DeviceStatuses = new IOLinkDeviceStatus[8];
            for (var i = 0; i < 8; i++)
            {
                var responseValue = global::Solriro.Drivers.ComObject.Instance.GetScLg2CEFDeviceStatus(serialNo, i + 1);

                var devicestatus = new IOLinkDeviceStatus();
                // Unmatched text leaves a field at whatever value new IOLinkDeviceStatus gave it.
                if (responseValue[1] == "IO-Link")
                {
                    devicestatus.PortMode = PortModes.IOLINK_OPERATE;
                }
                else if (responseValue[1] == "DI")
                {
                    devicestatus.PortMode = PortModes.SIO_INPUT;
                }
                else if (responseValue[1] == "DO")
                {
                    devicestatus.PortMode = PortModes.SIO_OUTPUT;
                }
                else if (responseValue[1] == "Inactive")
                {
                    devicestatus.PortMode = PortModes.INACTIVE;
                }

                // byte.Parse throws on non-numeric or out-of-range text, while the ids below fall
                // back to 0 when they do not parse.
                devicestatus.MasterCycle = byte.Parse(responseValue[2]);

                if (responseValue[3] == "COM1")
                {
                    devicestatus.CommMode = CommModes.COM1;
                }
                else if (responseValue[3] == "COM2")
                {
                    devicestatus.CommMode = CommModes.COM2;
                }
                else if (responseValue[3] == "COM3")
                {
                    devicestatus.CommMode = CommModes.COM3;
                }
                
                
                if (responseValue[4] == "DISCONNECTED")
                {
                    devicestatus.SensorState = SensorStatusTypes.DISCONNECTED;
                }
                else if (responseValue[4] == "MISCONNECTION")
                {
                    devicestatus.SensorState = SensorStatusTypes.MISCONNECTION;
                }
                else if (responseValue[4] == "PREOPERATION")
                {
                    devicestatus.SensorState = SensorStatusTypes.PREOPERATION;
                }
                else if (responseValue[4] == "OPERATION")
                {
                    devicestatus.SensorState = SensorStatusTypes.OPERATION;
                }

                ushort responseValue5IntLibrary = 0;
                if (ushort.TryParse(responseValue[5], out responseValue5IntLibrary))
                {
                    devicestatus.VendorId = responseValue5IntLibrary;
                }
                else
                {
                    devicestatus.VendorId = 0;
                }

                uint responseValue6IntLibrary = 0;
                if (uint.TryParse(responseValue[6], out responseValue6IntLibrary))
                {
                    devicestatus.DeviceId = responseValue6IntLibrary;
                }
                else
                {
                    devicestatus.DeviceId = 0;
                }
                DeviceStatuses[i] = devicestatus;
            }


        }
    }
}
