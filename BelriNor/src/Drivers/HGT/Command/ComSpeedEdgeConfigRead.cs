/*
 * Reads holding registers 2912 to 2915 and unpacks status bits from them into the flag properties.
 * SetDataSection parses the binary form, with each word big-endian. SetData parses the text form,
 * with four hex characters per word from index 6, low byte first. Both take LockFlag from bit 0 of
 * the first word's low byte and the five detection flags from bits 0 to 4 of the third word's low
 * byte. Only the text path sets AllFlag.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 応答速度・エッジ有無設定読み出しコマンド(RD)
    /// </summary>
    [Serializable]
    public class ComSpeedEdgeConfigRead : CommandBase
    {
        public ComSpeedEdgeConfigRead()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            FirstWordNo = 2912;
            LastWordNo = 2915;

            StartAddres = 2912;
            RegisterCount = 4;
        }

        public bool LockFlag { get; private set; }

        public bool AllFlag { get; private set; }

        public bool IsReverseInsertionDetected { get; private set; }
        public bool IsSensorUncleannessDetected { get; private set; }
        public bool IsDisturbanceLightDetected { get; private set; }
        public bool IsMeasurementAbilityOverDetected { get; private set; }
        public bool IsEEPROmRewriteCountOverDetected { get; private set; }

        protected override FunctionCodeTypes CodeType
        {
            get { return FunctionCodeTypes.ReadHoldingRegister; }
        }

        public override byte[] GetDataSection()
        {
            return base.GetDataSection();
        }

        public override bool SetDataSection(byte[] data)
        {
            if (Code == CommandCodeTypes.RD)
            {
                // The words arrive big-endian, so data[1] is the low byte of word 2912 and data[5]
                // the low byte of word 2914; the other bytes are not read.
                this.LockFlag = (data[1] & 0x01) == 0x01;
                this.IsEEPROmRewriteCountOverDetected = (data[5] & 0x01) == 0x01;
                this.IsMeasurementAbilityOverDetected = ((data[5] >> 1) & 0x01) == 0x01;
                this.IsDisturbanceLightDetected = ((data[5] >> 2) & 0x01) == 0x01;
                this.IsSensorUncleannessDetected = ((data[5] >> 3) & 0x01) == 0x01;
                this.IsReverseInsertionDetected = ((data[5] >> 4) & 0x01) == 0x01;
            }

            return true;
        }

        public override byte[] GetData()
        {
            byte[] dataBytes;

            dataBytes = CreateCommandBuffer(0);

            WriteFotter(ref dataBytes);

            return dataBytes;
        }

        public override bool SetData(byte[] data)
        {
            if (base.SetData(data) == false)
            {
                return false;
            }
            // The text is parsed whether or not Code is RD.
            int cnt = 6;

            // Characters 6 and 7 are the low byte of word 2912; for example, "03" sets both
            // LockFlag and AllFlag.
            var val1 = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 2), 16);
            this.LockFlag = (val1 & 0x01) == 0x01;
            this.AllFlag = ((val1 >> 1) & 0x01) == 0x01;
            cnt += 2;

            cnt += 2;   // エッジ設定
            cnt += 4;   // 動作設定

            // After skipping the rest of word 2912 and all of word 2913, cnt is 14, the low byte
            // of word 2914. "14" sets bits 2 and 4, so IsDisturbanceLightDetected and
            // IsReverseInsertionDetected become true.
            var val5 = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 2), 16);
            this.IsEEPROmRewriteCountOverDetected = (val5 & 0x01) == 0x01;
            this.IsMeasurementAbilityOverDetected = ((val5 >> 1) & 0x01) == 0x01;
            this.IsDisturbanceLightDetected = ((val5 >> 2) & 0x01) == 0x01;
            this.IsSensorUncleannessDetected = ((val5 >> 3) & 0x01) == 0x01;
            this.IsReverseInsertionDetected = ((val5 >> 4) & 0x01) == 0x01;

            return true;
        }

        public override void DummyResponse()
        {
            this.LockFlag = true;
            this.AllFlag = false;
            this.IsReverseInsertionDetected = false;
            this.IsSensorUncleannessDetected = false;
            this.IsDisturbanceLightDetected = false;
            this.IsMeasurementAbilityOverDetected = false;
            this.IsEEPROmRewriteCountOverDetected = false;
        }
    }
}
