/*
 * Reads or writes the request status in register 1612 as an unsigned 16-bit value. The
 * parameterless constructor makes a read and the status constructor makes a single-register write.
 * SetData decodes the reply into RequestStatus and GetData encodes it high byte first.
 * DummyResponse keeps no state: a simulated read reports None and a simulated write changes
 * nothing.
 */
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComSLMPDstPortNoRequest : CommandBase
    {
        public ComSLMPDstPortNoRequest()
        {
            StartAddres = 1612;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }

        public ComSLMPDstPortNoRequest(SLMPDstPortNoRequestStatus requestStatus)
        {
            StartAddres = 1612;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            RequestStatus = requestStatus;
        }

        public SLMPDstPortNoRequestStatus RequestStatus { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                var commandResult = new byte[2];
                commandResult[0] = data[3];
                commandResult[1] = data[4];
                if (System.BitConverter.IsLittleEndian)
                {
                    System.Array.Reverse(commandResult);
                }

                // Bytes 3 and 4 hold the register high byte first; after the reversal on a
                // little-endian host, bytes 00 01 decode to 1 before the enum cast.
                RequestStatus = (SLMPDstPortNoRequestStatus)System.BitConverter.ToUInt16(commandResult, 0);
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                var temp = System.BitConverter.GetBytes((ushort)RequestStatus);
                if (System.BitConverter.IsLittleEndian)
                {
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
            // No store is kept here, so a status written earlier never shows up in a simulated
            // read.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                RequestStatus = SLMPDstPortNoRequestStatus.None;
            }
        }
    }
}
