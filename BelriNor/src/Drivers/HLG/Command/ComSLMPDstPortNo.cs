/*
 * Reads or writes the destination port number, an unsigned 16-bit value in register 1611. The
 * parameterless constructor makes a read and the port constructor makes a single-register write.
 * SetData decodes the reply and GetData encodes the port. DummyResponse simulates the device with
 * a static dictionary, keyed by serial number, that every instance shares.
 */
using System;
using System.Collections.Generic;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComSLMPDstPortNo : CommandBase
    {
        private static Dictionary<string, ushort> mockPortNo = new Dictionary<string, ushort>();

        public ComSLMPDstPortNo()
        {
            StartAddres = 1611;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }

        public ComSLMPDstPortNo(ushort portNo)
        {
            StartAddres = 1611;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            PortNo = portNo;
        }

        public ushort PortNo { get; private set; }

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

                // The unsigned decode keeps ports above 32767 intact: bytes B0 B5 give 45237.
                PortNo = BitConverter.ToUInt16(commandResult, 0);
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                var temp = BitConverter.GetBytes(PortNo);
                if (BitConverter.IsLittleEndian)
                {
                    // High byte first, mirroring SetData: 45237 is B5 B0 in little-endian memory
                    // and is sent as B0 B5.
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
                // The first simulated read for a serial number seeds 45237; later simulated writes
                // overwrite the entry and later reads return it.
                if (!mockPortNo.ContainsKey(serialNo))
                {
                    mockPortNo.Add(serialNo, 45237);
                }
                PortNo = mockPortNo[serialNo];
            }
            else
            {
                if (!mockPortNo.ContainsKey(serialNo))
                {
                    mockPortNo.Add(serialNo, PortNo);
                }
                else
                {
                    mockPortNo[serialNo] = PortNo;
                }
            }
        }
    }
}
