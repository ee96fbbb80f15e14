/*
 * Builds binary request frames that read or write one IO-Link port's 32-byte configuration block,
 * and decodes a read reply back into the port properties. GetData chooses the read or write
 * command code from Code and addresses the block through FirstWordNo, which is derived from Port.
 * For writes it packs the properties into the 32-byte layout that SetData later unpacks at the
 * same offsets. SetData checks the reply header and size before it assigns any property, and in
 * write mode it only checks the end code and data length. DummyResponse fills the same properties
 * from simulator strings instead of a reply.
 */
using AldaTia.Logs;
using System;
using System.Linq;
using System.Text;
using TEConcept.IOLink.IODD.Types;

namespace Solriro.Drivers.EZSocket
{
    /// <summary>
    /// IOリンクポート設定・読込コマンド
    /// </summary>
    public class IOLinkPortConfigCommand : EZSCommandBase
    {
        private const ushort ReadCommandCode = 0x613;   //コマンドコード 613[16進] 
        private const ushort WriteCommandCode = 0x1613; //コマンドコード 1613[16進]
        private const ushort CommandSubCode = 0x0;   //コマンドサブコード 0000[16進]
        /// <summary>
        /// A reply shorter than this cannot hold the 15-byte header (sub-header, serial, reserved,
        /// network, station, I/O number, multidrop, data length, end code), so SetData rejects it
        /// before reading any field.
        /// </summary>
        private const int MinFrameSize = 15;
        /// <summary>
        /// Counts the monitoring timer, command and subcommand (2 bytes each) that sit between the
        /// length field and the device settings, so the sent data length is 6 plus the settings
        /// length.
        /// </summary>
        private const UInt16 MinimumReqDataLength = 6;
        /// <summary>
        /// The reply's data length includes the 2-byte end code, so the payload is the data length
        /// minus 2.
        /// </summary>
        private const UInt16 MinimumResDataLength = 2;
        /// <summary>
        /// Replies must carry 0xD4 in their first two bytes, while requests are sent with
        /// sub-header 0x54.
        /// </summary>
        private const UInt16 CorrectFType = 0xD4;

        //パラメータ関係賞の領域
        private const byte ProcessDataInputMaxLength = 32;          // 入力データ最大長   各アプリケーションのタスクプロファイルに応じて あて はめる 入力データ最大長を Byte (8bit)単位で設定。 
        private const byte ProcessDataOutputMaxLength = 32;          // 出力データ最大長   各アプリケーションのタスクプロファイルに応じて あて はめる 出力データ最大長をByte (8bit)単位で設定。 

        /// <summary>
        /// The block size in 16-bit words: a read reply must carry exactly 16 words (32 bytes), the
        /// same size as the write buffer.
        /// </summary>
        private const UInt16 WordSize = 16;
        /// <summary>
        /// Also sent as the 2-byte word count in every request (the first two bytes of the int, 10
        /// 00 on a little-endian host), and bounds the 16-byte serial number at offsets 14 to 29.
        /// </summary>
        private const int SerialNumberMaxByte = 16;

        // 応答データ格納開始位置
        private const int PortNoIndex = 0;
        /// <summary>
        /// In the 32-byte block, byte 0 holds the port number on write and is not read back. Bytes
        /// 6-7, 9-10 and 11-13 hold multi-byte values most significant byte first, and bytes 14-29
        /// hold the serial number.
        /// </summary>
        private const int PortModeDetailsIndex = 1;
        private const int PortModeIndex = 2;
        private const int IoddVersionIndex = 3;
        private const int DataStorageIndex = 4;
        private const int SyncronisationIndex = 5;
        private const int FunctionIdIndex = 6;
        private const int InspectionLevelIndex = 8;
        private const int ValidationAndBackupTypeIndex = InspectionLevelIndex;  //InspectionLevelIndexと一緒 
        private const int VenderIdIndex = 9;
        private const int DeviceIdIndex = 11;
        private const int SerialNumberIndex = 14;
        private const int InputLengthIndex = 30;
        private const int OutputLengthIndex = 31;
        private const uint PortConfigBaseAddress = 0x0E00_0000;      //アドレス64,1に該当   
        private const uint PortNoBaseAddress = 0x0001_0000;          //同様　64,2の部分

        /// <summary>
        /// バリデーション方式/バックアップモード
        /// </summary>
        public ValidationAndBackupTypes ValidationAndBackupType { get; set; }

        

        /// <summary>
        /// Input Length (入力データ長)
        /// </summary>
        public byte InputLength { get; set; } = ProcessDataInputMaxLength;   //引数として全部の数字を使わせる（ProcessDataInputMaxLength必ず必要な要素）

