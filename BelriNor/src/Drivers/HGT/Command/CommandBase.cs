/*
 * Base class for the command classes above. It holds the header, data code, word numbers, station
 * address, start address and register count that subclasses set in their constructors, and it
 * offers two encodings. For the ASCII frame, CreateCommandBuffer lays out the header, address
 * digits, command letters and five-digit word numbers; subclasses add data, and WriteFotter
 * appends an XOR BCC and CR. SetData verifies that BCC on replies before subclasses parse them,
 * and GetResponseTypeOf tells normal replies from error replies. For Modbus, the header, section
 * size and reply length follow from each subclass's CodeType.
 */
using AldaTia.Logs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solriro.Drivers;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// ComコマンドBase
    /// </summary>
    [Serializable]
    public class CommandBase
    {
        #region //enum.
        /// <summary>
        /// コマンドコード種別.
        /// </summary>
        public enum CommandCodeTypes
        {
            /// <summary>
            /// 受信.
            /// </summary>
            RD,

            /// <summary>
            /// 送信.
            /// </summary>
            WD
        }

        /// <summary>
        /// コマンド結果種別.
        /// </summary>
        public enum CommandResultTypes
        {
            /// <summary>
            /// 正常応答.
            /// </summary>
            OkResponse,

            /// <summary>
            /// 異常応答.
            /// </summary>
            ErrorResponse,

            /// <summary>
            /// 応答エラー、送信異常.
            /// </summary>
            Timeout,

            /// <summary>
            /// 例外エラー.
            /// </summary>
            Exception,

            /// <summary>
            /// データ長エラー.
            /// </summary>
            DataLengthError,

            /// <summary>
            /// データ番地エラー.
            /// </summary>
            DataAddressError,

            /// <summary>
            /// データ値エラー.
            /// </summary>
            DataValueError,

            /// <summary>
            /// ファンクションコードエラー.
            /// </summary>
            FunctionCodeError,

            /// <summary>
            /// 処理実行不可能エラー.
            /// </summary>
            CommandNotPossible,

            /// <summary>
            /// CRCチェックエラー.
            /// </summary>
            CRCError,

            /// <summary>
            /// LRC(Longitudinal Redundancy Checking) チェックエラー.
            /// </summary>
            LRCError
        }

        /// <summary>
        /// ヘッダ種別.
        /// </summary>
        protected enum HeaderTypes : Byte
        {
            /// <summary>
            /// 通常.
            /// </summary>
            Normal = 0x25,

            /// <summary>
            /// 拡張.
            /// </summary>
            Extension = 0x3C
        }

        /// <summary>
        /// Dataコード種別.
        /// </summary>
        protected enum DataCodeTypes : Byte
        {
            /// <summary>
            /// CreateCommandBuffer writes this value at frame byte 6, and ComVer also forces
            /// station address 1.
            /// </summary>
            Data = 0x44,

            Link = 0x4C,

            File = 0x46,

            Serial = 0x53,

            ComVer = 0x56
        }

        /// <summary>
        /// ファンクションコード種別.
        /// </summary>
        protected enum FunctionCodeTypes
        {
            /// <summary>
            /// Read Coil Status.
            /// </summary>
            ReadCoilStatus = 0x01,

            /// <summary>
            /// Read Input Status.
            /// </summary>
            ReadInputStatus = 0x02,

            /// <summary>
            /// Read Holding Register.
            /// </summary>
            ReadHoldingRegister = 0x03,

            /// <summary>
            /// Read Input Register.
            /// </summary>
            ReadInputRegister = 0x04,

            /// <summary>
            /// Force Single CoilZ.
            /// </summary>
            ForceSingleCoil = 0x05,

            /// <summary>
            /// Preset Single Register.
            /// </summary>
            PresetSingleRegister = 0x06,

            /// <summary>
            /// Force Multiple Registers.
            /// </summary>
            ForceMultipleRegisters = 0x10
        }

        /// <summary>
        /// 応答データ種別.
        /// </summary>
        public enum ResponseTypes : byte
        {
            /// <summary>
            /// Response OK.
            /// </summary>
            Ok = 0x24,

            /// <summary>
            /// Response Error.
            /// </summary>
            Error = 0x21
        }
        #endregion

        #region //field.
        /// <summary>
        /// ファンクションコード位置(インデックス).
        /// </summary>
        public const int FunctionCodeIndex = 1;

        /// <summary>
        /// 応答異常コード位置(インデックス).
        /// </summary>
        public const int ResponseExceptionIndex = 2;

        /// <summary>
        /// CRCサイズ.
        /// </summary>
        public const int CRCSize = 2;

        /// <summary>
        /// エラー応答サイズ
        /// </summary>
        internal const int ErrorResponseSize = 9;

        /// <summary>
        /// ヘッダサイズ.
        /// </summary>
        protected const int HeaderSize = 6;

        /// <summary>
        /// フッダサイズ.
        /// </summary>
        protected const int FooterSize = 3;

        /// <summary>
        /// パラメータ開始オフセットサイズ.
        /// </summary>
        protected const int ParameterOffset = 17;

        /// <summary>
        /// Com.CR.
        /// </summary>
        protected const Byte MewtocolComCr = 0x0D;

        /// <summary>
        /// ユニットID位置(オフセット).
        /// </summary>
        protected const int UnitIdIndex = 0;

        /// <summary>
        /// パラメータ位置(オフセット).
        /// </summary>
        protected const int ParameterIndex = 2;

        private int targetControllerNo = -2; //　縦振れ用　-2    0率通知メータ用　-1 Flow用(-3)
        #endregion
        
        #region //property.
        /// <summary>
        /// ヘッダ.
        /// </summary>
        protected HeaderTypes Header { get; set; }

        /// <summary>
        /// データコード.
        /// </summary>
        protected DataCodeTypes CommandDataCode { get; set; }
  
        /// <summary>
        /// 先頭番号.
        /// </summary>
        protected int FirstWordNo { get; set; }

        /// <summary>
        /// 終了番号.
        /// </summary>
        protected int LastWordNo { get; set; }

        /// <summary>
        /// 結果種別
        /// </summary>
        public CommandResultTypes Result { get; set; } = CommandResultTypes.Exception;

        /// <summary>
        /// Written at byte 0 of every Modbus header; it is 1 unless a caller sets it.
        /// </summary>
        public Byte UnitId { get; set; } = 1;

        /// <summary>
        /// ModbusHeaderSizeを取得する。
        /// </summary>
        protected int ModbusHeaderSize
        {
            get
            {
                // Reads carry the unit id, function code, two start-address bytes and two count
                // bytes, making 6. Single writes drop the count, making 4. Function 16 adds a
                // byte-count byte, making 7.
                switch (this.CodeType)
                {
                    case FunctionCodeTypes.ReadCoilStatus:
                    case FunctionCodeTypes.ReadInputStatus:
                    case FunctionCodeTypes.ReadHoldingRegister:
                    case FunctionCodeTypes.ReadInputRegister:
                        {
                            return 8 - 2;
                        }
                    case FunctionCodeTypes.ForceSingleCoil:
                    case FunctionCodeTypes.PresetSingleRegister:
                        {
                            return 4;
                        }
                    case FunctionCodeTypes.ForceMultipleRegisters:
                        {
                            return 9 - 2;
                        }
                    default:
                        break;
                }
                // Any other CodeType, including the base's unset value 0, yields 0 bytes.
                return 0x0;
            }
        }
        
        /// <summary>
        /// Com bd address.
        /// </summary>
        public int Address { get; set; }

        /// <summary>
        /// Target controller no to receive measurement flow result.
        /// </summary>
        public int TargetControllerNo
        {
            get { return this.targetControllerNo; }
            set { this.targetControllerNo = value; }
        }
        
        /// <summary>
        /// Com command.
        /// </summary>
        public CommandCodeTypes Code { get; set; }

        /// <summary>
        /// 応答データサイズを取得する。
        /// </summary>
        public uint ResponseSize
        {
            get
            {
                // Every write expects the fixed 9-byte reply size of ErrorResponseSize.
                if (Code == CommandCodeTypes.WD)
                {
                    return ErrorResponseSize;    
                }
                else
                {
                    // A read expects a 6-character prefix, 4 hex characters per word and the
                    // 3-byte BCC and CR footer. One word gives 13 bytes, and words 1034–1035 give
                    // 17.
                    return (uint)(HeaderSize + ((LastWordNo - FirstWordNo + 1) * 4) + FooterSize);
                }                       
            }
        }
        
        /// <summary>
        /// Function code.
        /// </summary>
        protected virtual FunctionCodeTypes CodeType { get; }

        /// <summary>
        /// データセクションサイズを取得する.
        /// </summary>
        protected int DataSectionSize
        {
            get
            {
                // Reads send no payload, and single writes carry one 2-byte register. Function 16
                // carries 2 bytes per register, for example 4 when RegisterCount is 2.
                switch (this.CodeType)
                {
                    case FunctionCodeTypes.ReadCoilStatus:
                    case FunctionCodeTypes.ReadInputStatus:
                    case FunctionCodeTypes.ReadHoldingRegister:
                    case FunctionCodeTypes.ReadInputRegister:
                        {
                            return 0x0;
                        }
                    case FunctionCodeTypes.ForceSingleCoil:
                    case FunctionCodeTypes.PresetSingleRegister:
                        {
                            return 0x2;
                        }
                    case FunctionCodeTypes.ForceMultipleRegisters:
                        {
                            return this.RegisterCount * 2;
                        }
                    default:
                        break;
                }
                return 0x0;
            }
        }

        /// <summary>
        ///　Start address;fixed accordingly with Modbus protocol.
        /// </summary>
        protected int StartAddres { get; set; }

        /// <summary>
        /// Number of address register to read/write;fixed accordingly with Modbus protocol.
        /// </summary>
        protected int RegisterCount { get; set; }

        /// <summary>
        /// エラーコードを取得する。
        /// </summary>
        public byte ErrorCode { get; set; }
        #endregion

        #region //method.
        /// <summary>
        /// データ取得
        /// </summary>
        /// <returns></returns>
        public virtual Byte[] GetData()
        {
            // Subclasses build their own frame; the base has none to return.
            return null;
        }
        
        /// <summary>
        /// Geom.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual bool SetData(Byte[] data)
        {
            //////////////////////////固有データチェック/////////////////////////////

            /// COM_CRチェック
            Int32 index = Array.IndexOf(data, MewtocolComCr);
            // The first CR found marks the end of the frame, and anything after it is not checked.
            if (index < 0)
            {
                ConetLog.Print(LogLevels.Warn, LogTypes.Communication, this.GetType().ToString() + ": CR does not exist in response.");
                return false;
            }

            /// COM_BCCチェック
            Byte[] bcc = CreateBCC(data.Take(((index - 3) + 1)).ToArray());
            // The BCC is recomputed over the index − 2 bytes ahead of the two BCC characters. With
            // CR at 12, bytes 0–9 are XORed and compared with bytes 10 and 11.
            Byte[] receivedBcc = { data[index - 2], data[index - 1] };
            if (bcc.SequenceEqual(receivedBcc) == false)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Communication, this.GetType().ToString() + ": Response BCC does not match");
                return false;
            }

            // true means only that the framing checks passed; subclasses parse their data after
            // this returns.
            return true;
        }

        /// <summary>
        /// データ取得
        /// </summary>
        /// <returns></returns>
        public virtual Byte[] GetDataSection()
        {
            // null means no Modbus data section, and read-only commands forward here.
            return null;
        }

        /// <summary>
        /// データセクションを設定する。
        /// </summary>
        /// <param name="data"></param>
        public virtual bool SetDataSection(byte[] data)
        {
            // Accepts any input without reading it.
            return true;
        }

        /// <summary>
        /// ダミー応答を設定する
        /// </summary>
        public virtual void DummyResponse()
        {
        }

        /// <summary>
        /// ダミー接続を行う
        /// </summary>
        /// <returns>接続成功</returns>
        public bool DummyConnection()
        {
            // Reports the connection as made when ComObject shows no communication error.
            if (Solriro.Drivers.ComObject.Instance.GetComErrorStatus())
                return false;
            else
                return true;
        }

        /// <summary>
        /// Modbus通信のコマンドヘッダを作成する
        /// </summary>
        /// <returns></returns>
        public byte[] CreateModbusCommandHeader()
        {
            // The length comes from ModbusHeaderSize, so CodeType must name a known function.
            // Otherwise the buffer has length 0.
            var buf = new byte[this.ModbusHeaderSize];

            buf[UnitIdIndex] = UnitId;
            buf[CommandBase.FunctionCodeIndex] = (Byte)CodeType;

            switch (CodeType)
            {
                case CommandBase.FunctionCodeTypes.ReadCoilStatus:
                case CommandBase.FunctionCodeTypes.ReadInputStatus:
                case CommandBase.FunctionCodeTypes.ReadHoldingRegister:
                case CommandBase.FunctionCodeTypes.ReadInputRegister:
                case CommandBase.FunctionCodeTypes.ForceMultipleRegisters:
                    {
                        // Both branches put the high byte first. StartAddres 1142 (0x0476) becomes
                        // 04 76 and RegisterCount 1 becomes 00 01, so a read header for unit 1 is
                        // {01, 03, 04, 76, 00, 01}.
                        if (BitConverter.IsLittleEndian)
                        {
                            buf[2] = BitConverter.GetBytes((Int16)this.StartAddres)[1];
                            buf[3] = BitConverter.GetBytes((Int16)this.StartAddres)[0];

                            buf[4] = BitConverter.GetBytes((Int16)this.RegisterCount)[1];
                            buf[5] = BitConverter.GetBytes((Int16)this.RegisterCount)[0];
                        }
                        else
                        {
                            buf[2] = BitConverter.GetBytes((Int16)this.StartAddres)[0];
                            buf[3] = BitConverter.GetBytes((Int16)this.StartAddres)[1];

                            buf[4] = BitConverter.GetBytes((Int16)this.RegisterCount)[0];
                            buf[5] = BitConverter.GetBytes((Int16)this.RegisterCount)[1];
                        }

                        // Function 16 also states the payload length in bytes: RegisterCount 2
                        // gives 4.
                        if (this.CodeType == FunctionCodeTypes.ForceMultipleRegisters)
                        {
                            buf[6] = (byte)(this.RegisterCount * 2);
                        }

                        break;
                    }
                case FunctionCodeTypes.ForceSingleCoil:
                case FunctionCodeTypes.PresetSingleRegister:
                    {
                        // Single writes send only the address after unit and function, for example
                        // {01, 06, 09, E8} for 2536.
                        if (BitConverter.IsLittleEndian)
                        {
                            buf[2] = BitConverter.GetBytes((Int16)this.StartAddres)[1];
                            buf[3] = BitConverter.GetBytes((Int16)this.StartAddres)[0];
                        }
                        else
                        {
                            buf[2] = BitConverter.GetBytes((Int16)this.StartAddres)[0];
                            buf[3] = BitConverter.GetBytes((Int16)this.StartAddres)[1];
                        }

                        break;
                    }
                default:

                    break;
            }

            return buf;
        }

        /// <summary>
        /// Com通信の場合の応答データサイズを取る処理
        /// 応答データの先頭から3,4バイト目がファンクションコードと一致すると、
        /// 引数型残り2項目がコマンド情報をもっているので、それで計算して取得する。
        /// int型で返却する。
        /// エラーの場合は0を返却する。
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        public uint GetResponseSize(byte[] res)
        {
            // Byte 1 is the function code echoed in the reply, and it decides how many bytes
            // remain to be read.
            switch (res[1])
            {
                case 0x01:
                case 0x02:
                    {
                        // For reads, byte 2 is the payload byte count and 2 more are added, so 4
                        // data bytes give 6.
                        return res[2] + 2U;
                    }
                case 0x03:
                case 0x04:
                    {
                        return res[2] + 2U;
                    }
                case 0x05:
                case 0x06:
                case 0x10:
                    {
                        // Write echoes have a fixed remaining length of 5.
                        return 5;
                    }
                default:
                    {
                        // An unknown function code, such as an exception reply's 0x83, gives 0.
                        return 0;
                    }

            }
        }

        /// <summary>
        /// 応答データが正常データかエラーデータか判定するメソッド
        /// </summary>
        /// <param name="data"></param>
        /// <returns>CommandBase.ResponseTypes.Ok or CommandBase.ResponseTypes.Error</returns>
        internal ResponseTypes GetResponseTypeOf(byte[] data)
        {
            // In a normal reply byte 3 is '$'. Any other character marks an error reply, whose
            // code follows in two hex characters.
            if (data[3] != (byte)'$')
            {
                Byte errorCode;
                // The characters at 4 and 5 form one byte, high nibble first: "42" gives 0x42 =
                // 66, which is stored in ErrorCode.
                errorCode = Convert.ToByte(Encoding.ASCII.GetString(data, 4, 1), 16);
                errorCode <<= 4;
                errorCode |= Convert.ToByte(Encoding.ASCII.GetString(data, 5, 1), 16);

                ErrorCode = errorCode;
                ConetLog.Print(LogLevels.Warn, LogTypes.Communication, "異常応答受信:" + this.GetType().ToString() + " data:" + Encoding.ASCII.GetString(data));
                return ResponseTypes.Error;
            }
            return ResponseTypes.Ok;
        }
        /// <summary>
        /// Com.コマンドフレームコードを作成する
        /// </summary>
        /// <param name="varDataSize"></param>
        /// <returns></returns>
        /// <history>
        /// Date/Version     Changed by/Ver.  Remarks/Details
        /// 2025/01/10           1.0.8.3        Gives correct address values for controller
        /// </history>
        protected byte[] CreateCommandBuffer(int varDataSize = 0)
        {
            // データサイズ分のデータ領域＋ヘッダ＋フッダ
            int buffLeng = ParameterOffset + varDataSize + FooterSize;
            // Without word numbers, the 10 address characters at bytes 7–16 are left out. A read
            // frame shrinks from 20 to 10 bytes, and the footer then starts at byte 7.
            if (FirstWordNo == 0 || LastWordNo == 0)
            {
                buffLeng = buffLeng - 10;
            }
            byte[] sendBuff = new byte[buffLeng];

            // ヘッダセット.
            sendBuff[0] = (byte)Header;
            
            // bd address.
            int address = Address;

            // ComVer always addresses station 1, whatever Address holds.
            if(CommandDataCode == DataCodeTypes.ComVer) // is controller version;
            {
                address = 1;                        // call with 01 for all controllers
            }

            // Only the last two decimal digits are sent. Address 123 gives tens 2 and ones 3,
            // written as ASCII "23", and Address 5 gives "05".
            int address10 = (address / 10) % 10;
            int address1 = address % 10;

            sendBuff[1] = (Byte)(address10 + 0x30);
            sendBuff[2] = (Byte)(address1 + 0x30);

            // Data Section
            sendBuff[3] = (Byte)'#';

            // Command set.
            byte[] dataCode = Encoding.ASCII.GetBytes(Enum.GetName(typeof(CommandCodeTypes), Code));
            // The enum member's name supplies the two command letters, "RD" or "WD".
            sendBuff[4] = dataCode[0];
            sendBuff[5] = dataCode[1];
            sendBuff[6] = (byte)CommandDataCode;

            // Each word number is written as five zero-padded decimal digits, for example 1142 as
            // "01142" at bytes 7–11 and again at bytes 12–16.
            if (FirstWordNo > 0 && LastWordNo > 0)
            {
                // 開始番地
                byte[] firstCode = Encoding.ASCII.GetBytes(string.Format("{0:00000}", FirstWordNo));
                if (firstCode.Length > 0)
                {
                    sendBuff[7] = firstCode[0];
                    sendBuff[8] = firstCode[1];
                    sendBuff[9] = firstCode[2];
                    sendBuff[10] = firstCode[3];
                    sendBuff[11] = firstCode[4];
                }

                // 終了番地
                byte[] lastCode = Encoding.ASCII.GetBytes(string.Format("{0:00000}", LastWordNo));
                if (lastCode.Length > 0)
                {
                    sendBuff[12] = lastCode[0];
                    sendBuff[13] = lastCode[1];
                    sendBuff[14] = lastCode[2];
                    sendBuff[15] = lastCode[3];
                    sendBuff[16] = lastCode[4];
                }
            }

            return sendBuff;
        }

        /// <summary>
        /// COM_BCC、COM_CR書き込み
        /// </summary>
        protected void WriteFotter(ref byte[] commandByte)
        {
            //COMデータBCC取得
            byte[] dataBcc = CreateBCC(commandByte);

            //COMデータBCC書き込み
            commandByte[commandByte.Length - FooterSize] = dataBcc[0];
            // The BCC was XORed over the whole buffer, footer included. The three footer bytes
            // were still 0, so they left the XOR unchanged and it covers exactly the bytes before
            // the footer.
            commandByte[commandByte.Length - 2] = dataBcc[1];

            //CR書き込み
            commandByte[commandByte.Length - 1] = 0x0D;
        }

        /// <summary>
        /// ランダムの順不同の整数配列を作成する
        /// </summary>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <param name="length">配列の要素数</param>
        /// <returns></returns>
        protected IEnumerable<int> UniqueRandomArray(int min, int max, int length)
        {
            // Fills in max − min + 1 consecutive values; for example, 0…4 gives {0, 1, 2, 3, 4}.
            // The ranges used above produce 200001 and 100001 entries.
            var array = new int[max - min + 1];
            // 配列の定義
            int value = min;
            for (int i = 0; i < array.Length; i++)
            {
                // minからmaxまで1ずつ増やして入れる
                array[i] = value++;
            }
            // ランダム整数の作成
            var rand = new System.Random();
            // A partial Fisher–Yates shuffle: each of the first length positions swaps with a
            // random position at or after it, so the values taken are distinct.
            for (int i = 0; i < length; i++)
            {
                // i番目からlength-1の間のどこかの数
                var num = rand.Next(i, array.Length);
                // iとnumを入れ替え
                Swap(ref array[i], ref array[num]);
            }
            // Only the shuffled prefix is returned, with length values.
            return array.Take(length);
        }

        /// <summary>
        /// コマンドレスポンスBCC文字コード作成
        /// </summary>
        /// <param name="comData"></param>
        /// <returns></returns>
        private byte[] CreateBCC(byte[] comData)
        {
            byte[] bcc = new byte[2];
            byte[] data = { 0x00 };

            for (int i = 0; i < comData.Length; i++)
            {
                // The XOR runs over every byte: 0x31 ^ 0x32 gives 0x03.
                data[0] = (Byte)(data[0] ^ comData[i]);
            }

            // ToString of one byte yields two uppercase hex characters, so 0x03 becomes "03" and
            // 0x7A becomes "7A". Their ASCII codes become the two BCC bytes.
            char[] chars = BitConverter.ToString(data).ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                bcc[i] = (Byte)chars[i];
            }

            return bcc;
        }

        /// <summary>
        /// シャッフルのためのSwap.
        /// </summary>
        /// <param name="m"></param>
        /// <param name="n"></param>
        private void Swap(ref int m, ref int n)
        {
            var temp = m;
            m = n;
            n = temp;
        }
        #endregion
    }
}
