/*
 * Reads or writes the teaching mode, one register at 1690 holding an HLGTeachingModes value.
 * SetData decodes a read reply, GetData encodes a write, and DummyResponse simulates the device
 * through a static dictionary keyed by serial number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// ティーチングモード設定
    /// </summary>
    public class ComTeaching : CommandBase
    {
        public ComTeaching()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 1690;
            RegisterCount = 1;
        }

        public ComTeaching(HLGTeachingModes teachingMode)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 1690;
            RegisterCount = 1;
            TeachingMode = teachingMode;
        }

        public HLGTeachingModes TeachingMode
        { get; private set; }

        public override bool SetData(byte[] data)
        {
            if(CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] tmp = new byte[2];
                tmp[0] = data[3];
                tmp[1] = data[4];

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(tmp); // リトルエンディアンをビッグエンディアンに変換
                }
                // The register is read as a signed 16-bit number and cast to the enum without
                // validation. A value with no named member is kept as a bare number, and registers
                // above 0x7FFF become negative.
                TeachingMode = (HLGTeachingModes)BitConverter.ToInt16(tmp, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            byte[] sendbuffer = CreateCommandBuffer();

            if(CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // The mode is written as unsigned 16 bits, high byte first, which is the reverse
                // of the SetData decoding. An enum value outside 0..65535 loses its upper bits.
                byte[] tmp = BitConverter.GetBytes((ushort)TeachingMode);
                if (BitConverter.IsLittleEndian)
                {
                    sendbuffer[ParameterIndex] = tmp[1];
                    sendbuffer[ParameterIndex + 1] = tmp[0];
                }
                else
                {
                    sendbuffer[ParameterIndex] = tmp[0];
                    sendbuffer[ParameterIndex + 1] = tmp[1];
                }
            }
            return sendbuffer;
        }

        public override void DummyResponse(string serialNo)
        {
            // A serial number read before any write reports Point1. A write stores the mode, so
            // later simulated reads return it.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // mockTeaching初期値
                if (false == mockTeaching.ContainsKey(serialNo)) mockTeaching.Add(serialNo, HLGTeachingModes.Point1);

                TeachingMode = mockTeaching[serialNo];
            }
            else
            {
                if (false == mockTeaching.ContainsKey(serialNo)) mockTeaching.Add(serialNo, TeachingMode);
                else mockTeaching[serialNo] = TeachingMode;
            }
        }
        /// <summary>
        /// Because the dictionary is static, the simulated mode for a serial number is shared by
        /// every ComTeaching instance.
        /// </summary>
        static Dictionary<string, HLGTeachingModes> mockTeaching = new Dictionary<string, HLGTeachingModes>();        
    }
}