        /// <summary>
        /// Output Length (出力データ長)
        /// </summary>
        public byte OutputLength { get; set; } = ProcessDataOutputMaxLength;  //引数として全部の数字を使わせる（ProcessDataOutputMaxLength必ず必要な要素）

        /// <summary>
        /// ポート番号
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// デバイスのベンダーID
        /// </summary>
        public UInt16 VendorId { get; set; }

        /// <summary>
        /// デバイスのID
        /// </summary>
        public UInt32 DeviceId { get; set; }

        /// <summary>
        /// スレーブ機器接続シリアルNo.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// ポートモード詳細
        /// </summary>
        public PortModeDetails PortModeDetail { get; set; }

        /// <summary>
        /// ポートモード
        /// </summary>
        public PortModes PortMode { get; set; }

        /// <summary>
        /// Data Storage機能種類
        /// </summary>
        public DataStorageTypes DataStorageType { get; set; }

        /// <summary>
        /// Synchronisation
        /// </summary>
        public byte Synchronisation { get; set; }

        /// <summary>
        /// Function Id 機器やアプリケーションを区別する為にプロファイルに規定されたIdnetification
        /// プロセスデータのあて はめ方は、引数の要素に明記する
        /// </summary>
        public UInt16 FunctionId { get; set; }

        /// <summary>
        /// IOddのバージョン
        /// </summary>
        public IODDVersion IoddVersion { get; set; } = IODDVersion.IODD10;

        private UInt32 FirstWordNo
        {
            get
            {
                // Port is 0-based but the address uses Port + 1, so port 0 gives 0x0E01_0000 and
                // port 3 gives 0x0E04_0000.
                return PortConfigBaseAddress | (PortNoBaseAddress * (uint)(Port + 1));
            }
        }

        /// <summary>
        /// IOリンクポート設定・読込コマンドのコンストラクタ
        /// </summary>
        public IOLinkPortConfigCommand()
        {
            CommType = CommTypes.SLMPDualPortMemory;
        }

