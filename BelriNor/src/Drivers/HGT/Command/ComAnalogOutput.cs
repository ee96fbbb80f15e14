/*
 * Reads or writes register 1180, the analog output setting, held as an AnalogOutputTypes value. WD
 * carries the enum's number, and RD casts the replied number back to the enum without checking
 * that it is a defined member. GetDataSection and SetDataSection handle the big-endian register
 * bytes for Modbus. GetData and SetData handle the ASCII frame, where only one byte of the value
 * travels. DummyResponse sets Voltage.
 */
using System;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>アナログ出力登録コマンド</summary>
    [Serializable]
    public class ComAnalogOutput : CommandBase
    {
        public ComAnalogOutput()
            : base()
        {
            Header = CommandBase.HeaderTypes.Normal;
            CommandDataCode = CommandBase.DataCodeTypes.Data;
            // A single register, 1180, serves as first, last and start address.
            FirstWordNo = 1180;
            LastWordNo = 1180;
            StartAddres = 1180;
            RegisterCount = 1;
        }

        /// <summary>アナログ出力　１Ｖ～５Ｖ</summary>
        public AnalogOutputTypes AnalogOutput { get; set; }

        /// <summary>コマンドフォーマットの拡張部分に使われるModbusファンクションを返します</summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                if (Code == CommandCodeTypes.WD)
                {
                    return FunctionCodeTypes.PresetSingleRegister;
                }
                else
                {
                    return FunctionCodeTypes.ReadHoldingRegister;
                }
            }
        }

        /// <summary>
        /// コマンドフォーマットのデータ部分をバイト配列で返します。
        /// </summary>
        /// <returns>変換に失敗した場合はnullが返ります</returns>
        public override byte[] GetDataSection()
        {
            byte[] result = new byte[this.DataSectionSize];
            if (Code == CommandCodeTypes.WD)
            {
                // Casting to short keeps two bytes, and the swap puts the high byte first, so 2 is
                // sent as {0x00, 0x02}.
                byte[] byteArray = BitConverter.GetBytes((short)this.AnalogOutput);
                result[0] = byteArray[1];//エンディアン変換
                result[1] = byteArray[0];
            }
            else
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// コマンドフォーマットのデータ部分をバイト配列から設定します
        /// </summary>
        /// <param name="data">GetDataSectionメソッドで取得したバイト配列</param>
        /// <returns>True=変換成功、False=変換失敗</returns>
        public override bool SetDataSection(byte[] data)
        {
            //通常モード以外ではResponseBytesの変換は行わない
            if (Code == CommandCodeTypes.RD)
            {
                // The reversal undoes the big-endian order so ToUInt16 sees host order. Note that
                // the reply array passed in is modified.
                if (BitConverter.IsLittleEndian) Array.Reverse(data);
                this.AnalogOutput = (AnalogOutputTypes)BitConverter.ToUInt16(data, 0);
            }

            return true;
        }

        /// <summary>
        /// コマンド全体のバイト配列
        /// </summary>
        public override byte[] GetData()
        {
            byte[] data;

            if (Code == CommandCodeTypes.WD)
            {
                data = CreateCommandBuffer(4);
                // "02-00" supplies "02" for positions 17–18. The high byte is not written, and
                // 19–20 are '0'.
                var hexChars = BitConverter.ToString(BitConverter.GetBytes((short)this.AnalogOutput)).ToCharArray();
                data[17] = (byte)hexChars[0];
                data[18] = (byte)hexChars[1];
                data[19] = (byte)0x30;
                data[20] = (byte)0x30;
            }
            else
            {
                data = CreateCommandBuffer(0);
            }

            WriteFotter(ref data);

            return data;
        }

        /// <summary>
        /// バイト配列から値を設定します。
        /// </summary>
        public override bool SetData(byte[] data)
        {
            if (!base.SetData(data)) { return false; }

            //通常モード以外ではResponseBytesの変換は行わない
            if (Code == CommandCodeTypes.RD)
            {
                // The value byte is rebuilt from the hex characters at offsets 6 and 7, so "02"
                // gives 2, which is then cast straight to the enum.
                int index = 6;
                //文字コードは.NETのEncoding.ASCIIの結果をbyte配列に詰めただけのものなので１byteずつ16進数を抽出する
                int lowByte = Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, index, 1), 16);
                lowByte = lowByte << 4;
                index++;
                lowByte = lowByte | Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, index, 1), 16);
                this.AnalogOutput = (AnalogOutputTypes)lowByte;
            }

            return true;
        }

        /// <summary>
        /// Sets Voltage without any exchange.
        /// </summary>
        public override void DummyResponse()
        {
            AnalogOutput = AnalogOutputTypes.Voltage;
        }
    }
}
