/*
 * Reads or writes the power mode in register 125 as a signed 16-bit value, and offers a helper
 * that turns a mode into its Description text. The parameterless constructor makes a read and the
 * mode constructor makes a single-register write. SetData decodes the reply and GetData encodes
 * the value. DummyResponse does nothing, so without a device PowerMode keeps the value it was
 * constructed with.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComPowerMode : CommandBase
    {
        public ComPowerMode()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 125;
            RegisterCount = 1;
        }

        public ComPowerMode(PowerModeTypes mode)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 125;
            RegisterCount = 1;
            PowerMode = mode;
        }

        /// <summary>
        /// Finds the enum member named by mode and returns its DescriptionAttribute text. The mode
        /// must be a named member that carries that attribute, because element 0 of both lookups is
        /// indexed without a check and throws otherwise.
        /// </summary>
        public static string GetName(PowerModeTypes mode)
        {
            var field = mode.GetType().GetMember(mode.ToString());
            var attribute = (DescriptionAttribute[])field[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
            string value = attribute[0].Description;
            return value;
        }

        public PowerModeTypes PowerMode { get; private set; }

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

                PowerMode = (PowerModeTypes)BitConverter.ToInt16(commandResult, 0);
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                if (BitConverter.IsLittleEndian)
                {
                    // High byte first: a mode value of 3 is sent as 00 03.
                    result[ParameterIndex] = BitConverter.GetBytes((short)PowerMode)[1];
                    result[ParameterIndex + 1] = BitConverter.GetBytes((short)PowerMode)[0];
                }
                else
                {
                    result[ParameterIndex] = BitConverter.GetBytes((short)PowerMode)[0];
                    result[ParameterIndex + 1] = BitConverter.GetBytes((short)PowerMode)[1];
                }
            }

            return result;
        }

        public override void DummyResponse(string serialNo)
        {
        }
    }
}
