/*
 * Builds a write-only command aimed at register 55 that carries no parameter value of its own. A
 * reply carries nothing to decode, and DummyResponse sets ComObject's reset flag for the serial
 * number to false.
 */
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComMeasuredValueReset : CommandBase
    {
        public ComMeasuredValueReset()
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 55;
            RegisterCount = 1;
        }

        public override bool SetData(byte[] data)
        {
            return true;
        }

        public override byte[] GetData()
        {
            return CreateCommandBuffer();
        }

        public override void DummyResponse(string serialNo)
        {
            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                ComObject.Instance.SetHLG2MeasuredValueReset(serialNo, false);
            }
        }
    }
}
