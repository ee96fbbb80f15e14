/*
 * Reads the demand-run status from register 1602. For simulation it also holds a public static
 * table of statuses per serial number. ComSLMPDemandRunRequest fills this table through
 * UpdateMockDemandStatusDelayed, and DummyResponse here reads from it, which models a device that
 * takes time to change state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace BelriNor.Drivers.HLG.Command
{
    public class ComSLMPDemandRunStatus : CommandBase
    {
        public ComSLMPDemandRunStatus()
            : base()
        {
            this.StartAddres = 1602;
            this.RegisterCount = 1;
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }
        public SLMPDemandRunStatus Status { get; private set; }
        /// <summary>
        /// Maps serial number to simulated status. A serial that has no entry reads as NonWorking.
        /// </summary>
        public static Dictionary<string, SLMPDemandRunStatus> MockDemandRunStatus { get; set; } = new Dictionary<string, SLMPDemandRunStatus>();
        /// <summary>
        /// async void returns to the caller at the first await, so callers cannot wait for or
        /// observe the update. After about delayMSec milliseconds (1500 by default) the serial's
        /// entry is created if missing and then set to desiredStatus.
        /// </summary>
        public static async void UpdateMockDemandStatusDelayed(string serialNo, SLMPDemandRunStatus desiredStatus, int delayMSec = 1500)
        {
            await Task.Run(() => 
            { 
                Thread.Sleep(delayMSec); 
            });
            if (!MockDemandRunStatus.ContainsKey(serialNo))
            {
                MockDemandRunStatus.Add(serialNo, SLMPDemandRunStatus.NonWorking);
            }
            MockDemandRunStatus[serialNo] = desiredStatus;
        }
        public override bool SetData(byte[] data)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                var w = new byte[] { data[3], data[4] };
                if ( BitConverter.IsLittleEndian)
                {
                    Array.Reverse(w);
                }
                // Bytes 3 and 4 hold the status high byte first. They are reversed on
                // little-endian hosts, converted to a 16-bit integer and cast to the enum.
                this.Status = (SLMPDemandRunStatus)BitConverter.ToInt16(w, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            var buff = this.CreateCommandBuffer();
            if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                var w = BitConverter.GetBytes((ushort)this.Status);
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
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // The first read of an unknown serial stores NonWorking, so later delayed updates
                // overwrite an existing entry.
                if (!MockDemandRunStatus.ContainsKey(serialNo))
                {
                    MockDemandRunStatus.Add(serialNo, SLMPDemandRunStatus.NonWorking);
                }
                this.Status = MockDemandRunStatus[serialNo];
            }
        }
    }
}
