/*
 * Reads or writes a two-register server network setting starting at register 1615. The first
 * register carries the network number in its high byte and the node number in its low byte; the
 * second carries the port number. The parameterless constructor builds a read and the
 * three-argument one a multi-register write. SetData fills the properties from a reply, GetData
 * packs them after ParameterIndex, and DummyResponse simulates the device with three static
 * dictionaries keyed by serial number.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// ネットワーク伝送設定(サーバー側)
    /// </summary>
    public class ComSLMPServerNetworkSetting : CommandBase
    {
        public ComSLMPServerNetworkSetting()
        {
            StartAddres = 1615;
            RegisterCount = 2;
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }

        public ComSLMPServerNetworkSetting(byte networkNo, byte nodeNo, ushort portNo)
        {
            StartAddres = 1615;
            RegisterCount = 2;
            CodeType = FunctionCodeTypes.ForceMultipleRegisters;
            NetworkNo = networkNo;
            NodeNo = nodeNo;
            PortNo = portNo;
        }

        public byte NetworkNo
        { get; private set; }

        public byte NodeNo
        { get; private set; }

        public ushort PortNo
        { get; private set; }

        public override bool SetData(byte[] data)
        {
            if(CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] tmp = new byte[2];
                // Each of these numbers takes one byte rather than a whole register, so data[3]
                // and data[4] map straight onto the properties with no byte swap.
                NetworkNo = data[3];
                NodeNo = data[4];

                // The port arrives high byte first in data[5] and data[6], and on a little-endian
                // host the two bytes are swapped so ToUInt16 sees host order. Port 5000 (0x1388)
                // arrives as 0x13, 0x88 and becomes tmp = {0x88, 0x13}.
                if (BitConverter.IsLittleEndian)
                {
                    tmp[0] = data[6];
                    tmp[1] = data[5];
                }
                else
                {
                    tmp[0] = data[5];
                    tmp[1] = data[6];
                }
                PortNo = BitConverter.ToUInt16(tmp, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            byte[] sendbuffer = CreateCommandBuffer();

            if(CodeType == FunctionCodeTypes.ForceMultipleRegisters)
            {
                byte[] PortNoByte = BitConverter.GetBytes(PortNo);
                sendbuffer[ParameterIndex] = NetworkNo;
                sendbuffer[ParameterIndex + 1] = NodeNo;
                // On a little-endian host GetBytes(ushort) is low byte first, so index 1 is
                // written first to keep the high byte ahead in the buffer. This mirrors how
                // SetData reads it back.
                if (BitConverter.IsLittleEndian)
                {
                    sendbuffer[ParameterIndex + 2] = PortNoByte[1];
                    sendbuffer[ParameterIndex + 3] = PortNoByte[0];
                }
                else
                {
                    sendbuffer[ParameterIndex + 2] = PortNoByte[0];
                    sendbuffer[ParameterIndex + 3] = PortNoByte[1];
                }
            }
            return sendbuffer;
        }

        public override void DummyResponse(string serialNo)
        {
            // A first read for a serial number seeds network 0, node 255 and port 45237. A write
            // overwrites all three entries, so a read after a write returns the written values.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                if (false == mockNetworkNo.ContainsKey(serialNo)) mockNetworkNo.Add(serialNo, 0);
                if (false == mockNodeNo.ContainsKey(serialNo)) mockNodeNo.Add(serialNo, 255);
                if (false == mockPortNo.ContainsKey(serialNo)) mockPortNo.Add(serialNo, 45237);

                NetworkNo = mockNetworkNo[serialNo];
                NodeNo = mockNodeNo[serialNo];
                PortNo = mockPortNo[serialNo];
            }
            else
            {
                if (false == mockNetworkNo.ContainsKey(serialNo)) mockNetworkNo.Add(serialNo, NetworkNo);
                else mockNetworkNo[serialNo] = NetworkNo;

                if (false == mockNodeNo.ContainsKey(serialNo)) mockNodeNo.Add(serialNo, NodeNo);
                else mockNodeNo[serialNo] = NodeNo;

                if (false == mockPortNo.ContainsKey(serialNo)) mockPortNo.Add(serialNo, PortNo);
                else mockPortNo[serialNo] = PortNo;
            }
        }
        /// <summary>
        /// Each DummyResponse call adds or updates the same serial number in all three dictionaries
        /// together.
        /// </summary>
        static Dictionary<string, byte> mockNetworkNo = new Dictionary<string, byte>();
        static Dictionary<string, byte> mockNodeNo = new Dictionary<string, byte>();
        static Dictionary<string, ushort> mockPortNo = new Dictionary<string, ushort>();
    }
}
