/*
 * Reads or writes the single register 1000, which holds a target controller number, in two wire
 * formats. For Modbus RTU, GetDataSection supplies the big-endian register bytes for a write and
 * SetDataSection parses a read reply. For the ASCII protocol, GetData builds the whole frame and
 * SetData parses the reply once the base class accepts it. Code picks the direction: WD writes
 * ControllerNo, and RD fills it from the reply; only the RD branches change ControllerNo.
 */
using System;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>コントローラー単体指定</summary>
    [Serializable]
    public class ComAccessTargetUnit : CommandBase
    {
        public ComAccessTargetUnit()
            : base()
        {
            // First, last and start word are all 1000 with a count of one, so every frame
            // addresses exactly this register.
            Header = CommandBase.HeaderTypes.Normal;
            CommandDataCode = CommandBase.DataCodeTypes.Data;
            FirstWordNo = 1000;
            LastWordNo = 1000;
            StartAddres = 1000;
            RegisterCount = 1;
        }

        /// <summary>対象のコントローラー番号１～２１（現仕様では０パディングされた数値２桁）</summary>
        public int ControllerNo { get; set; }

        /// <summary>コマンドフォーマットの拡張部分に使われるModbusファンクションを返します</summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // WD maps to Modbus function 06 (preset single register), and any other code is
                // sent as a read with function 03.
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
            // On a little-endian host byteArray[0] is the low byte, so ControllerNo 12 (0x000C)
            // becomes {0x00, 0x0C} and the upper two bytes of the int are dropped. Reads send no
            // data section, so they return null.
            if (Code == CommandCodeTypes.WD)
            {
                byte[] byteArray = BitConverter.GetBytes(this.ControllerNo);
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
            if (Code == CommandCodeTypes.RD)
            {
                // Array.Reverse changes the caller's array in place, turning the big-endian {0x00,
                // 0x0C} into host order so that ToUInt16 reads 12.
                if (BitConverter.IsLittleEndian) Array.Reverse(data);
                this.ControllerNo = (int)BitConverter.ToUInt16(data, 0);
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
                // BitConverter.ToString gives hex pairs such as "0C-00-00-00" for 12, so
                // characters 0 and 1 are the low byte's digits. Positions 19 and 20 are filled
                // with '0' (0x30).
                var hexChars = BitConverter.ToString(BitConverter.GetBytes((uint)this.ControllerNo)).ToCharArray();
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
            if (Code == CommandCodeTypes.RD)
            {
                // The value's two hex characters start at offset 6 of the reply, so "0C" gives 0
                // << 4 | 12 = 12. A character that is not hex makes Convert.ToByte throw.
                int index = 6;
                int lowByte = Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, index, 1), 16);
                lowByte = lowByte << 4;
                index++;
                lowByte = lowByte | Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, index, 1), 16);
                ControllerNo = lowByte;
            }

            return true;
        }
    }
}
