/*
 * Reads or writes register 2554, the alarm selection state, held as an AlarmSelectionStates value.
 * A WD command carries the enum's numeric value, and an RD command casts the replied number back
 * to the enum without checking that it is a defined member. GetDataSection and SetDataSection
 * serve Modbus framing, and GetData and SetData serve the ASCII protocol. Only the low byte
 * reaches the ASCII frame, and only one byte is read back from it.
 */
using System;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>アラーム選択状態登録コマンド</summary>
    [Serializable]
    public class ComAlarmSelectionState : CommandBase
    {
        public ComAlarmSelectionState()
            : base()
        {
            Header = CommandBase.HeaderTypes.Normal;
            CommandDataCode = CommandBase.DataCodeTypes.Data;
            FirstWordNo = 2554;
            LastWordNo = 2554;
            StartAddres = 2554;
            RegisterCount = 1;
        }

        /// <summary>アラーム選択状態</summary>
        public AlarmSelectionStates AlarmSelectionState { get; set; }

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
                // Casting the enum to short makes GetBytes yield two bytes, which are swapped into
                // big-endian order, so a value of 1 becomes {0x00, 0x01}.
                byte[] byteArray = BitConverter.GetBytes((short)this.AlarmSelectionState);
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
                if (BitConverter.IsLittleEndian) Array.Reverse(data);
                // After the reversal, ToChar reads the same two bytes as an unsigned 16-bit
                // number, so {0x00, 0x01} gives 1, which is cast to the enum as is.
                this.AlarmSelectionState = (AlarmSelectionStates)BitConverter.ToChar(data, 0);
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
                // From "01-00" only the low byte's two characters are used. Positions 19–20 are
                // fixed '0' characters, so a value above 255 loses its high byte in this frame.
                var hexChars = BitConverter.ToString(BitConverter.GetBytes((short)this.AlarmSelectionState)).ToCharArray();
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
                // The two hex characters at offsets 6 and 7 form one byte. The casts to byte keep
                // the shift within 8 bits, so "1F" gives 0x10 | 0x0F = 31.
                int index = 6;
                //文字コードは.NETのEncoding.ASCIIの結果をbyte配列に詰めただけのものなので１byteずつ16進数を抽出する
                byte lowByte = Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, index, 1), 16);
                lowByte = (byte)(lowByte << 4);
                index++;
                lowByte = (byte)(lowByte | Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, index, 1), 16));
                AlarmSelectionState = (AlarmSelectionStates)lowByte;
            }

            return true;
        }

        /// <summary>
        /// Sets the Alarm member only; nothing is exchanged with the device.
        /// </summary>
        public override void DummyResponse()
        {
            AlarmSelectionState = AlarmSelectionStates.Alarm;
        }
    }
}
