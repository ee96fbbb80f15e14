/*
 * Reads or writes the offset value as a signed 32-bit number spread over two registers from
 * address 117. The parameterless constructor makes a read and the int constructor makes a
 * multiple-register write. SetData decodes a reply and GetData encodes the value. DummyResponse
 * exchanges the value with ComObject.Instance by serial number.
 */
using System;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComOffSetValue : CommandBase
    {
        public ComOffSetValue()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 117;
            RegisterCount = 2;
        }

        public ComOffSetValue(int offSetValue)
        {
            CodeType = FunctionCodeTypes.ForceMultipleRegisters;
            StartAddres = 117;
            RegisterCount = 2;
            OffSetValue = offSetValue;
        }

        public int OffSetValue { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                var commandResult = new byte[4];

                if (BitConverter.IsLittleEndian)
                {
                    // On a little-endian host the first register (bytes 3 and 4) becomes the low
                    // word and the second register (bytes 5 and 6) the high word, each register
                    // high byte first.
                    commandResult[0] = data[4];
                    commandResult[1] = data[3];
                    commandResult[2] = data[6];
                    commandResult[3] = data[5];
                }
                else
                {
                    commandResult[0] = data[3];
                    commandResult[1] = data[4];
                    commandResult[2] = data[5];
                    commandResult[3] = data[6];
                }

                OffSetValue = BitConverter.ToInt32(commandResult, 0);
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.ForceMultipleRegisters)
            {
                var temp = BitConverter.GetBytes(OffSetValue);
                if (BitConverter.IsLittleEndian)
                {
                    // Mirrors the read order: -2 is FE FF FF FF in memory and goes out as FF FE FF
                    // FF, so the first register is 0xFFFE and the second is 0xFFFF.
                    result[ParameterIndex + 0] = temp[1];
                    result[ParameterIndex + 1] = temp[0];
                    result[ParameterIndex + 2] = temp[3];
                    result[ParameterIndex + 3] = temp[2];
                }
                else
                {
                    result[ParameterIndex + 0] = temp[0];
                    result[ParameterIndex + 1] = temp[1];
                    result[ParameterIndex + 2] = temp[2];
                    result[ParameterIndex + 3] = temp[3];
                }
            }

            return result;
        }

        public override void DummyResponse(string serialNo)
        {
            // A read takes the offset held by ComObject; a write stores this command's offset
            // there for later simulated reads.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                OffSetValue = ComObject.Instance.GetHLG2OffSetValue(serialNo);
            }
            else
            {
                ComObject.Instance.SetHLG2OffSetValue(serialNo, OffSetValue);
            }

        }
    }
}
