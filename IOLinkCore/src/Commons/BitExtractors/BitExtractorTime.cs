using AldaTia.Logs;
using IOLinkCore.Commons.Tools;
using System;

namespace IOLinkCore.Commons.BitExtractors
{
    /// <summary>
    /// bit extractor of Time type
    /// </summary>
    public class BitExtractorTime : BitExtractorBase
    {
        /// <summary>constant (Time type bit length)</summary>
        private const int TimeBitLength = 64;

        /// <summary>constant (Time type byte size)</summary>
        private const int TimeByteSize = 8;

        /// <summary>constant (the position of I value)</summary>
        private const int IntegerPartOffset = 4;

        /// <summary>constant (the position of F value)</summary>
        private const int FractionalPartOffset = 0;

        /// <summary>constant (It has a code range that adopts the original day as the base, such as January 1, 1900 to February 7th, 2036)</summary>
        private const UInt32 TimeTBorder = 2650752000;

        /// <summary>constant (BASE 1900)</summary>
        private const Int64 BaseTicks1900 = 599266080000000000L;

        /// <summary>constant (BASE 2036)</summary>
        private const Int64 BaseTicks2036 = 642215752960000000L;

        /// <summary>constant (Min UTC)</summary>
        private const Int64 MinTicks = 625773600000000000L;

        /// <summary>constant (Max UTC)</summary>
        private const Int64 MaxTicks = 668723272960000000L;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitExtractorTime" /> class.
        /// </summary>
        /// <param name="bitOffset">The bit offset.</param>
        /// <param name="defaultData">The default data.</param>
        /// <exception cref="System.ArgumentException">For Time type, BitOffset should be a multiple of 8. BitOffset was {bitOffset}</exception>
        public BitExtractorTime(int bitOffset, byte[] defaultData = null)
            : base(BitExtractorTime.TimeBitLength, bitOffset, defaultData)
        {
            if (bitOffset % 8 != 0)
            {
                throw new ArgumentException($"For Time type, BitOffset should be a multiple of 8. BitOffset was {bitOffset}");
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Not supported {value.GetType().Name}</exception>
        public override void SetValue(object value)
        {
            if (value is DateTime)
            {
                this.SetValue((DateTime)value);
                return;
            }

            throw new ArgumentException("Not supported " + value.GetType().Name);
        }

        /// <summary>
        /// Extracts this instance.
        /// </summary>
        /// <returns></returns>
        protected override object Extract()
        {
            var fValue = BitConverter.ToUInt32(this.Data, this.ByteOffset + TimeByteSize / 2);
            var iValue = BitConverter.ToUInt32(this.Data, this.ByteOffset);
            return new DateTime((fValue < TimeTBorder ? BaseTicks2036 : BaseTicks1900) + ConvertIValueToTicks(fValue) + ConvertFValueToTicks(iValue));
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="date">The date.</param>
        private void SetValue(DateTime date)
        {
            if ((date.Ticks < MinTicks) || (date.Ticks > MaxTicks))
            {
                DebugLog.Output("For Time type, specify 1984/01/01 00:00:00.000 ~ 2120/02/07 06:28:16.000", LogLevels.CRIT);
                return;
            }

            if (date.Ticks != MaxTicks)
            {
                var date1 = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
                Int64 baseTime = ConvertTicksToIValue(date.Ticks) < TimeTBorder ? BaseTicks2036 : BaseTicks1900;
                UInt32 iValue = ConvertTicksToIValue(date1.Ticks - baseTime);
                UInt32 fValue = ConvertTicksToFValue(date.Ticks - date1.Ticks);
                Byte[] iBytes = BitConverter.GetBytes(iValue);
                Byte[] fBytes = BitConverter.GetBytes(fValue);
                for (int i = 0; i < 4; i++)
                {
                    this.Data[this.ByteOffset + TimeByteSize / 2 + i] = iBytes[i];
                    this.Data[this.ByteOffset + i] = fBytes[i];
                }
            }
            else
            {
                this.Data[this.ByteOffset] = 255;
                this.Data[this.ByteOffset + 1] = 255;
                this.Data[this.ByteOffset + 2] = 255;
                this.Data[this.ByteOffset + 3] = 255;
                this.Data[this.ByteOffset + 4] = 255;
                this.Data[this.ByteOffset + 5] = 67;
                this.Data[this.ByteOffset + 6] = 255;
                this.Data[this.ByteOffset + 7] = 157;
            }
        }

        /// <summary>
        /// Converts the integer value to ticks.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private Int64 ConvertIValueToTicks(UInt32 value)
        {
            return value * 10000000L;
        }

        /// <summary>
        /// Converts the f value to ticks.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private Int64 ConvertFValueToTicks(UInt32 value)
        {
            return value * 10000000L / 0xFFFFFFFF;
        }

        /// <summary>
        /// Converts the ticks to integer value.
        /// </summary>
        /// <param name="ticks">The ticks.</param>
        /// <returns></returns>
        private UInt32 ConvertTicksToIValue(Int64 ticks)
        {
            return (UInt32)(ticks / 10000000L);
        }

        /// <summary>
        /// Converts the ticks to f value.
        /// </summary>
        /// <param name="ticks">The ticks.</param>
        /// <returns></returns>
        private UInt32 ConvertTicksToFValue(Int64 ticks)
        {
            return (UInt32)(0xFFFFFFFF * ticks / 10000000L);
        }
    }
}
