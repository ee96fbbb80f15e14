/*
 * Reads the warning state starting at register 12 and exposes it as a WarnStatus. There is no
 * write form.
 */
using System;
using System.Linq;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 警告状態
    /// </summary>
    public class ComWarnStatus : CommandBase
    {
        public ComWarnStatus()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 12;
            RegisterCount = 2;
        }

        public WarnStatus WarnState
        { get; private set; }

        public override bool SetData(byte[] data)
        {
            // Two registers are requested, but only the first is decoded: data[3] and data[4],
            // high byte first. data[5] and data[6] are not read.
            byte[] tmp = new byte[2];
            tmp[0] = data[3];
            tmp[1] = data[4];

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(tmp); // リトルエンディアンをビッグエンディアンに変換
            }
            WarnState = (WarnStatus)BitConverter.ToInt16(tmp, 0);
            return true;
        }
        public override byte[] GetData()
        {
            return CreateCommandBuffer();
        }

        public override void DummyResponse(string serialNo)
        {
            if(CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // The simulated state comes from GetHLG2WarnIOTState for the serial number and is
                // cast to WarnStatus without validation.
                WarnState = (WarnStatus)Solriro.Drivers.ComObject.Instance.GetHLG2WarnIOTState(serialNo);
            }
        }
    }
}