        /// <summary>
        /// Both branches emit a 19-byte header followed by the device settings, so a read frame is
        /// 25 bytes and a write frame 57. Only the command code and the appended block differ.
        /// </summary>
        public override byte[] GetData()
        {
            byte[] reqCmd;
            if (Code == CommandCodeTypes.Read)
            {
                // 送信コマンド生成
                var reqDeviceSetting = new byte[]
                {
                    BitConverter.GetBytes(FirstWordNo)[0],
                    BitConverter.GetBytes(FirstWordNo)[1],
                    BitConverter.GetBytes(FirstWordNo)[2],
                    BitConverter.GetBytes(FirstWordNo)[3],
                    BitConverter.GetBytes(SerialNumberMaxByte)[0],
                    BitConverter.GetBytes(SerialNumberMaxByte)[1]
                };
                // For a read the data length is 6 + 6 = 12. The checked cast would throw
                // OverflowException if the sum ever exceeded 65535.
                var dataLength = checked((ushort)(MinimumReqDataLength + reqDeviceSetting.Length));
                // BitConverter writes in host byte order, so on a little-endian machine the
                // sub-header goes out as 54 00 and every length and code low byte first.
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
                    System.BitConverter.GetBytes(ReadCommandCode)[0],
                    System.BitConverter.GetBytes(ReadCommandCode)[1],
                    System.BitConverter.GetBytes(CommandSubCode)[0],
                    System.BitConverter.GetBytes(CommandSubCode)[1],
                };

                // コマンドの連結
                reqCmd = reqData.Concat(reqDeviceSetting).ToArray();
            }
            else
            {
                // The write request carries the same address and word count as a read, followed by
                // the 32-byte block built below.
                var reqDeviceSetting = new byte[]
                {
                BitConverter.GetBytes(FirstWordNo)[0],
                BitConverter.GetBytes(FirstWordNo)[1],
                BitConverter.GetBytes(FirstWordNo)[2],
                BitConverter.GetBytes(FirstWordNo)[3],
                BitConverter.GetBytes(SerialNumberMaxByte)[0],
                BitConverter.GetBytes(SerialNumberMaxByte)[1]
                };
                var functionId = BitConverter.GetBytes(FunctionId);
                var venderId = BitConverter.GetBytes(VendorId);
                // GetBytes yields four bytes here, but only three of them fit the block at offsets
                // 11 to 13.
                var deviceId = BitConverter.GetBytes(DeviceId); //ここを４バイトで区分けする
                // Bytes not assigned below stay zero, including the serial number area 14 to 29,
                // so SerialNumber is never sent.
                var writeDatas = new byte[32];
                // The port number goes out 1-based, matching the Port + 1 used in the address.
                writeDatas[0] = (byte)(Port + 1);
                writeDatas[1] = (byte)PortModeDetail;
                writeDatas[2] = (byte)PortMode;
                // The IODD version is sent as its revision id, the CRID value (0x10 = V10).
                writeDatas[3] = (byte)(CRID)(byte)IoddVersion;
                writeDatas[4] = (byte)DataStorageType;
                writeDatas[5] = Synchronisation;

                //LittleEndianとBigEndian両対応するis方法 CPUユーザーズマニュアルを参照
                if (BitConverter.IsLittleEndian)
                {
                    // On a little-endian host the bytes are swapped so each value is stored most
                    // significant byte first. FunctionId 0x1234 gives 12 34 at bytes 6-7, and
                    // DeviceId 0x00123456 gives 12 34 56 at bytes 11-13, dropping its top byte.
                    writeDatas[6] = functionId[1];
                    writeDatas[7] = functionId[0];
                    writeDatas[9] = venderId[1];
                    writeDatas[10] = venderId[0];
                    writeDatas[11] = deviceId[2];
                    writeDatas[12] = deviceId[1];
                    writeDatas[13] = deviceId[0];
                }
                else
                {
                    // On a big-endian host GetBytes already yields the most significant byte
                    // first, so bytes are copied in order; for DeviceId that takes the first three
                    // of its four bytes.
                    writeDatas[6] = functionId[0];
                    writeDatas[7] = functionId[1];
                    writeDatas[9] = venderId[0];
                    writeDatas[10] = venderId[1];
                    writeDatas[11] = deviceId[0];
                    writeDatas[12] = deviceId[1];
                    writeDatas[13] = deviceId[2];
                }
                writeDatas[8] = (byte)ValidationAndBackupType;
                // SetData reads the input and output lengths back from these same offsets, 30 and
                // 31.
                writeDatas[30] = InputLength;

                writeDatas[31] = OutputLength;



                // The settings part grows to 6 + 32 = 38 bytes, so the data length computed below
                // becomes 44.
                reqDeviceSetting = reqDeviceSetting.Concat(writeDatas).ToArray();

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
                    System.BitConverter.GetBytes(WriteCommandCode)[0],
                    System.BitConverter.GetBytes(WriteCommandCode)[1],
                    System.BitConverter.GetBytes(CommandSubCode)[0],
                    System.BitConverter.GetBytes(CommandSubCode)[1],
                };

                // コマンドの連結
                reqCmd = reqData.Concat(reqDeviceSetting).ToArray();
            }
                        

