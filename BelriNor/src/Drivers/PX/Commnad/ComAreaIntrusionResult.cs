/*
 * Reads three area intrusion flags from a PX device. GetData builds the request frame ending in a
 * CRC, and after PXComm checks the reply, SetData unpacks the flags. DummyResponse takes them from
 * a simulated device instead.
 */
using AldaTia.Utilities.Helpers;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComAreaIntrusionResult : CommandBase
    {
        public bool[] AreaIntrusionResults { get; private set; } = new bool[3];

        public ComAreaIntrusionResult()
        {
            FirstWordNo = 0x0002;
            CodeType = CommandCodeTypes.RD;
            ReceiveParameterSize = 2;
        }

        public override bool SetData(byte[] data)
        {
            if (CodeType == CommandCodeTypes.RD)
            {
                // Byte 8 is the first byte after the 8-byte reply header; bits 0 to 2 give areas 0
                // to 2, so a byte of 0x05 sets areas 0 and 2.
                AreaIntrusionResults[0] = (data[8] & 0x1) != 0;
                AreaIntrusionResults[1] = (data[8] & 0x2) != 0;
                AreaIntrusionResults[2] = (data[8] & 0x4) != 0;
            }

            return true;
        }

        public override byte[] GetData()
        {
            byte[] sendData = CreateCommandBuffer();
            // The CRC covers every byte of the buffer except the last two, which the next lines
            // then fill.
            byte[] crc = CRCHelper.GetCRC(sendData, 0, sendData.Length - 2);

            sendData[8 + ParameterSize] = crc[0];
            sendData[8 + ParameterSize + 1] = crc[1];

            return sendData;
        }

        public override void DummyResponse(string serialNo)
        {
            var result = Solriro.Drivers.ComObject.Instance.GetPXAreaIntrusionResult(serialNo);

            AreaIntrusionResults[0] = result[0];
            AreaIntrusionResults[1] = result[1];
            AreaIntrusionResults[2] = result[2];
        }
    }
}
