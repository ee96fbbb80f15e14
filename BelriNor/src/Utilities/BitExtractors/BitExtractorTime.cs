/*
 * Converts between DateTime and an 8-byte timestamp at a byte-aligned offset. Bytes 4 to 7 hold
 * whole seconds and bytes 0 to 3 hold a fraction of a second in units of 1/4294967295, both as
 * uint in BitConverter's machine byte order. The seconds count from one of two base tick values,
 * chosen by comparing them with TimeTBorder. SetValue writes only dates from MinTicks to MaxTicks,
 * and writes a fixed marker pattern for exactly MaxTicks.
 */
using System;
using IOLinkCore.Commons.Tools;
using AldaTia.Logs;

namespace BelriNor.Utilities.BitExtractors
{
    public class BitExtractorTime : BitExtractorBase
    {
        private const int TimeBitLength = 64;           // DateTime接続時のビット幅（固定）
        private const int TimeByteSize = 8;             // DateTime接続時のByte数（マスク）
        private const int IntegerPartOffset = 4;        // DateTime接続時の整数成分の開始Byte位置
        private const int FractionalPartOffset = 0;     // DateTime接続時の小数（秒未満）の開始Byte位置
        /// <summary>
        /// BaseTicks2036 - BaseTicks1900 = 42949672960000000 ticks, which is exactly 2^32 seconds.
        /// MinTicks is BaseTicks1900 plus TimeTBorder seconds, and MaxTicks is BaseTicks2036 plus
        /// TimeTBorder seconds.
        /// </summary>
        private const uint TimeTBorder = 2650752000;
        private const long BaseTicks1900 = 599266080000000000;      // 基準時刻（1900年）のTicks
        private const long BaseTicks2036 = 642215752960000000;      // 基準時刻（2036年）のTicks
        private const long MinTicks = 625773600000000000;           // 受け入れる内部形式date.Ticksの下限
        private const long MaxTicks = 668723272960000000;           // 受け入れる内部形式date.Ticksの上限

        public BitExtractorTime(int bitOffset, byte[] defaultData = null) : base(TimeBitLength, bitOffset, defaultData)
        {
            if (bitOffset % 8 != 0)
            {
                throw new ArgumentException(string.Format("For Time type, BitOffset should be a multiple of 8. BitOffset was {0}", bitOffset));
            }
        }

        public override void SetValue(object value)
        {
            if (value is DateTime)
            {
                SetValue((DateTime)value);
                return;
            }
            throw new ArgumentException("Not supported " + value.GetType().Name);
        }

        protected override object Extract()
        {
            uint iValue = BitConverter.ToUInt32(Data, ByteOffset + IntegerPartOffset);
            uint fValue = BitConverter.ToUInt32(Data, ByteOffset + FractionalPartOffset);
            // Second counts below TimeTBorder are counted from BaseTicks2036, and the rest from
            // BaseTicks1900.
            long baseTicks = (iValue < TimeTBorder) ? BaseTicks2036 : BaseTicks1900;        // iValue変数が２つの基準時刻どちらを採用するかを決めるためのパラメータ代入（固定）
            // Example: iValue 3000000000 with fValue 2147483648 gives BaseTicks1900 +
            // 30000000000000000 + 5000000 ticks, which is half a second past a whole second.
            return new DateTime(baseTicks + ConvertIValueToTicks(iValue) + ConvertFValueToTicks(fValue));
        }

        private void SetValue(DateTime date)
        {
            // Out-of-range dates only produce a Warn log entry, with no exception and no change to
            // Data.
            if (date.Ticks < MinTicks || date.Ticks > MaxTicks)
            {
                DebugLog.Output("For Time type, specify 1984/01/01 00:00:00.000 ~ 2120/02/07 06:28:16.000", LogLevels.Warn);
                return;
            }
            // MaxTicks is not encoded as seconds. It gets the marker below, which Extract decodes
            // like any other bytes.
            if (date.Ticks != MaxTicks)
            {
                // Cuts to whole seconds. The lost sub-second ticks go into the fraction
                // part.
                DateTime roundedSecDate = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
                // The seconds since BaseTicks1900 are cast to uint. In the default unchecked
                // context, counts of 2^32 or more wrap around, fall below TimeTBorder and select
                // BaseTicks2036, so the stored seconds stay within uint.
                long baseTicks = (ConvertTicksToIValue(date.Ticks - BaseTicks1900) < TimeTBorder) ? BaseTicks2036 : BaseTicks1900;
                uint iValue = ConvertTicksToIValue(roundedSecDate.Ticks - baseTicks);
                // Example: 5000000 leftover ticks give fValue 2147483647. Extract turns that back
                // into 4999999 ticks, because both conversions truncate.
                uint fValue = ConvertTicksToFValue(date.Ticks - roundedSecDate.Ticks);
                byte[] iByte = BitConverter.GetBytes(iValue);
                byte[] fByte = BitConverter.GetBytes(fValue);
                for (int i = 0; i < 4; i++)
                {
                    Data[ByteOffset + IntegerPartOffset + i] = iByte[i];
                    Data[ByteOffset + FractionalPartOffset + i] = fByte[i];
                }
                return;
            }
            // 特殊値「無効」
            Data[ByteOffset + 0] = 0xFF;
            Data[ByteOffset + 1] = 0xFF;
            Data[ByteOffset + 2] = 0xFF;
            Data[ByteOffset + 3] = 0xFF;
            Data[ByteOffset + 4] = 0xFF;
            Data[ByteOffset + 5] = 0x43;
            Data[ByteOffset + 6] = 0xFF;
            Data[ByteOffset + 7] = 0x9D;
            return;
        }

        private long ConvertIValueToTicks(uint value)
        {
            return (long)value * 10000000;
        }

        /// <summary>
        /// The product is computed in ulong, and even 4294967295 * 10^7 fits there.
        /// </summary>
        private long ConvertFValueToTicks(uint value)
        {
            // 4294967296 - 1で統一する
            return (long)(value * 10000000UL / 4294967295);
        }

        private uint ConvertTicksToIValue(long ticks)
        {
            return (uint)(ticks / 10000000);
        }

        private uint ConvertTicksToFValue(long ticks)
        {
            // Here ticks is below 10^7, so the product stays within long.
            return (uint)(4294967295 * ticks / 10000000);
        }
    }
}
