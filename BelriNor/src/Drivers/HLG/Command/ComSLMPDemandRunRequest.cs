/*
 * Writes a demand-run request value to register 1601. In simulation no register is stored; instead
 * the matching status is scheduled in ComSLMPDemandRunStatus's shared mock table, so a later
 * ComSLMPDemandRunStatus read reports InAction after RequestingRUN and NonWorking after any other
 * request.
 */
using System;
namespace BelriNor.Drivers.HLG.Command
{
    public class ComSLMPDemandRunRequest : CommandBase
    {
        public ComSLMPDemandRunRequest(SLMPDemandRunRequestStatus requestStatus)
        {
            this.StartAddres = 1601;
            this.RegisterCount = 1;
            this.CodeType = FunctionCodeTypes.PresetSingleRegister;
            this.RequestStatus = requestStatus;
        }
        private SLMPDemandRunRequestStatus RequestStatus { get; set; }
        public override bool SetData(byte[] data)
        {
            return true;
        }
        public override byte[] GetData()
        {
            var buff = this.CreateCommandBuffer();
            if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // The request enum is sent as an unsigned 16-bit value, most significant byte
                // first on either host order.
                var w = BitConverter.GetBytes((ushort)this.RequestStatus);
                if (BitConverter.IsLittleEndian)
                {
                    buff[this.ParameterIndex] = w[1];
                    buff[this.ParameterIndex + 1] = w[0];
                }
                else
                {
                    buff[this.ParameterIndex] = w[0];
                    buff[this.ParameterIndex + 1] = w[1];
                }
            }
            return buff;
        }
        public override void DummyResponse(string serialNo)
        {
            if (this.CodeType != FunctionCodeTypes.PresetSingleRegister)
            {
                return;
            }
            // The status change is delayed by the callee's default of 1500 ms. A status read made
            // right after this call still returns the previous value.
            if (this.RequestStatus == SLMPDemandRunRequestStatus.RequestingRUN)
            {
                ComSLMPDemandRunStatus.UpdateMockDemandStatusDelayed(serialNo, SLMPDemandRunStatus.InAction);
                return;
            }
            // Every request other than RequestingRUN is simulated as stopping the run.
            ComSLMPDemandRunStatus.UpdateMockDemandStatusDelayed(serialNo, SLMPDemandRunStatus.NonWorking);
        }
    }
}
