/*
 * Requests the computer link unit version with the ComVer data code and no payload. It then turns
 * the four ASCII digits of the reply into a version string with two decimals. Only GetData and
 * SetData are overridden here, so the byte-form section methods and CodeType come from
 * CommandBase.
 */
using System;
using System.Text;
using Solriro.Drivers;
using AldaTia.Logs;
using BelriNor.Drivers.HGT.Command;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComUnitVersion : CommandBase
    {
        public ComUnitVersion()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.ComVer;
            FirstWordNo = 0x0000;
            LastWordNo = 0x0000;
        }

        /// <summary>
        /// Gets C7037 Computer Link Unit Version.
        /// </summary>
        public string Version { get; private set; }


        #region Overrides of CommandBase

        /// <summary>
        /// このオブジェクトが保有するデータをsslp通信データに変換
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            var ret = CreateCommandBuffer(0);

            WriteFotter(ref ret);


            return ret;
        }
        /// <summary>
        /// 入力した値を保持します
        /// </summary>
        /// <param name="data"></param>
        public override bool SetData(byte[] data)
        {
            if (!base.SetData(data))
            {
                return false;
            }

            // Expects at least four characters from index 6, read as decimal rather than hex.
            // "0110" parses to 110 and is formatted as 110 / 100 = "1.10" in the current culture.
            int readIndex = 6;
            var digitBytes = new byte[4];

            digitBytes[0] = data[readIndex];
            digitBytes[1] = data[readIndex + 1];
            digitBytes[2] = data[readIndex + 2];
            digitBytes[3] = data[readIndex + 3];

            string str = System.Text.Encoding.ASCII.GetString(digitBytes);
            int val;
            if (int.TryParse(str, out val))
            {
                Version = string.Format("{0:F2}", val / 100d);
            }
            else
            {
                // An unparsable version still returns true; Version is left empty and the problem
                // is only logged.
                Version = string.Empty;
                ConetLog.Print(LogLevels.Information, LogTypes.Scanner, "変換できない文字が含まれています。");
            }

            return true;
        }

        #endregion
        public override void DummyResponse()
        {
            this.Version = "1.10";
        }

    }

}
