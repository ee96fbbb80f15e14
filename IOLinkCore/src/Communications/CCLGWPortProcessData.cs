/*
 * Holds one process-data read and cuts the needed bytes out of it. The constructor converts the
 * ulong buffer to bytes once, and Convert copies readSize * 2 bytes from the bit info's Index into
 * ConverData. For example, readSize 3 with Index 0 yields bytes 0 to 5.
 */
using IOLinkCore.Commons.Tools;
using System;
using AldaTia.Logs;
namespace IOLinkCore.Communications
{
    public class CCLGWPortProcessData
    {
        public CCLGWPortProcessData(ulong[] data, uint readSize, CCLGWProcessDataBitInfo bitInfo)
        {
            baseData = data;
            baseBitInfo = bitInfo;
            baseConvertData = ByteConvertTool.GetULongForByte(data);
            this.readSize = readSize;
            // When fewer elements arrived than were requested, ConverData stays null.
            if(baseData.Length < this.readSize)
            {
                DebugLog.Output(string.Format("CCLGWPortProcessData baseConvertData.Length is LengthError L:{0} S:{1}", baseData.Length, readSize), LogLevels.Debug);
                return;
            }
            this.Convert();
        }
        private ulong[] baseData { get; set; }
        private byte[] baseConvertData { get; set; }

        public byte[] ConverData { get; set; }
        public void Convert()
        {
            ConverData = new byte[readSize * 2];
            // Throws if Index plus readSize * 2 runs past the converted bytes.
            Buffer.BlockCopy(baseConvertData, (int)this.baseBitInfo.Index, this.ConverData, 0, (int)readSize * 2);
        }

        private CCLGWProcessDataBitInfo baseBitInfo;
        private uint readSize;
    }
}
