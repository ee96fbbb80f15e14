/*
 * Reads or writes the shutter value, a signed 16-bit value in register 151. The parameterless
 * constructor makes a read and the value constructor makes a single-register write. SetData
 * decodes the reply and GetData encodes the value. DummyResponse simulates the device with a
 * static dictionary, keyed by serial number, that every instance shares.
 */
using System;
using System.Collections.Generic;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComShutterValue : CommandBase
    {
        /// <summary>
        /// Simulated shutter values per serial number, shared across instances.
        /// </summary>
        private static Dictionary<string, ShutterValueTypes> mockShutterValue = new Dictionary<string, ShutterValueTypes>();

        public ComShutterValue()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 151;
            RegisterCount = 1;
        }

        public ComShutterValue(ShutterValueTypes shutterValue)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 151;
            RegisterCount = 1;
            ShutterValue = shutterValue;
        }

        public ShutterValueTypes ShutterValue { get; private set; }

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

                // Signed decode to match the short cast in GetData, so 0xFFFF becomes -1 before
                // the enum cast.
                ShutterValue = (ShutterValueTypes)BitConverter.ToInt16(commandResult, 0);
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                var temp = BitConverter.GetBytes((short)ShutterValue);
                if (BitConverter.IsLittleEndian)
                {
                    // High byte first, so a value of 3 is sent as 00 03.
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
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // A first simulated read stores Auto for the serial number; simulated writes add
                // or replace the entry, and later reads return it.
                if (!mockShutterValue.ContainsKey(serialNo))
                {
                    mockShutterValue.Add(serialNo, ShutterValueTypes.Auto);
                }

                ShutterValue = mockShutterValue[serialNo];
            }
            else
            {
                if (!mockShutterValue.ContainsKey(serialNo))
                {
                    mockShutterValue.Add(serialNo, ShutterValue);
                }
                else
                {
                    mockShutterValue[serialNo] = ShutterValue;
                }
            }
        }
    }
}
