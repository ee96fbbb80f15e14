/*
 * Reads or writes the measured mode in register 114 as a signed 16-bit value. The parameterless
 * constructor makes a read and the mode constructor makes a single-register write. SetData decodes
 * a read reply and GetData encodes a write. DummyResponse passes the value to or from
 * ComObject.Instance, keyed by serial number, instead of a device.
 */
using System;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComMeasuredModes : CommandBase
    {
        public ComMeasuredModes()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 114;
            RegisterCount = 1;
        }

        public ComMeasuredModes(MeasuredModes mode)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 114;
            RegisterCount = 1;
            MeasureMode = mode;
        }

        public MeasuredModes MeasureMode { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                var commandResult = new byte[2];
                commandResult[0] = data[3];
                commandResult[1] = data[4];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(commandResult);
                }

                // Decoded as signed to match the short cast in GetData, so a raw 0xFFFF becomes -1
                // before the enum cast.
                MeasureMode = (MeasuredModes)BitConverter.ToInt16(commandResult, 0);
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                var temp = BitConverter.GetBytes((short)MeasureMode);
                if (BitConverter.IsLittleEndian)
                {
                    // High byte first: a mode value of 2 goes out as 00 02.
                    result[ParameterIndex] = temp[1];
                    result[ParameterIndex + 1] = temp[0];
                }
                else
                {
                    result[ParameterIndex] = temp[0];
                    result[ParameterIndex + 1] = temp[1];
                }
            }

            return result;
        }

        public override void DummyResponse(string serialNo)
        {
            // A read fetches the stored mode from ComObject; any other code type stores this
            // command's mode there, so a later simulated read sees it.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                MeasureMode = (MeasuredModes)ComObject.Instance.GetHLG2MeasuredMode(serialNo);
            }
            else
            {
                ComObject.Instance.SetHLG2MeasuredMode(serialNo, (int)MeasureMode);
            }
        }
    }
}
