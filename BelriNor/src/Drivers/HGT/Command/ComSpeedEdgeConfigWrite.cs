/*
 * Writes LockFlag into holding register 2912 with a single-register write. This is the same
 * low-byte bit 0 that the read command decodes as LockFlag, and every other bit of the word is
 * written as zero. GetDataSection builds the word only when Code is WD. GetData builds the text
 * frame regardless of Code. A reply has nothing to store.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 応答速度・エッジ有無設定書込みコマンド(WD)
    /// </summary>
    [Serializable]
    public class ComSpeedEdgeConfigWrite : CommandBase
    {
        public ComSpeedEdgeConfigWrite()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            FirstWordNo = 2912;
            LastWordNo = 2912;

            StartAddres = 2912;
            RegisterCount = 1;
        }

        public bool LockFlag { get; set; }

        protected override FunctionCodeTypes CodeType
        {
            get { return FunctionCodeTypes.PresetSingleRegister; }
        }

        public override byte[] GetDataSection()
        {
            byte[] data_ = new byte[DataSectionSize];

            if (Code == CommandCodeTypes.WD)
            {
                // data_[1] is the low byte of the big-endian word, so true gives 00 01 and false
                // gives 00 00.
                byte[] d = BitConverter.GetBytes(LockFlag);
                data_[1] = d[0];
            }
            else
            {
                return null;
            }

            return data_;
        }

        public override bool SetDataSection(byte[] data)
        {
            return base.SetDataSection(data);
        }

        public override byte[] GetData()
        {
            byte[] dataBytes;

            dataBytes = CreateCommandBuffer(4);
            // データコード
            dataBytes[17] = 0x30;
            // The text carries the low byte first: true gives "0100" and false gives "0000".
            dataBytes[18] = LockFlag ? (byte)0x31 : (byte)0x30;
            dataBytes[19] = 0x30;
            dataBytes[20] = 0x30;
            WriteFotter(ref dataBytes);

            return dataBytes;
        }

        public override bool SetData(byte[] data)
        {
            if (base.SetData(data) == false)
            {
                return false;
            }

            return true;
        }

        public override void DummyResponse()
        {
        }
    }
}
