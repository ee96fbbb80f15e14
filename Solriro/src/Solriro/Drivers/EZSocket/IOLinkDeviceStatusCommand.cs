/*
 * Reads the status of one IO-Link port. GetData builds a 25-byte request for five words, starting
 * at an address derived from Port. SetData checks the reply's header, end code and length, then
 * unpacks ten bytes into a new IOLinkDeviceStatus stored in DeviceState. Port must be set before
 * GetData, because FirstWordNo is computed from it on every call. SetData assigns DeviceState only
 * after every check passes, so a false return leaves the previous state in place. DummyResponse
 * fills DeviceState from text values supplied by ComObject instead of from a frame.
 */
using AldaTia.Logs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solriro.Drivers.EZSocket
{
    /// <summary>
    /// IOLinkデバイスステータスコマンドクラス
    /// </summary>
    public class IOLinkDeviceStatusCommand : EZSCommandBase
    {
        /// <summary>
        /// コマンドコード
        /// </summary>
        const ushort CommandCode = 0x0613;

        /// <summary>
        /// サブコマンドコード
        /// </summary>
        const ushort CommandSubCode = 0x0000;

        /// <summary>
        /// コマンドの最小応答サイズ
        /// </summary>
        const int MinFrameSize = 15;

        /// <summary>
        /// コマンドの最小要求データ長
        /// </summary>
        const ushort MinimumReqDataLength = 6;

        /// <summary>
        /// レスポンス結果の最小データ長
        /// </summary>
        const ushort MinimumResDataLength = 2;

        /// <summary>
        /// 規定応答Fタイプ
        /// </summary>
        const ushort CorrectFType = 0xD4;

        /// <summary>
        /// ワードサイズ
        /// </summary>
        const ushort WordSize = 5;

        /// <summary>
        /// ポートモードインデックス
        /// </summary>
        const int PortModeIndex = 1;

        /// <summary>
        /// マスタサイクルインデックス
        /// </summary>
        const int MasterCycleIndex = 2;

        /// <summary>
        /// 通信モードインデックス
        /// </summary>
        const int ComModeIndex = 3;

        /// <summary>
        /// センサー接続状態インデックス
        /// </summary>
        const int SensorConnectedIndex = 4;

        /// <summary>
        /// ベンダーインデックス
        /// </summary>
        const int VenderIdIndex = 5;

        /// <summary>
        /// デバイスIdインデックス
        /// </summary>
        const int DeviceIdIndex = 7;

        /// <summary>
        /// ポート設定要求しベースアドレス
        /// </summary>
        const uint PortConfigBaseAddress = 0x0D000000;

        /// <summary>
        /// ポート番号ベースアドレス
        /// </summary>
        const uint PortNoBaseAddress = 0x010000;

        /// <summary>
        /// 新規のインスタンスを生成する
        /// </summary>
        public IOLinkDeviceStatusCommand()
        {
            // Marks the command for the dual-port-memory transport, whereas IOLinkParameterCommand
            // uses the ISDU type.
            CommType = CommTypes.SLMPDualPortMemory;
        }

        /// <summary>
        /// ポート番号
        /// （0~7)
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// デバイスステータス
        /// </summary>
        public IOLinkDeviceStatus DeviceState { get; set; }

        /// <summary>
        /// デバイスステータス状態を返す先頭アドレス番号
        /// </summary>
        private uint FirstWordNo
        {
            // Each port owns a 0x010000-wide block above 0x0D000000, addressed one-based: Port 0
            // gives 0x0D000000 | 0x010000 = 0x0D010000, and Port 7 gives 0x0D080000.
            get { return PortConfigBaseAddress | (PortNoBaseAddress * (uint)(Port + 1)); }
        }

        /// <summary>
        /// 独自プロトコルのデータ部を取得する
        /// </summary>
        /// <returns>送信フレームの独自プロトコル部データ部</returns>
        public override Byte[] GetData()
        {
            // データ生成
            Byte[] data = new Byte[]
            {
                BitConverter.GetBytes(this.FirstWordNo)[0], BitConverter.GetBytes(this.FirstWordNo)[1],
                BitConverter.GetBytes(this.FirstWordNo)[2], BitConverter.GetBytes(this.FirstWordNo)[3],
                BitConverter.GetBytes(WordSize)[0], BitConverter.GetBytes(WordSize)[1]
            };

            // フレーム生成
            Byte[] sendData = new Byte[] //送信データ
            {  
                BitConverter.GetBytes((UInt16)0x54)[0], BitConverter.GetBytes((UInt16)0x54)[1],  // 副ヘッダー
                BitConverter.GetBytes((UInt16)0x00)[0], BitConverter.GetBytes((UInt16)0x00)[1],  // シリアル番号
                BitConverter.GetBytes((UInt16)0x00)[0], BitConverter.GetBytes((UInt16)0x00)[1],  // 予約
                0x00, 0x00, BitConverter.GetBytes((UInt16)0x00)[0], BitConverter.GetBytes((UInt16)0x00)[1], // ネットワーク番号・局番号・要求先ユニットI/O番号
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00                             // マルチドロップ局番号・要求データ長・監視タイマ・コマンド・サブコマンド
            };

            UInt16 sendLength;
            try
            {
                // 要求データ長設定
                if ((MinimumReqDataLength + data.Length) <= 0xFFFF)
                {
                    // The data part here is always 6 bytes (a 4-byte address plus a 2-byte word
                    // count), so the length comes to 12. The fixed 6 counts the monitoring timer,
                    // command and subcommand that follow the length field.
                    sendLength = (UInt16)(MinimumReqDataLength + data.Length);
                }
                else
                {
                    throw new Exception();
                }
            }
            finally
            {
            }

            // Offsets 11–12 hold the request data length, after the one-byte multidrop field at
            // offset 10; BitConverter writes host byte order, low byte first on little-endian
            // machines.
            sendData[11] = BitConverter.GetBytes(sendLength)[0];
            sendData[12] = BitConverter.GetBytes(sendLength)[1];
            //監視タイマ（0固定）
            sendData[13] = BitConverter.GetBytes((UInt16)0)[0];
            sendData[14] = BitConverter.GetBytes((UInt16)0)[1];

            // Command 0x0613 and subcommand 0x0000 occupy offsets 15–18, the last four bytes of
            // the 19-byte header.
            sendData[15] = BitConverter.GetBytes(CommandCode)[0];//コマンド
            sendData[16] = BitConverter.GetBytes(CommandCode)[1];

            sendData[17] = BitConverter.GetBytes(CommandSubCode)[0];//サブコマンド
            sendData[18] = BitConverter.GetBytes(CommandSubCode)[1];

            // The result is the 19-byte header followed by the start address and the word count of
            // 5, 25 bytes in all.
            return sendData.Concat(data).ToArray();
        }

        /// <summary>
        /// 取得データより独自プロトコルのデータ部を設定する
        /// </summary>
        /// <param name="data">取得したデータ</param>
        public override Boolean SetData(Byte[] data)
        {
            // データサイズ確認
            if (data.Length < MinFrameSize)
            {
                // ログ出力
                ConetLog.Assert(false, LogTypes.Ethernet, string.Format("IOLinkPortsDeviceStatusCommand SetData 解析するコマンドが規定サイズを下回っています size:{0}", data.Length));
                // Returning here, before any assignment, leaves DeviceState unchanged, and the
                // same holds for every later false return.
                return false;
            }

            //バイト数 2byte　副ヘッダー
            UInt16 ftype = BitConverter.ToUInt16(data, 0);

            //バイト数 2byte　シリアル番号
            UInt16 serailNo = BitConverter.ToUInt16(data, 2);

            //バイト数 2byte　予約⇒未使用
            //---------------------------------------
            //バイト数 1byte　要求先ネットワーク番号
            Byte netNo = data[6];

            //バイト数 1byte　要求先局番号
            Byte nodeNo = data[7];

            //バイト数 2byte　要求先ユニットI/O番号
            UInt16 dstProcNo = BitConverter.ToUInt16(data, 8);

            //--------------------------------------
            //応答データ長   
            UInt16 resLentht = BitConverter.ToUInt16(data, 11);

            //終了コード
            UInt16 alwaysZero = BitConverter.ToUInt16(data, 13);

            // A non-zero end code rejects the reply before the body is copied or the other header
            // fields are checked.
            if (alwaysZero != (ushort)0)
            {
                // ログ出力
                ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkPortsDeviceStatusCommand SetData エラーが発生しています");
                return false;
            }

            // The body is whatever follows the 15-byte header, capped at the response length minus
            // the 2-byte end code it includes. For example, a 27-byte reply with length 12 has 12
            // bytes available, capped to 10. A reply shorter than its length field leaves fewer
            // bytes, which the size check below rejects.
            int packetSize = (data.Length - MinFrameSize); //バイト数
            if (packetSize > (resLentht - MinimumResDataLength))
            {
                packetSize = resLentht - MinimumResDataLength;
            }
            Byte[] resData = new Byte[packetSize]; //応答データ

            //応答データ部の移送
            for (int inc = 0; inc < packetSize; inc++)
            {
                resData[inc] = data[MinFrameSize + inc];
            }

            //CEF端子台全タイプ共通のエラーチェック
            if (ftype != CorrectFType)
            {
                // ログ出力
                ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkPortsDeviceStatusCommand SetData FTypeが違っています");
                return false;
            }

            // Like the 0xD4 subheader check above, the reply must carry serial number 0 and zero
            // network, station and unit I/O numbers, matching the zeros GetData sends.
            if (serailNo != 0)
            {
                // ログ出力
                ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkPortsDeviceStatusCommand SetData SerialNoが違っています");
                return false;
            }

            if (netNo != 0)
            {
                // ログ出力
                ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkPortsDeviceStatusCommand SetData NetNoが違っています");
                return false;
            }

            if (nodeNo != 0)
            {
                // ログ出力
                ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkPortsDeviceStatusCommand SetData NodeNoが違っています");
                return false;
            }

            if (dstProcNo != 0)
            {
                // ログ出力
                ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkPortsDeviceStatusCommand SetData DstProcNoが違っています");
                return false;
            }

            //応答データサイズ確認
            if (resData.Length != 10)
            {
                // ログ出力
                ConetLog.Assert(false, LogTypes.Ethernet, string.Format("IOLinkPortsDeviceStatusCommand SetData サイズ異常 size:{0}", resData.Length));
                return false;
            }

            //応答データを２バイト単位のデータ列に変換する
            UInt16[] convertData = new UInt16[resData.Length / 2];
            // Only a body of exactly 10 bytes gets here, the 5 words requested by WordSize. It is
            // split into five 16-bit words read in host byte order and handed to
            // EZSocketCommandHelper, whose byte output the index constants below address.
            for (int inc = 0; inc < convertData.Length; inc++)
            {
                convertData[inc] = BitConverter.ToUInt16(resData, (2 * inc));
            }

            //２バイト単位のデータ列から１バイト単位のデータ列に戻す
            byte[] convertData2 = EZSocketCommandHelper.UshortArrayConvertOutputByteArray(convertData);

            //１バイト単位のデータ列をIOLinkデバイスの状態構造体に格納する
            DeviceState = new IOLinkDeviceStatus();
            // Byte 0 is not read. Bytes 1–4 are cast straight to the enums and the master cycle
            // with no range check, so a value outside an enum's named members is stored as is.
            DeviceState.PortMode = (PortModes)convertData2[PortModeIndex];
            DeviceState.MasterCycle = (byte)convertData2[MasterCycleIndex];
            DeviceState.CommMode = (CommModes)convertData2[ComModeIndex];
            DeviceState.SensorState = (SensorStatusTypes)convertData2[SensorConnectedIndex];

            if (BitConverter.IsLittleEndian)
            {
                // On a little-endian host the vendor ID is read high byte first from bytes 5–6:
                // bytes 0x01, 0x2C become the array {0x2C, 0x01}, which reads as 0x012C.
                DeviceState.VendorId = BitConverter.ToUInt16(new byte[] { convertData2[VenderIdIndex + 1], convertData2[VenderIdIndex] }, 0);
                // The device ID uses three bytes, 7–9, read high byte first under a zero top byte:
                // 0x12, 0x34, 0x56 give 0x00123456.
                DeviceState.DeviceId = BitConverter.ToUInt32(new byte[] { convertData2[DeviceIdIndex + 2], convertData2[DeviceIdIndex + 1], convertData2[DeviceIdIndex], 0 }, 0);
            }
            else
            {
                // Bytes are passed in wire order here, so on a big-endian host the vendor ID reads
                // as the same 0x012C.
                DeviceState.VendorId = BitConverter.ToUInt16(new byte[] { convertData2[VenderIdIndex], convertData2[VenderIdIndex + 1] }, 0);
                DeviceState.DeviceId = BitConverter.ToUInt32(new byte[] { convertData2[DeviceIdIndex], convertData2[DeviceIdIndex + 1], convertData2[DeviceIdIndex + 2], 0 }, 0);
            }

            return true;
        }

        /// <summary>
        /// ダミーシーケンスの場合にレスポンスを生成する
        /// </summary>
        /// <param name="serialNo">機番</param>
        public override void DummyResponse(string serialNo)
        {
            // The list is read by position: entries 1–6 hold port mode, master cycle,
            // communication mode, sensor state, vendor ID and device ID as text. Entry 0 is not
            // used, and a list with fewer than 7 entries throws on indexing.
            List<string> deviceStatus = ComObject.Instance.GetScLg2CEFDeviceStatus(serialNo, Port);

            DeviceState = new IOLinkDeviceStatus();
            // Text that matches no branch leaves PortMode at the value a new IOLinkDeviceStatus
            // starts with; the same applies to CommMode and SensorState below.
            if (deviceStatus[1] == "IO-Link")
            {
                DeviceState.PortMode = PortModes.IOLINK_OPERATE;
            }
            else if (deviceStatus[1] == "DI")
            {
                DeviceState.PortMode = PortModes.SIO_INPUT;
            }
            else if (deviceStatus[1] == "DO")
            {
                DeviceState.PortMode = PortModes.SIO_OUTPUT;
            }
            else if (deviceStatus[1] == "Inactive")
            {
                DeviceState.PortMode = PortModes.INACTIVE;
            }
            // byte.Parse throws on text that is not a number from 0 to 255, unlike the vendor and
            // device IDs below, which fall back instead.
            DeviceState.MasterCycle = byte.Parse(deviceStatus[2]);
            if (deviceStatus[3] == "COM1")
            {
                DeviceState.CommMode = CommModes.COM1;
            }
            else if (deviceStatus[3] == "COM2")
            {
                DeviceState.CommMode = CommModes.COM2;
            }
            else if (deviceStatus[3] == "COM3")
            {
                DeviceState.CommMode = CommModes.COM3;
            }
            if (deviceStatus[4] == "DISCONNECTED")
            {
                DeviceState.SensorState = SensorStatusTypes.DISCONNECTED;
            }
            else if (deviceStatus[4] == "MISCONNECTION")
            {
                DeviceState.SensorState = SensorStatusTypes.MISCONNECTION;
            }
            else if (deviceStatus[4] == "PREOPERATION")
            {
                DeviceState.SensorState = SensorStatusTypes.PREOPERATION;
            }
            else if (deviceStatus[4] == "OPERATION")
            {
                DeviceState.SensorState = SensorStatusTypes.OPERATION;
            }
            ushort vendorId;
            // Unparsable or out-of-range vendor text becomes 0 rather than failing; for example,
            // "70000" exceeds the ushort range and gives 0.
            if(ushort.TryParse(deviceStatus[5], out vendorId))
            {
                DeviceState.VendorId = vendorId;
            }
            else
            {
                DeviceState.VendorId = 0;
            }
            uint deviceId;
            // The device ID accepts the full uint range and likewise falls back to 0.
            if (uint.TryParse(deviceStatus[6], out deviceId))
            {
                DeviceState.DeviceId = deviceId;
            }
            else
            {
                DeviceState.DeviceId = 0;
            }
        }
    }
}
