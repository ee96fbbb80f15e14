/*
 * Reads or writes the span, a signed 32-bit value spread over the two registers from 115. Both
 * directions use the same layout: the first register holds the low 16 bits and the second the high
 * 16 bits, each high byte first. DummyResponse keeps a simulated span per serial number in a
 * static dictionary, starting at 10000.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// スパン
    /// </summary>
    public class ComSpan : CommandBase
    {
        public ComSpan()
        {
            StartAddres = 115;
            RegisterCount = 2;
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }

        public ComSpan(int span)
        {
            StartAddres = 115;
            RegisterCount = 2;
            CodeType = FunctionCodeTypes.ForceMultipleRegisters;
            Span = span;
        }

        public int Span
        { get; private set; }

        public override bool SetData(byte[] data)
        {
            if(CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] tmp = new byte[4];

                // On a little-endian host tmp is built least significant byte first: data[4] and
                // data[3] form the low word, and data[6] and data[5] the high word. A span of
                // 10000 (0x00002710) arrives as 0x27, 0x10, 0x00, 0x00 and becomes tmp = {0x10,
                // 0x27, 0x00, 0x00}.
                if (BitConverter.IsLittleEndian)
                {
                    tmp[0] = data[4];
                    tmp[1] = data[3];
                    tmp[2] = data[6];
                    tmp[3] = data[5];
                }
                else
                {
                    tmp[0] = data[3];
                    tmp[1] = data[4];
                    tmp[2] = data[5];
                    tmp[3] = data[6];
                }
                Span = BitConverter.ToInt32(tmp, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            byte[] sendbuffer = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.ForceMultipleRegisters)
            {
                byte[] tmp = BitConverter.GetBytes(Span);

                // GetBytes(int) is least significant byte first on this path, so swapping within
                // each pair rebuilds the reply layout. 10000 is sent as 0x27, 0x10, 0x00, 0x00,
                // and -1 as four 0xFF bytes.
                if (BitConverter.IsLittleEndian)
                {
                    sendbuffer[ParameterIndex] = tmp[1];
                    sendbuffer[ParameterIndex + 1] = tmp[0];
                    sendbuffer[ParameterIndex + 2] = tmp[3];
                    sendbuffer[ParameterIndex + 3] = tmp[2];
                }
                else
                {
                    sendbuffer[ParameterIndex] = tmp[0];
                    sendbuffer[ParameterIndex + 1] = tmp[1];
                    sendbuffer[ParameterIndex + 2] = tmp[2];
                    sendbuffer[ParameterIndex + 3] = tmp[3];
                }
            }
            return sendbuffer;
        }

        public override void DummyResponse(string serialNo)
        {
            // Reads seed 10000 for a new serial number. Writes store Span unchanged, so a later
            // simulated read returns exactly the written value.
            if(CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                if (false == mockSpan.ContainsKey(serialNo)) mockSpan.Add(serialNo, 10000);

                Span = mockSpan[serialNo];
            }
            else
            {
                if (false == mockSpan.ContainsKey(serialNo)) mockSpan.Add(serialNo, Span);
                else mockSpan[serialNo] = Span;
            }
        }
        static Dictionary<string, int> mockSpan = new Dictionary<string, int>();
    }
}
