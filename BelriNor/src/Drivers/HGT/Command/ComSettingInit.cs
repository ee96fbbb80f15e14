/*
 * Writes zero to holding register 1012, and the function code is always PresetSingleRegister
 * whatever Code holds. GetDataSection returns the zero word only when Code is WD and null
 * otherwise. GetData always builds the text frame with "0000" as the data. A reply carries no
 * value to keep, so SetData only forwards the base check and DummyResponse does nothing.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 設定初期化コマンド(WD)
    /// </summary>
    [Serializable]
    public class ComSettingInit : CommandBase
    {
        public ComSettingInit()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            FirstWordNo = 1012;
            LastWordNo = 1012;

            StartAddres = 1012;
            RegisterCount = 1;
        }

        protected override FunctionCodeTypes CodeType
        {
            get { return FunctionCodeTypes.PresetSingleRegister; }
        }

        public override byte[] GetDataSection()
        {
            byte[] data_ = new byte[DataSectionSize];

            if (Code == CommandCodeTypes.WD)
            {
                // A zero short gives two zero bytes in either byte order, so no swap is needed.
                short val = 0;
                byte[] d = BitConverter.GetBytes(val);
                data_[0] = d[0];
                data_[1] = d[1];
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

            // Four data characters follow index 17; here all of them are '0', the text form of the
            // zero word.
            dataBytes = CreateCommandBuffer(4);
            // データコード
            dataBytes[17] = 0x30;
            dataBytes[18] = 0x30;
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
