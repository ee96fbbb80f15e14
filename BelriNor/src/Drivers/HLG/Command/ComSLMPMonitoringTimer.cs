/*
 * Reads or writes the monitoring timer, an unsigned 16-bit value in register 1618. The
 * parameterless constructor makes a read and the timer constructor makes a single-register write.
 * SetData decodes the reply and GetData encodes the value. DummyResponse simulates the device with
 * a static dictionary, keyed by serial number, that all instances share.
 */
using System;
using System.Collections.Generic;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComSLMPMonitoringTimer : CommandBase
    {
        /// <summary>
        /// Simulated timer values by serial number, shared across instances and created on the
        /// first simulated read or write.
        /// </summary>
        private static Dictionary<string, ushort> mockMonitoringTimer = new Dictionary<string, ushort>();

        public ComSLMPMonitoringTimer()
        {
            StartAddres = 1618;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }

        public ComSLMPMonitoringTimer(ushort monitoringTimer)
        {
            StartAddres = 1618;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            MonitoringTimer = monitoringTimer;
        }

        public ushort MonitoringTimer { get; private set; }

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

                // Unsigned decode: bytes 01 F4 give 500.
                MonitoringTimer = BitConverter.ToUInt16(commandResult, 0);
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                var temp = BitConverter.GetBytes(MonitoringTimer);
                if (BitConverter.IsLittleEndian)
                {
                    // High byte first: 40 is 28 00 in little-endian memory and is sent as 00 28.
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
                // A first simulated read seeds 40, and that value comes back until a simulated
                // write for the same serial number replaces it.
                if (!mockMonitoringTimer.ContainsKey(serialNo))
                {
                    mockMonitoringTimer.Add(serialNo, 40);
                }
                MonitoringTimer = mockMonitoringTimer[serialNo];
            }
            else
            {
                if (!mockMonitoringTimer.ContainsKey(serialNo))
                {
                    mockMonitoringTimer.Add(serialNo, MonitoringTimer);
                }
                else
                {
                    mockMonitoringTimer[serialNo] = MonitoringTimer;
                }
            }
        }
    }
}
