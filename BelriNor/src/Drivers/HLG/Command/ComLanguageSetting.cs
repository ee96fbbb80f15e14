/*
 * Reads or writes the language register at address 70 as one 16-bit value. The parameterless
 * constructor builds a read, and the constructor taking a mode builds a single-register write.
 * SetData decodes a read reply into Mode, and GetData fills the outgoing buffer for a write.
 * DummyResponse stands in for the device by keeping a value per serial number in a static
 * dictionary.
 */
using System;
using System.Collections.Generic;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComLanguageSetting : CommandBase
    {
        /// <summary>
        /// Shared by all instances and keyed by serial number, so a simulated write on one command
        /// object is seen by later simulated reads for the same serial number.
        /// </summary>
        private static Dictionary<string, LanguageModes> mockLanguageSetting = new Dictionary<string, LanguageModes>();

        public ComLanguageSetting()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 70;
            RegisterCount = 1;
        }

        public ComLanguageSetting(LanguageModes mode)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 70;
            RegisterCount = 1;
            Mode = mode;
        }

        public LanguageModes Mode { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // The register's two bytes sit at indices 3 and 4, high byte first; reversing them
                // on a little-endian host lets ToUInt16 turn bytes 00 01 into 1.
                var commandResult = new byte[2];
                commandResult[0] = data[3];
                commandResult[1] = data[4];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(commandResult);
                }

                Mode = (LanguageModes)BitConverter.ToUInt16(commandResult, 0);
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                var temp = BitConverter.GetBytes((ushort)Mode);
                if (BitConverter.IsLittleEndian)
                {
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
            // A read with no stored value first records English, so the first simulated read
            // returns English and later reads return whatever the last simulated write stored.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                if (!mockLanguageSetting.ContainsKey(serialNo))
                {
                    mockLanguageSetting.Add(serialNo, LanguageModes.English);
                }
                Mode = mockLanguageSetting[serialNo];
            }
            else
            {
                if (!mockLanguageSetting.ContainsKey(serialNo))
                {
                    mockLanguageSetting.Add(serialNo, Mode);
                }
                else
                {
                    mockLanguageSetting[serialNo] = Mode;
                }
            }
        }
    }
}
