using System;
using System.Text;

namespace IOLinkCore.Commons.BitExtractors
{
    /// <summary>
    /// bit extractor of String type
    /// </summary>
    public class BitExtractorString : BitExtractorBase
    {
        /// <summary>the character encoding</summary>
        private Encoding encoding = null;

        /// <summary>the fixed length</summary>
        private int fixedLength = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitExtractorString" /> class.
        /// </summary>
        /// <param name="fixedLength">Length of the fixed.</param>
        /// <param name="bitOffset">The bit offset.</param>
        /// <param name="encoding">The encoding.</param>
        /// <param name="defaultData">The default data.</param>
        /// <exception cref="System.ArgumentException">
        /// For String type, specify greater than 0 for FixedLength. FixedLength was {fixedLength}
        /// or
        /// For String type, BitOffset should be a multiple of 8. BitOffset was {bitOffset}
        /// </exception>
        public BitExtractorString(int fixedLength, int bitOffset, Encoding encoding, byte[] defaultData = null)
            : base(fixedLength * 8, bitOffset, defaultData)
        {
            if (fixedLength < 1)
            {
                throw new ArgumentException($"For String type, specify greater than 0 for FixedLength. FixedLength was {fixedLength}");
            }

            // Byte alignment is required because the text is copied as whole bytes starting at
            // ByteOffset.
            if (bitOffset % 8 != 0)
            {
                throw new ArgumentException($"For String type, BitOffset should be a multiple of 8. BitOffset was {bitOffset}");
            }

            this.encoding = encoding;
            this.fixedLength = fixedLength;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Not supported {value.GetType().Name}</exception>
        public override void SetValue(object value)
        {
            if (value is String)
            {
                this.SetValue(value.ToString());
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
            // Takes fixedLength bytes, or fewer when Data ends first, so a short buffer yields a
            // shorter string rather than an exception.
            int dataLength = Data.Length - ByteOffset < fixedLength ? Data.Length - ByteOffset : fixedLength;
            Byte[] data = new Byte[dataLength];
            Buffer.BlockCopy(Data, ByteOffset, data, 0, dataLength);
            string value = this.encoding.GetString(data);
            // The text ends at the first NUL, which removes the zero padding that SetValue writes
            // after shorter values.
            int index = value.IndexOf('\0');
            if (index != -1)
            {
                return value.Substring(0, index);
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetValue(string value)
        {
            // Encoded bytes beyond fixedLength are cut off, which can split a multi-byte
            // character. Unused positions are set to 0, and positions past the end of Data are
            // skipped.
            var values = this.encoding.GetBytes(value);
            for (int i = 0; i < this.fixedLength; i++)
            {
                var index = this.ByteOffset + i;
                if (index < Data.Length)
                {
                    Data[index] = i < values.Length ? values[i] : (Byte)0;
                }
            }
        }
    }
}
