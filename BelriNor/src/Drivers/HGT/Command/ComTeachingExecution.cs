/*
 * Triggers teaching for one of three points by writing a single register chosen in the
 * constructor: 1172 for Point1, 1174 for Point2 and 1176 for Point3. The write always uses
 * PresetSingleRegister, and its text frame carries "0000". The binary data section and reply
 * parsing defer to the base class, and DummyResponse does nothing.
 */
using System;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// ティーチング実行コマンド(WD)
    /// </summary>
    [Serializable]
    public class ComTeachingExecution : CommandBase
    {
        public ComTeachingExecution(TeachingModes teachingMode)
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            // Any other mode throws from the constructor, so each instance targets exactly one
            // register.
            switch (teachingMode)
            {
                case TeachingModes.Point1:
                    FirstWordNo = 1172;
                    LastWordNo = 1172;
                    StartAddres = 1172;
                    break;
                case TeachingModes.Point2:
                    FirstWordNo = 1174;
                    LastWordNo = 1174;
                    StartAddres = 1174;
                    break;
                case TeachingModes.Point3:
                    FirstWordNo = 1176;
                    LastWordNo = 1176;
                    StartAddres = 1176;
                    break;
                default:
                    throw new Exception("Invalid TeachingMode");
            }

            RegisterCount = 1;
        }

        protected override FunctionCodeTypes CodeType
        {
            get { return FunctionCodeTypes.PresetSingleRegister; }
        }

        public override byte[] GetDataSection()
        {
            return base.GetDataSection();
        }

        public override bool SetDataSection(byte[] data)
        {
            return base.SetDataSection(data);
        }

        public override byte[] GetData()
        {
            byte[] dataBytes;

            // Four data characters follow index 17, all '0', the text form of a zero word.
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
