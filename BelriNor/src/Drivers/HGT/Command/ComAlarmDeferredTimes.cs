/*
 * Reads or writes the single register 1144, the delay before a value is judged abnormal,
 * documented as 0 to 2000. Code selects the direction: WD sends AlarmDeferredTimes, and RD fills
 * it from the reply. The Modbus path uses GetDataSection and SetDataSection with big-endian
 * register bytes. The ASCII path uses GetData and SetData with four hex characters, low byte
 * first. DummyResponse sets a fixed 1000 without any communication.
 */
using System;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>各数値異常判定遅延時間設定コマンド</summary>
    [Serializable]
    public class ComAlarmDeferredTimes : CommandBase
    {
        public ComAlarmDeferredTimes()
            : base()
        {
            Header = CommandBase.HeaderTypes.Normal;
            CommandDataCode = CommandBase.DataCodeTypes.Data;
            // All three word settings point at 1144 with a count of one, so a frame covers only
            // this register.
            FirstWordNo = 1144;
            LastWordNo = 1144;
            StartAddres = 1144;
            RegisterCount = 1;
        }

        /// <summary>各数値異常判定遅延時間０～２０００</summary>
        public int AlarmDeferredTimes { get; set; }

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
                // For 1000 (0x03E8) on a little-endian host the result is {0x03, 0xE8}, high byte
                // first. Bits above 0xFFFF are cut off.
                byte[] byteArray = BitConverter.GetBytes(this.AlarmDeferredTimes);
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
                // The in-place reversal turns the received {0x03, 0xE8} into {0xE8, 0x03}, which
                // ToUInt16 reads as 1000 on a little-endian host.
                if (BitConverter.IsLittleEndian) Array.Reverse(data);
                this.AlarmDeferredTimes = BitConverter.ToUInt16(data, 0);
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
                // Unlike the one-byte commands, this uses both pairs of "E8-03-00-00": positions
                // 17–18 get "E8" and 19–20 get "03", because hexChars[2] is the dash.
                var hexChars = BitConverter.ToString(BitConverter.GetBytes(this.AlarmDeferredTimes)).ToCharArray();
                data[17] = (byte)hexChars[0];
                data[18] = (byte)hexChars[1];
                data[19] = (byte)hexChars[3];
                data[20] = (byte)hexChars[4];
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
                // Characters 6–7 are the low byte and 8–9 the high byte, mirroring GetData, so
                // "E803" yields 0xE8 | 0x03 << 8 = 1000.
                int index = 6;
                //文字コードは.NETのEncoding.ASCIIの結果をbyte配列に詰めただけのものなので１byteずつ16進数を抽出する
                int lowByte = Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, index, 1), 16);
                lowByte = lowByte << 4;
                index++;
                lowByte = lowByte | Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, index, 1), 16);
                index++;

                int highByte = Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, index, 1), 16);
                highByte = highByte << 4;
                index++;
                highByte = highByte | Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, index, 1), 16);

                AlarmDeferredTimes = highByte << 8 | lowByte;
            }

            return true;
        }

        /// <summary>
        /// Only sets the property to 1000; no bytes are read or written.
        /// </summary>
        public override void DummyResponse()
        {
            AlarmDeferredTimes = 1000;
        }
    }
}
