/*
 * Reads or writes the teaching tolerance, a signed 32-bit value in the two registers from 1691. It
 * uses the same low-word-first, high-byte-first layout as the span command. Unlike the
 * dictionary-backed commands, DummyResponse keeps no state in this class and passes the value to
 * and from ComObject.Instance.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// ティーチング許容設定
    /// </summary>
    public class ComTeachingTolerance : CommandBase
    {
        public ComTeachingTolerance()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 1691;
            RegisterCount = 2;
        }

        public ComTeachingTolerance(int teachingTolerance)
        {
            CodeType = FunctionCodeTypes.ForceMultipleRegisters;
            StartAddres = 1691;
            RegisterCount = 2;
            TeachingTolerance = teachingTolerance;
        }

        public int TeachingTolerance
        { get; private set; }

        public override bool SetData(byte[] data)
        {
            if(CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] tmp = new byte[4];

                // On the little-endian path, data[4] and data[3] form the low word and data[6] and
                // data[5] the high word. A tolerance of 70000 (0x00011170) arrives as 0x11, 0x70,
                // 0x00, 0x01 and becomes tmp = {0x70, 0x11, 0x01, 0x00}.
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
                TeachingTolerance = BitConverter.ToInt32(tmp, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            byte[] sendbuffer = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.ForceMultipleRegisters)
            {
                byte[] tmp = BitConverter.GetBytes(TeachingTolerance);

                // Each byte pair of the host's least-significant-first bytes is swapped, so 70000
                // leaves as 0x11, 0x70, 0x00, 0x01. This matches what SetData reads.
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
            // Simulated reads and writes go through GetHLG2Allowance and SetHLG2Allowance for the
            // serial number, so the stored tolerance lives in ComObject.Instance rather than in
            // this command.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                TeachingTolerance = Solriro.Drivers.ComObject.Instance.GetHLG2Allowance(serialNo);
            }
            else
            {
                Solriro.Drivers.ComObject.Instance.SetHLG2Allowance(serialNo, TeachingTolerance);
            }
        }
    }
}
