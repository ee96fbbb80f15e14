/*
 * Reads a six-character firmware version from word 0x0003. The request is only the header plus the
 * CRC, and SetData decodes the six reply bytes after the header as ASCII into Version.
 */
using System;
using System.Text;

using AldaTia.Utilities.Helpers;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComFirmwareVersion : CommandBase
    {
        public ComFirmwareVersion()
        {
            this.CodeType = CommandCodeTypes.RD;
            this.FirstWordNo = 0x0003;
            this.ReceiveParameterSize = 6;
        }

        public string Version { get; private set; }

        /// <summary>
        /// There is no CodeType check because the only constructor builds a read. Any byte above
        /// 0x7F decodes as '?'.
        /// </summary>
        public override bool SetData(byte[] data)
        {
            byte[] buffer = new byte[ReceiveParameterSize];
            Buffer.BlockCopy(data, 8, buffer, 0, buffer.Length);
            Version = Encoding.ASCII.GetString(buffer);

            return true;
        }
        public override byte[] GetData()
        {
            var buffer = CreateCommandBuffer();

            var crc = CRCHelper.GetCRC(buffer, 0, buffer.Length - 2, 0xffff);
            buffer[8 + ParameterSize] = crc[0];
            buffer[8 + ParameterSize + 1] = crc[1];

            return buffer;
        }
        /// <summary>
        /// The base DummyResponse(serialNo) forwards to this overload, so every simulated device
        /// reports the same fixed version.
        /// </summary>
        public override void DummyResponse()
        {
            Version = "1.0.0.0";
        }
    }
}