            return reqCmd;
        }

        /// <summary>
        /// データを設定する
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool SetData(byte[] data)
        {
            
            // Short replies are rejected before any header field is read, since the reads below
            // touch bytes up to 14.
            if (data.Length < MinFrameSize)
            {
                ConetLog.Assert(false, LogTypes.EcatSystem, $"IOLinkPortConfigCommand SetData 解析するコマンドが規定サイズを下回っています size:{data.Length}");
                return false;
            }

            // Only a read reply is decoded into the properties. A write reply is only checked.
            if (Code == CommandCodeTypes.Read) //Readで取ってきた値が該当
            {
                var fType = BitConverter.ToUInt16(data, 0);
                var serialNo = BitConverter.ToUInt16(data, 2);
                var reservedData = BitConverter.ToUInt16(data, 4);
                var netWorkNo = data[6];
                var nodeNo = data[7];
                var dstProcNo = BitConverter.ToUInt16(data, 8);
                var srcCpuUnitNumberInformationNo = data[10];
                // The constant used here has value 11, which is the offset of the 2-byte data
                // length field in the reply header.
                var dataLenght = BitConverter.ToUInt16(data, DeviceIdIndex);
                var endCode = BitConverter.ToUInt16(data, 13);
                // A nonzero end code fails the whole reply before the length or any other header
                // field is checked.
                if (endCode != 0x00)
                {
                    ConetLog.Assert(false, LogTypes.EcatSystem, "IOLinkParameterCommand SetData エラーが発生しています");
                    return false;
                }
                if (dataLenght < MinimumResDataLength)
                {
                    ConetLog.Assert(false, LogTypes.EcatSystem, $"IOLinkPortConfigCommand SetData 解析するコマンドの応答データが規定サイズを下回っています size:{data.Length}");
                    return false;
                }

                // The payload starts at byte 15 and is clipped to the declared length minus the
                // end code. A 47-byte reply with data length 34 gives min(32, 32) = 32 bytes,
                // while a 40-byte reply with the same length gives 25 bytes and fails the size
                // check below.
                int responseDataLength = data.Length - MinFrameSize;
                if (responseDataLength > dataLenght - MinimumResDataLength)
                {
                    responseDataLength = dataLenght - MinimumResDataLength;
                }
                var dataValue = new byte[responseDataLength];
                for (var loopIndex = 0; loopIndex < responseDataLength; loopIndex++)
                {
                    dataValue[loopIndex] = data[MinFrameSize + loopIndex];
                }
                // The header checks run after the payload copy, but the copy goes only into a
                // local array, so a bad header still returns false with no property changed.
                if (fType != CorrectFType)
                {
                    ConetLog.Assert(false, LogTypes.EcatSystem, "IOLinkPortConfigCommand SetData FTypeが違っています");
                    return false;
                }

                if (serialNo != 0)
                {
                    ConetLog.Assert(false, LogTypes.EcatSystem, "IOLinkPortConfigCommand SetData SerialNoが違っています");
                    return false;
                }
                if (netWorkNo != 0)
                {
                    ConetLog.Assert(false, LogTypes.EcatSystem, "IOLinkPortConfigCommand SetData NetNoが違っています");
                    return false;
                }
                if (nodeNo != 0)
                {
                    ConetLog.Assert(false, LogTypes.EcatSystem, "IOLinkPortConfigCommand SetData NodeNoが違っています");
                    return false;
                }
                if (dstProcNo != 0)
                {
                    ConetLog.Assert(false, LogTypes.EcatSystem, "IOLinkPortConfigCommand SetData DstProcNoが違っています");
                    return false;
                }
                // The payload must be exactly 16 words (32 bytes). Any other size returns false
                // and leaves every property untouched.
                if (dataValue.Length != WordSize * 2)
                {
                    ConetLog.Assert(false, LogTypes.EcatSystem, $"IOLinkPortConfigCommand SetData サイズ異常 size:{dataValue.Length}");
                    return false;
                }
                //各ポート配置ごとに割り当てを明確にする
                var shorts = new ushort[dataValue.Length / sizeof(short)];
                // Reading 16-bit words and packing them back with the helper on the same host
                // restores the original byte order, so bytes matches dataValue byte for byte.
                for (var loopPortModes = 0; loopPortModes < shorts.Length; loopPortModes++)
                {
                    shorts[loopPortModes] = BitConverter.ToUInt16(dataValue, sizeof(short) * loopPortModes);
                }
                var bytes = EZSocketCommandHelper.UshortArrayConvertOutputByteArray(shorts);

                //１つの配列から各ビット・バイト安電単位に数字を取り出していく。
                PortModeDetail = (PortModeDetails)bytes[PortModeDetailsIndex];
                // Single-byte fields are turned into enum values by a plain cast, so a byte with
                // no matching enum member is still accepted as a number.
                PortMode = (PortModes)bytes[PortModeIndex];
                // This is the reverse of the write mapping: the revision id is the IODDVersion value.
                IoddVersion = (IODDVersion)(CRID)bytes[IoddVersionIndex];
                DataStorageType = (DataStorageTypes)bytes[DataStorageIndex];
                Synchronisation = bytes[SyncronisationIndex];
                // This reads offset 8, the byte GetData writes the validation and backup type
                // into.
                ValidationAndBackupType = (ValidationAndBackupTypes)bytes[ValidationAndBackupTypeIndex];
                // Rebuilds each multi-byte value from its most-significant-first bytes. Bytes 6
                // and 7 holding 0x12 and 0x34 give FunctionId 0x1234, and bytes 11-13 become the
                // low 24 bits of DeviceId with a zero top byte.
                if (BitConverter.IsLittleEndian)
                {
                    FunctionId = BitConverter.ToUInt16(new byte[] { bytes[7], bytes[6] }, 0);
                    VendorId = BitConverter.ToUInt16(new byte[] { bytes[10], bytes[9] }, 0);
                    DeviceId = BitConverter.ToUInt32(new byte[] { bytes[13], bytes[12], bytes[11], 0 }, 0);
                }
                else
                {
                    FunctionId = BitConverter.ToUInt16(new byte[] { bytes[6], bytes[7] }, 0);
                    VendorId = BitConverter.ToUInt16(new byte[] { bytes[9], bytes[10] }, 0);
                    DeviceId = BitConverter.ToUInt32(new byte[] { bytes[11], bytes[12], bytes[13], 0 }, 0);
                }


                // Finds the first zero byte in offsets 14 to 29. A zero at 18 gives length 4 and a
                // zero at 14 gives an empty string. With no zero, IndexOf returns -1, the length
                // becomes -15, and all 16 bytes are decoded.
                var serialNoLength = Array.IndexOf(bytes, (byte)0, SerialNumberIndex, SerialNumberMaxByte) - SerialNumberIndex;
                SerialNumber = Encoding.UTF8.GetString(bytes, SerialNumberIndex, serialNoLength < 0 ? SerialNumberMaxByte : serialNoLength);
                // Input and output lengths replace their default of 32 only when a valid read
                // reply arrives.
                InputLength = bytes[InputLengthIndex];
                OutputLength = bytes[OutputLengthIndex];





            }
            else
            {
                if (data == null)
                {
                    return false;
                }

                if (data.Length < MinFrameSize)
                {
                    return false;
                }

                var fType = BitConverter.ToUInt16(data, 0);
                var serialNo = BitConverter.ToUInt16(data, 2);
                var reservedData = BitConverter.ToUInt16(data, 4);
                var netWorkNo = data[6];
                var nodeNo = data[7];
                var dstProcNo = BitConverter.ToUInt16(data, 8);
                var srcCpuUnitNumberInformationNo = data[10];
                var dataLenght = BitConverter.ToUInt16(data, DeviceIdIndex);
                var endCode = BitConverter.ToUInt16(data, 13);
                // A write reply is accepted when its end code is zero and its data length is at
                // least 2. No other header field is compared and no property is changed.
                if (endCode != 0x00)
                {
                    ConetLog.Assert(false, LogTypes.EcatSystem, "IOLinkPortConfigCommand SetData エラーが発生しています");
                    return false;
                }
                if (dataLenght < MinimumResDataLength)
                {
                    return false;
                }
                int responseDataLength = data.Length - MinFrameSize;
            }

            return true;
        }

        /// <summary>
        /// サーバシミュレータでのレスポンスを決める
        /// </summary>
        /// <param name="serialNo"></param>
        public override void DummyResponse(string serialNo)
        {
            if (Code == CommandCodeTypes.Read)
            {
             // Passes the 1-based port number. The returned strings are read at indexes 1 to 6,
             // and index 0 is not used here.
             var responseValue = global::Solriro.Drivers.ComObject.Instance.GetScLg2CEFPortConfig(serialNo, Port + 1);

                // Text that matches none of the listed modes leaves PortMode at its previous
                // value, and the same holds for the validation type below.
                if (responseValue[1] == "IO-Link")
                {
                    PortMode = PortModes.IOLINK_OPERATE;
                }
                else if (responseValue[1] == "DI")
                {
                    PortMode = PortModes.SIO_INPUT;
                }
                else if (responseValue[1] == "DO")
                {
                    PortMode = PortModes.SIO_OUTPUT;
                }
                else if (responseValue[1] == "Inactive")
                {
                    PortMode = PortModes.INACTIVE;
                }

                //CEFからデータを読む

                uint resP = 0;
                // Text that does not parse as a whole number, null or empty included, gives
                // DeviceId 0 rather than an error, and VendorId below works the same way.
                if (uint.TryParse(responseValue[2], out resP))
                {
                    DeviceId = resP;
                }
                else
                {
                    DeviceId = 0;
                }

                ushort resP1 = 0; 
                if (ushort.TryParse(responseValue[3], out resP1))
                {
                    VendorId = resP1;
                }
                else
                {
                    VendorId = 0;
                }


                if (responseValue[4] == "NoCheck")
                {
                    ValidationAndBackupType = ValidationAndBackupTypes.NoCheck;
                }
                else if (responseValue[4] == "V10DeviceNoDS")
                {
                    ValidationAndBackupType = ValidationAndBackupTypes.V10DeviceNoDS;
                }
                else if (responseValue[4] == "V11DeviceNoDS")
                {
                    ValidationAndBackupType = ValidationAndBackupTypes.V11DeviceNoDS;
                }
                else if (responseValue[4] == "V11DeviceBackupAndRestore")
                {
                    ValidationAndBackupType = ValidationAndBackupTypes.V11DeviceBackupAndRestore;
                }
                else if (responseValue[4] == "V11DeviceRestore")
                {
                    ValidationAndBackupType = ValidationAndBackupTypes.V11DeviceRestore;
                }
                // Unlike the ids, the lengths use byte.Parse, so non-numeric text throws
                // FormatException and a value above 255 throws OverflowException.
                InputLength = byte.Parse(responseValue[5]);
                OutputLength = byte.Parse(responseValue[6]);

            }
        }
    }
}
