/*
 * Reads or writes the destination IP address that is kept in four registers from 1607, one octet
 * per register. The read constructor fills IpAddress from the reply in SetData. The string
 * constructor makes GetData write all four registers in one request. Both directions store the
 * octets in reverse order, so a written address reads back the same. DummyResponse keeps one
 * address per serial in a static table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace BelriNor.Drivers.HLG.Command
{
    public class ComSLMPDstIpAddress : CommandBase
    {
        public ComSLMPDstIpAddress()
            : base()
        {
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
            this.StartAddres = 1607;
            this.RegisterCount = 4;
        }
        public ComSLMPDstIpAddress(string ipAddress)
            : base()
        {
            this.CodeType = FunctionCodeTypes.ForceMultipleRegisters;
            this.StartAddres = 1607;
            this.RegisterCount = 4;
            this.IpAddress = ipAddress;
        }
        public string IpAddress { get; private set; }
        public override bool SetData(byte[] data)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                int i = 3;
                var d = new ushort[4];
                d[3] = this.ToUShortData(data, i);
                i += 2;
                d[2] = this.ToUShortData(data, i);
                i += 2;
                d[1] = this.ToUShortData(data, i);
                i += 2;
                d[0] = this.ToUShortData(data, i);
                this.IpAddress = string.Join(".", d);
            }
            return true;
        }
        public override byte[] GetData()
        {
            var buff = this.CreateCommandBuffer();
            if (this.CodeType == FunctionCodeTypes.ForceMultipleRegisters)
            {
                var addr = this.IpAddress.Split('.').Select(x => ushort.Parse(x)).ToArray();
                var i = this.ParameterIndex;
                this.SetUShortData(buff, i, addr[3]);
                i += 2;
                this.SetUShortData(buff, i, addr[2]);
                i += 2;
                this.SetUShortData(buff, i, addr[1]);
                i += 2;
                this.SetUShortData(buff, i, addr[0]);
            }
            return buff;
        }
        /// <summary>
        /// Reads the two bytes at index as a big-endian unsigned 16-bit value, whatever the host
        /// byte order.
        /// </summary>
        private ushort ToUShortData(byte[] src, int index)
        {
            var d = new byte[] { src[index], src[index + 1] };
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(d);
            }
            return BitConverter.ToUInt16(d, 0);
        }
        /// <summary>
        /// Writes data into src at index as two big-endian bytes; it is the reverse of
        /// ToUShortData.
        /// </summary>
        private void SetUShortData(byte[] src, int index, ushort data)
        {
            var d = BitConverter.GetBytes(data);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(d);
            }
            src[index] = d[0];
            src[index + 1] = d[1];
        }
        /// <summary>
        /// Simulated addresses per serial number. An unknown serial reads the fixed default
        /// address, which is stored on that first read.
        /// </summary>
        private static Dictionary<string, string> mockIpAddress = new Dictionary<string, string>();
        public override void DummyResponse(string serialNo)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                if (!mockIpAddress.ContainsKey(serialNo))
                {
                    mockIpAddress.Add(serialNo, "192.168.1.100");
                }
                this.IpAddress = mockIpAddress[serialNo];
                return;
            }
            if (!mockIpAddress.ContainsKey(serialNo))
            {
                mockIpAddress.Add(serialNo, this.IpAddress);
            }
            else
            {
                mockIpAddress[serialNo] = this.IpAddress;
            }
            return;
        }
    }
}
