/*
 * Reads or writes the write-data selection, an unsigned 16-bit value in register 1603. The
 * parameterless constructor makes a read and the selection constructor makes a single-register
 * write. SetData decodes the reply and GetData encodes the selection. DummyResponse simulates the
 * device with a static per-serial-number dictionary, so simulated reads return what simulated
 * writes stored.
 */
using System.Collections.Generic;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComSLMPWriteDataSelection : CommandBase
    {
        /// <summary>
        /// Static store of simulated selections keyed by serial number; every instance reads and
        /// writes the same entries.
        /// </summary>
        private static Dictionary<string, SLMPWriteDataSelection> mockWriteDataSelection = new Dictionary<string, SLMPWriteDataSelection>();

        public ComSLMPWriteDataSelection()
        {
            StartAddres = 1603;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }

        public ComSLMPWriteDataSelection(SLMPWriteDataSelection writeDataSelection)
        {
            StartAddres = 1603;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            WriteDataSelection = writeDataSelection;
        }

        public SLMPWriteDataSelection WriteDataSelection { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                var commandResult = new byte[2];
                commandResult[0] = data[3];
                commandResult[1] = data[4];
                if (System.BitConverter.IsLittleEndian)
                {
                    System.Array.Reverse(commandResult);
                }

                // Bytes 3 and 4 form the register high byte first; reversing them on a
                // little-endian host lets ToUInt16 return 1 for bytes 00 01.
                WriteDataSelection = (SLMPWriteDataSelection)System.BitConverter.ToUInt16(commandResult, 0);
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                var temp = System.BitConverter.GetBytes((ushort)WriteDataSelection);
                if (System.BitConverter.IsLittleEndian)
                {
                    // Sent high byte first, mirroring SetData.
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
                if (!mockWriteDataSelection.ContainsKey(serialNo))
                {
                    // The constant zero converts to the enum without a cast, so a first simulated
                    // read reports the member whose value is 0, or the bare value 0 if no member
                    // has that value.
                    mockWriteDataSelection.Add(serialNo, 0x00);
                }
                WriteDataSelection = mockWriteDataSelection[serialNo];
            }
            else
            {
                if (!mockWriteDataSelection.ContainsKey(serialNo))
                {
                    mockWriteDataSelection.Add(serialNo, WriteDataSelection);
                }
                else
                {
                    mockWriteDataSelection[serialNo] = WriteDataSelection;
                }
            }
        }
    }
}
