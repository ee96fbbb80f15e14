/*
 * Sends a single write of the sampling count to register 11500. There is no read form, and SetData
 * accepts any reply without decoding it.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// サンプリング開始
    /// </summary>
    public class ComStartBuffering : CommandBase
    {
        public ComStartBuffering(int samplingCount)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 11500;
            RegisterCount = 1;
            SamplingCount = samplingCount;
        }

        public int SamplingCount
        { get; private set; }

        public override bool SetData(byte[] data)
        {
            return true;
        }
        public override byte[] GetData()
        {
            byte[] sendbuffer = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // The count is cut to 16 bits, so 65536 is sent as 0 and 70000 as 4464. tmp[1]
                // goes first, which is the high byte on a little-endian host.
                byte[] tmp = BitConverter.GetBytes((UInt16)SamplingCount);
                sendbuffer[ParameterIndex] = tmp[1];
                sendbuffer[ParameterIndex + 1] = tmp[0];
            }
            return sendbuffer;
        }

        public override void DummyResponse(string serialNo)
        {
            // Only a count of 0 has a simulated effect: it resets ComBuffState.Count to 0. Any
            // other count leaves that value unchanged.
            if (SamplingCount == 0)
            {
                // バッファ結果[11500] = 設定値( 0 = RUN , 50 =　PAUSE )
                ComBuffState.Count = 0;
            }
        }
    }
}
