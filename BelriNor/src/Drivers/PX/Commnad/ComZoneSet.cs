/*
 * Reads or writes the active zone set type. The read constructor targets word 4098 and the write
 * constructor word 8194, both with 2 parameter bytes after offset 8.
 */
using AldaTia.Utilities.Helpers;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComZoneSet : CommandBase
    {
        /// <summary>
        /// 読込用コンストラン
        /// </summary>
        public ComZoneSet()
        {
            FirstWordNo = 4098;
            CodeType = CommandCodeTypes.RD;
            ReceiveParameterSize = 2;
        }

        /// <summary>
        /// 書込用コンストラン
        /// </summary>
        /// <param name="type"></param>
        public ComZoneSet(ZoneSetTypes type)
        {
            FirstWordNo = 8194;
            CodeType = CommandCodeTypes.WD;
            ZoneSetType = type;
            ParameterSize = 2;
        }

        /// <summary>
        /// 現在のゾーン設定種類
        /// </summary>
        public ZoneSetTypes ZoneSetType { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (CodeType == CommandCodeTypes.RD)
            {
                // The type comes from the single byte at offset 8 of the reply.
                ZoneSetType = (ZoneSetTypes)data[8];
            }

            return true;
        }

        public override byte[] GetData()
        {
            var writeData = CreateCommandBuffer();
            // WriteCode
            if (CodeType == CommandCodeTypes.WD)
            {
                // The type's low byte goes at offset 8 with 0 at offset 9, so the CRC lands at
                // offsets 10 and 11.
                writeData[8] = (byte) ZoneSetType;
                writeData[9] = 0;
            }

            var crc = CRCHelper.GetCRC(writeData, 0, writeData.Length - 2, ushort.MaxValue);
            writeData[8 + ParameterSize] = crc[0];
            writeData[8 + ParameterSize + 1] = crc[1];
            return writeData;
        }

        public override void DummyResponse(string serialNo)
        {
            // Answers from ComObject.Instance by serial number instead of a device: reads take the
            // stored type, and writes store this command's type.
            if (CodeType == CommandCodeTypes.RD)
            {
                ZoneSetType = (ZoneSetTypes)Solriro.Drivers.ComObject.Instance.GetPXZoneSetType(serialNo);
            }
            else
            {
                var zoneSettings = (short) ZoneSetType;
                var result = Solriro.Drivers.ComObject.Instance.SetPXZoneSetType(serialNo, zoneSettings);
            }
        }
    }
}
