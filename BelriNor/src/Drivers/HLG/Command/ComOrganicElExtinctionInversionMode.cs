/*
 * Reads or writes an on/off flag in holding register 111, choosing the direction by constructor. A
 * read turns the 16-bit register into a bool. A write sends the bool as the register's low byte.
 * The simulated device keeps the flag per serial number in a static dictionary shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComOrganicElExtinctionInversionMode : CommandBase
    {
        public ComOrganicElExtinctionInversionMode()
        {
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
            this.StartAddres = 111;
            this.RegisterCount = 1;
        }

        public ComOrganicElExtinctionInversionMode(bool isReverse)
        {
            this.CodeType = FunctionCodeTypes.PresetSingleRegister;
            this.StartAddres = 111;
            this.RegisterCount = 1;
            this.IsReverse = isReverse;
        }

        public bool IsReverse { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] buf = new byte[2];
                buf[0] = data[3];
                buf[1] = data[4];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buf);
                }

                // Any nonzero register value reads as true; only 0 reads as false.
                this.IsReverse = BitConverter.ToUInt16(buf, 0) == 0 ? false : true;
            }
            return true;
        }

        public override byte[] GetData()
        {
            byte[] data = CreateCommandBuffer();
            if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // GetBytes(bool) returns one byte, 1 or 0. On little-endian hosts it lands at
                // ParameterIndex + 1, the register's low byte, while the high byte stays 0 from
                // the fresh buffer, so true is sent as 0x0001.
                byte[] value = BitConverter.GetBytes(this.IsReverse);
                if (BitConverter.IsLittleEndian)
                {
                    data[ParameterIndex + 1] = value[0];
                }
                else
                {
                    data[ParameterIndex] = value[0];
                }
            }
            return data;
        }

        /// <summary>
        /// Holds the simulated flag per serial number; it starts empty and lives only in memory.
        /// </summary>
        static Dictionary<string, bool> mockOrganicElExtinctionInversionMode = new Dictionary<string, bool>();

        public override void DummyResponse(string serialNo)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                if (!mockOrganicElExtinctionInversionMode.ContainsKey(serialNo))
                {
                    // An unwritten serial number reads back as false, and that default is stored.
                    mockOrganicElExtinctionInversionMode.Add(serialNo, false);
                }

                this.IsReverse = mockOrganicElExtinctionInversionMode[serialNo];
            }
            else
            {
                // A write adds or overwrites the entry, so the latest value is what later reads
                // return.
                if (!mockOrganicElExtinctionInversionMode.ContainsKey(serialNo))
                {
                    mockOrganicElExtinctionInversionMode.Add(serialNo, this.IsReverse);
                }
                else
                {
                    mockOrganicElExtinctionInversionMode[serialNo] = this.IsReverse;
                }
            }
        }
    }
}
