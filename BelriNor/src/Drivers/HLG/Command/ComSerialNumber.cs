/*
 * Reads eight holding registers starting at 354 and keeps the low byte of each, giving an 8-byte
 * serial number. The command is read-only. The simulated path returns a fixed set of eight ASCII
 * digits.
 */
using Solriro.Models;
using System;
using Solriro.Drivers.Solriro;
using static Solriro.Types.ConetEnums;
using System.Text;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// シリアルNo取得クラス
    /// </summary>
    public class ComSerialNumber : CommandBase
    {
        public ComSerialNumber()
        {
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
            this.StartAddres = 354;
            this.RegisterCount = 8;
        }
        /// <summary>
        /// シリアルNo
        /// </summary>
        public byte[] SerialNumber { get; private set; }

        /// <summary>
        /// シリアルNo情報の読み込む
        /// </summary>
        /// <param name="data">データ</param>
        /// <returns>成功の場合、True</returns>
        public override bool SetData(byte[] data)
        {
            byte[] serialNumber = new byte[8];
            byte[] buf = new byte[16];
            int count = 0;

            // The 16 register bytes start after the unit id, function code and byte count, so the
            // response needs at least 19 bytes.
            Array.Copy(data, 3, buf, 0, 16);
            for (int i = 0; i < buf.Length; i++)
            {
                // Odd offsets are each register's low byte, e.g. register 0x0031 contributes 0x31;
                // the high bytes are dropped.
                if (i % 2 != 0)
                {
                    serialNumber[count] = buf[i];
                    count++;
                }
            }

            this.SerialNumber = serialNumber;

            return true;
        }

        /// <summary>
        /// シリアルNoを取得するコマンド
        /// </summary>
        /// <returns>送信データ配列</returns>
        public override byte[] GetData()
        {
            return CreateCommandBuffer();
        }

        /// <summary>
        /// シリアルNo情報の疑似機器通信
        /// </summary>
        /// <param name="serialNo">機器シリアルNo</param>
        public override void DummyResponse(string serialNo)
        {
            // Every simulated device reports the same eight ASCII digits, whatever serial number
            // is passed.
            this.SerialNumber = System.Text.Encoding.ASCII.GetBytes("12345678");
        }
    }
}
