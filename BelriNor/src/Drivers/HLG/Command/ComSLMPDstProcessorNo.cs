/*
 * Reads or writes the destination processor number, an unsigned 16-bit value in register 1613. The
 * parameterless constructor makes a read and the processor constructor makes a single-register
 * write. SetData decodes the reply and GetData encodes the value high byte first. DummyResponse
 * simulates the device with a static dictionary keyed by serial number.
 */
using System.Collections.Generic;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComSLMPDstProcessorNo : CommandBase
    {
        /// <summary>
        /// Keyed by serial number and shared by all instances, so simulated reads see earlier
        /// simulated writes for the same serial number.
        /// </summary>
        private static Dictionary<string, SLMPDstProcessorNoTypes> mockProcessorNo = new Dictionary<string, SLMPDstProcessorNoTypes>();

        public ComSLMPDstProcessorNo()
        {
            StartAddres = 1613;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }

        public ComSLMPDstProcessorNo(SLMPDstProcessorNoTypes processorNo)
        {
            StartAddres = 1613;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            ProcessorNo = processorNo;
        }

        public SLMPDstProcessorNoTypes ProcessorNo { get; private set; }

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

                // Decoded unsigned to match the ushort cast in GetData; a value with no named
                // member still casts to the enum unchanged.
                ProcessorNo = (SLMPDstProcessorNoTypes)System.BitConverter.ToUInt16(commandResult, 0);
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                var temp = System.BitConverter.GetBytes((ushort)ProcessorNo);
                if (System.BitConverter.IsLittleEndian)
                {
                    // High byte first, so a value of 1 is sent as 00 01.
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
                // The first simulated read seeds DefaultProcessor; simulated writes add or
                // overwrite the entry.
                if (!mockProcessorNo.ContainsKey(serialNo))
                {
                    mockProcessorNo.Add(serialNo, SLMPDstProcessorNoTypes.DefaultProcessor);
                }
                ProcessorNo = mockProcessorNo[serialNo];
            }
            else
            {
                if (!mockProcessorNo.ContainsKey(serialNo))
                {
                    mockProcessorNo.Add(serialNo, ProcessorNo);
                }
                else
                {
                    mockProcessorNo[serialNo] = ProcessorNo;
                }
            }
        }
    }
}
