/*
 * Exposes fixedLength bytes at a byte-aligned offset as text such as "0x01 0xAB". Extract formats
 * each byte as uppercase hex, and SetValue parses that format back into the bytes.
 */
using System;
using System.Linq;
using System.Text;

namespace BelriNor.Utilities.BitExtractors
{
    public class BitExtractorOctetString : BitExtractorBase
    {
        private int fixedLength;

        /// <summary>
        /// The base constructor runs first with fixedLength * 8, so a fixedLength of 0 or less
        /// already fails there with the BitLength message.
        /// </summary>
        public BitExtractorOctetString(int fixedLength, int bitOffset, byte[] defaultData = null) : base(fixedLength * 8, bitOffset, defaultData)
        {
            if (fixedLength < 1)
            {
                throw new ArgumentException(string.Format("For OctetString type, specify greater than 0 for FixedLength. FixedLength was {0}", fixedLength));
            }
            if (bitOffset % 8 != 0)
            {
                throw new ArgumentException(string.Format("For OctetString type, BitOffset should be a multiple of 8. BitOffset was {0}", bitOffset));
            }
            this.fixedLength = fixedLength;
        }

        public override void SetValue(object value)
        {
            if (value is string)
            {
                SetValue((string)value);
                return;
            }
            throw new ArgumentException("Not supported " + value.GetType().Name);
        }

        protected override object Extract()
        {
            StringBuilder sb = new StringBuilder();
            // Reads every byte in the range, so Data must reach ByteOffset + fixedLength or
            // indexing throws.
            for (int i = ByteOffset; i < ByteOffset + fixedLength; i++)
            {
                sb.Append("0x" + Data[i].ToString("X2"));

                if (i != ByteOffset + fixedLength - 1)
                {
                    sb.Append(" ");
                }
            }
            return sb.ToString();
        }

        private void SetValue(string value)
        {
            // Removes every "0x", then splits on single spaces and parses each token as base-16.
            value = value.Replace("0x", string.Empty);
            byte[] dataBytes = value.Split(' ').Select(hex => Convert.ToByte(hex, 16)).ToArray();

            // Example: "0x01 0x02" with fixedLength 4 writes 01 02 00 00. Tokens past fixedLength
            // are ignored, and positions past the end of Data are skipped.
            for (int i = 0; i < fixedLength; i++)
            {
                int dataOffset = ByteOffset + i;
                if (dataOffset < Data.Length)
                {
                    Data[dataOffset] = i < dataBytes.Length ? dataBytes[i] : (byte)0;
                }
            }
        }
    }
}
