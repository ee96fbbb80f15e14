/*
 * Reads or writes a 32-bit calibration measurement spread over two registers. The registers are
 * 2954-2955 for one-point and 2956-2957 for two-point calibration. When Code is WD, a
 * multi-register write carries the value as hex text. Otherwise an empty read is sent, and SetData
 * or SetDataSection decodes the reply into CalibrationMeasuredValue. DummyResponse leaves the
 * value unchanged.
 */
using System;
using System.Linq;
using System.Text;
using Solriro.Utilities;
using BelriNor.Properties;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    ///     校正測定値取得 コマンドクラス
    /// </summary>
    [Serializable]
    public class ComCalibrationMeasuredValue : CommandBase
    {
        public ComCalibrationMeasuredValue(bool isOnePoint)
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            // The flag fixes the register pair for the instance's lifetime: true means 2954-2955
            // and false means 2956-2957.
            if (isOnePoint)
            {
                FirstWordNo = 2954;
                LastWordNo = 2955;
                StartAddres = 2954;
                RegisterCount = 2;
            }
            else
            {
                FirstWordNo = 2956;
                LastWordNo = 2957;
                StartAddres = 2956;
                RegisterCount = 2;
            }
        }
        /// <summary>
        ///     校正測定値
        /// </summary>
        public int CalibrationMeasuredValue { get; set; }

        /// <summary>
        ///     機能コードの設定で転換する機能コードを戻す
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                if (Code == CommandCodeTypes.WD)
                {   //書き込み
                    // The value spans two registers, so a write uses the multi-register function.
                    return FunctionCodeTypes.ForceMultipleRegisters;
                }
                return FunctionCodeTypes.ReadHoldingRegister;
            }
        }

        /// <summary>
        ///     データ部の作成
        /// </summary>
        /// <returns></returns>
        public override byte[] GetDataSection()
        {
            var crDataSection = new byte[DataSectionSize];

            if (Code == CommandCodeTypes.WD)
            {   //書き込み
                byte[] crData = BitConverter.GetBytes(CalibrationMeasuredValue);
                // Lower 16-bit word first, each word high byte first. On a little-endian host,
                // 100000 becomes 86 A0 00 01.
                crDataSection[0] = crData[1];
                crDataSection[1] = crData[0];
                crDataSection[2] = crData[3];
                crDataSection[3] = crData[2];
            }
            else
            {
                return null;
            }

            return crDataSection;
        }

        /// <summary>
        ///     データ部の情報からデータをセットする
        /// </summary>
        /// <param name="data">データ部の値</param>
        /// <returns></returns>
        public override bool SetDataSection(byte[] data)
        {
            if (Code == CommandCodeTypes.RD)
            {   //読み込み
                //校正測定値
                var crData = new byte[4];
                // Moves the second register's bytes to the front. 86 A0 00 01 becomes 00 01 86 A0,
                // which is big-endian.
                crData[0] = data[2];
                crData[1] = data[3];
                crData[2] = data[0];
                crData[3] = data[1];
                // Reversing on a little-endian host gives A0 86 01 00, so ToInt32 returns 100000.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(crData);
                }
                CalibrationMeasuredValue = BitConverter.ToInt32(crData, 0);
            }

            return true;
        }

        /// <summary>
        ///     コマンドデータの作成
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            // A write builds the 8-character write frame and a read an empty frame. The dashes from
            // ToString are skipped, so 100000 is sent as "A0860100".
            if (Code == CommandCodeTypes.RD)
            {   //読み込み
                var crReadData = CreateCommandBuffer(0);
                WriteFotter(ref crReadData);
                return crReadData;
            }
            var crData = CreateCommandBuffer(8);
            char[] cData = BitConverter.ToString((BitConverter.GetBytes(CalibrationMeasuredValue))).ToCharArray();
            // Indices 2, 5 and 8 of the ToString text are dashes, which is why the copy steps over
            // them.
            crData[17] = (byte)cData[0];
            crData[18] = (byte)cData[1];
            crData[19] = (byte)cData[3];
            crData[20] = (byte)cData[4];
            crData[21] = (byte)cData[6];
            crData[22] = (byte)cData[7];
            crData[23] = (byte)cData[9];
            crData[24] = (byte)cData[10];
            WriteFotter(ref crData);

            return crData;
        }

        /// <summary>
        ///     取得したコマンドからデータをセットする
        /// </summary>
        /// <param name="data">取得したコマンドデータ</param>
        /// <returns></returns>
        public override bool SetData(byte[] data)
        {
            //ヘッダを確認
            if (!base.SetData(data))
            {
                // If the header check fails, the method stops here and the stored value is
                // unchanged.
                return false;
            }

            if (Code == CommandCodeTypes.RD)
            {   //読み出し
                // In the response, the value text starts at offset 6, in the byte order GetData
                // writes. "A0860100" gives 100000.
                byte[] crData = Enumerable.Range(0, 4).Select(i => Convert.ToByte(Encoding.ASCII.GetString(data, 6 + i * 2, 2), 16)).ToArray();
                // ToInt32 reads the four bytes in host order, which matches how GetData wrote them
                // on a little-endian host. A non-hex pair makes Convert.ToByte throw
                // FormatException.
                CalibrationMeasuredValue = BitConverter.ToInt32(crData, 0);
            }

            return true;
        }

        /// <summary>
        ///     疑似データの返還
        /// </summary>
        public override void DummyResponse()
        {
        }
    }
}
