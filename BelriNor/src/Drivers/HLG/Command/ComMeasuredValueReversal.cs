/*
 * Reads or writes the reversal flag in register 123 as a boolean carried in one 16-bit register.
 * The parameterless constructor builds a read and the bool constructor builds a single-register
 * write. SetData decodes a reply and GetData encodes the flag. DummyResponse simulates the device
 * with a static per-serial-number dictionary that all instances share.
 */
using System;
using System.Collections.Generic;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComMeasuredValueReversal : CommandBase
    {
        /// <summary>
        /// Holds the simulated flag for each serial number; an entry is created on first use and is
        /// never removed.
        /// </summary>
        private static Dictionary<string, bool> mockMeasuredValueReversal = new Dictionary<string, bool>();
        public ComMeasuredValueReversal()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 123;
            RegisterCount = 1;
        }

        public ComMeasuredValueReversal(bool measuredValueReversal)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 123;
            RegisterCount = 1;
            MeasuredValueReversal = measuredValueReversal;
        }

        public bool MeasuredValueReversal { get; private set; }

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
                // Any nonzero register value counts as true, so both 0x0100 and 0x0001 give true.
                MeasuredValueReversal = BitConverter.ToUInt16(commandResult,0) == 0 ? false : true;
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // GetBytes of a bool yields a single byte, 1 or 0.
                var temp = BitConverter.GetBytes(MeasuredValueReversal);
                if (BitConverter.IsLittleEndian)
                {
                    // On a little-endian host the flag goes into the register's low byte, so true
                    // is sent as 1 in that byte; the high byte is left as CreateCommandBuffer made
                    // it.
                    result[ParameterIndex + 1] = temp[0];
                }
                else
                {
                    result[ParameterIndex] = temp[0];
                }
            }

            return result;
        }

        public override void DummyResponse(string serialNo)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                if (!mockMeasuredValueReversal.ContainsKey(serialNo))
                {
                    mockMeasuredValueReversal.Add(serialNo, false);
                }
                MeasuredValueReversal = mockMeasuredValueReversal[serialNo];
            }
            else
            {
                if (!mockMeasuredValueReversal.ContainsKey(serialNo))
                {
                    mockMeasuredValueReversal.Add(serialNo, MeasuredValueReversal);
                }
                else
                {
                    mockMeasuredValueReversal[serialNo] = MeasuredValueReversal;
                }
            }
        }
    }
}
