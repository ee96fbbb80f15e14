/*
 * Reads and writes a fixed-width text field of fixedLength bytes at a byte-aligned offset, using
 * the encoding given to the constructor. Extract decodes the bytes and stops at the first NUL
 * character. SetValue encodes the string and pads or truncates it to fixedLength bytes.
 */
using IOLinkCore.Commons.Tools;
using System;
using System.Text;

namespace BelriNor.Utilities.BitExtractors
{
    public class BitExtractorString : BitExtractorBase
    {
        private System.Text.Encoding encoding;
        private int fixedLength;

        public BitExtractorString(int fixedLength, int bitOffset, Encoding encoding, byte[] defaultData = null) : base(fixedLength * 8, bitOffset, defaultData)
        {
            if (fixedLength < 1)
            {
                throw new ArgumentException(string.Format("For String type, specify greater than 0 for FixedLength. FixedLength was {0}", fixedLength));
            }
            if (bitOffset % 8 != 0)
            {
                throw new ArgumentException(string.Format("For String type, BitOffset should be a multiple of 8. BitOffset was {0}", bitOffset));
            }
            this.encoding = encoding;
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
            // The copy length is the smaller of Data.Length and fixedLength, and copying starts at
            // ByteOffset, so Data must hold that many bytes after ByteOffset.
            int lenth = Data.Length < this.fixedLength ? Data.Length : this.fixedLength;
            byte[] newData = new byte[lenth];
            Buffer.BlockCopy(Data, ByteOffset, newData, 0, lenth);
            string strData = encoding.GetString(newData);
            // Example: the bytes for "AB" followed by zeros decode to "AB\0\0...", and "AB" is
            // returned.
            int nullTerm = strData.IndexOf('\0');
            if (nullTerm != -1)
            {
                return strData.Substring(0, nullTerm);
            }
            return strData;
        }

        private void SetValue(string value)
        {
            byte[] dataBytes = encoding.GetBytes(value);
            // Encodings longer than fixedLength are cut at fixedLength bytes, which can split a
            // multibyte character. Shorter ones are padded with zero bytes, and positions past the
            // end of Data are skipped.
            for (int i = 0; i < this.fixedLength; i++)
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
