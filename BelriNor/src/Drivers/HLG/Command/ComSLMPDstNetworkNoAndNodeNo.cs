/*
 * Reads or writes one register at address 1614 that packs the network number in the high byte and
 * the node number in the low byte. The parameterless constructor makes a read and the two-byte
 * constructor makes a single-register write. SetData splits a reply and GetData packs the pair.
 * DummyResponse simulates the device with two static dictionaries keyed by serial number.
 */
using System.Collections.Generic;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComSLMPDstNetworkNoAndNodeNo : CommandBase
    {
        /// <summary>
        /// Separate stores for the two halves of the register; both are shared by all instances and
        /// filled on first use.
        /// </summary>
        private static Dictionary<string, byte> mockNetworkNo = new Dictionary<string, byte>();
        private static Dictionary<string, byte> mockNodeNo = new Dictionary<string, byte>();

        public ComSLMPDstNetworkNoAndNodeNo()
        {
            StartAddres = 1614;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }

        public ComSLMPDstNetworkNoAndNodeNo(byte networkNo, byte nodeNo)
        {
            StartAddres = 1614;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            NetworkNo = networkNo;
            NodeNo = nodeNo;
        }

        public byte NetworkNo { get; private set; }

        public byte NodeNo { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // The bytes are taken as they are, so no endianness conversion is needed: a
                // register value of 0x02FF yields network 2 and node 255.
                NetworkNo = data[3];
                NodeNo = data[4];
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                result[ParameterIndex] = NetworkNo;
                result[ParameterIndex + 1] = NodeNo;
            }

            return result;
        }

        public override void DummyResponse(string serialNo)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // A first simulated read seeds network 0x00 and node 0xFF for the serial number;
                // each half is seeded independently of the other.
                if (!mockNetworkNo.ContainsKey(serialNo))
                {
                    mockNetworkNo.Add(serialNo, 0x00);
                }
                if (!mockNodeNo.ContainsKey(serialNo))
                {
                    mockNodeNo.Add(serialNo, 0xFF);
                }
                NetworkNo = mockNetworkNo[serialNo];
                NodeNo = mockNodeNo[serialNo];
            }
            else
            {
                if (!mockNetworkNo.ContainsKey(serialNo))
                {
                    mockNetworkNo.Add(serialNo, NetworkNo);
                }
                else
                {
                    mockNetworkNo[serialNo] = NetworkNo;
                }

                if (!mockNodeNo.ContainsKey(serialNo))
                {
                    mockNodeNo.Add(serialNo, NodeNo);
                }
                else
                {
                    mockNodeNo[serialNo] = NodeNo;
                }
            }
        }
    }
}
