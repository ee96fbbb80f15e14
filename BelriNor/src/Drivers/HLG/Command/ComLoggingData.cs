/*
 * Reads 40 logging entries from address 800 in one request of 120 registers, three registers per
 * entry, and decodes them into Datas. DummyResponse fills the same array from ComObject instead of
 * a device.
 */
using System;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComLoggingData : CommandBase
    {
        public const byte LoggingDataCountNum = 40;

        public LoggingData[] Datas { get; private set; } = new LoggingData[LoggingDataCountNum];

        public ComLoggingData()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 800;
            RegisterCount = 120;
            CdcTimeout = 400;
        }

        public override bool SetData(byte[] data)
        {
            for (var i = 0; i < LoggingDataCountNum; i ++)
            {
                // Entry i starts at byte 3 + 6i: for i = 1 that is byte 9, giving value bytes 9 to
                // 12, the source at 13 and the type at 14.
                var pos = 2 + i * 2 * 3 + 1;
                var dataSource = data[pos + 4];
                var dataType = data[pos + 5];
                var valueBytes = new byte[4];
                // Reordered so the entry's second register becomes the high word and its first
                // register the low word, each register high byte first.
                valueBytes[0] = data[pos + 2];
                valueBytes[1] = data[pos + 3];
                valueBytes[2] = data[pos + 0];
                valueBytes[3] = data[pos + 1];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(valueBytes);
                }
                Datas[i] = new LoggingData(dataSource, dataType, BitConverter.ToInt32(valueBytes, 0));
            }

            return true;
        }

        public override byte[] GetData()
        {
            return CreateCommandBuffer();
        }

        public override void DummyResponse(string serialNo)
        {
            var datas = ComObject.Instance.GetHLG2LoggingData(serialNo);

            for(var i = 0; i < LoggingDataCountNum; i ++)
            {
                Datas[i] = new LoggingData((byte)datas[i][0],(byte)datas[i][1],datas[i][2]);
            }
        }
    }
}
