using System;
using System.Linq;
using System.Text;

namespace IOLinkCore.Commons.BitExtractors
{
    /// <summary>
    /// bit extractor of OctetString type
    /// </summary>
    public class BitExtractorOctetString : BitExtractorBase
    {
        /// <summary>the fixed length</summary>
        private int fixedLength = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitExtractorOctetString" /> class.
        /// </summary>
        /// <param name="fixedLength">Length of the fixed.</param>
        /// <param name="bitOffset">The bit offset.</param>
        /// <param name="defaultData">The default data.</param>
        /// <exception cref="System.ArgumentException">
        /// For OctetString type, specify greater than 0 for FixedLength. FixedLength was {fixedLength}
        /// or
        /// For OctetString type, BitOffset should be a multiple of 8. BitOffset was {bitOffset}
        /// </exception>
        public BitExtractorOctetString(int fixedLength, int bitOffset, byte[] defaultData = null)
          : base(fixedLength * 8, bitOffset, defaultData)
        {
            if (fixedLength < 1)
            {
                throw new ArgumentException($"For OctetString type, specify greater than 0 for FixedLength. FixedLength was {fixedLength}");
            }

            // Byte alignment is required because Extract and SetValue work on whole bytes starting
            // at ByteOffset.
            if (bitOffset % 8 != 0)
            {
                throw new ArgumentException($"For OctetString type, BitOffset should be a multiple of 8. BitOffset was {bitOffset}");
            }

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
            // Each byte is written as 0x plus two upper-case hex digits, separated by single
            // spaces, e.g. "0x0A 0xFF". SetValue accepts this form back.
            var val = new StringBuilder();
            for (int i = this.ByteOffset; i < this.ByteOffset + this.fixedLength; i++)
            {
                val.Append("0x" + this.Data[i].ToString("X2"));
                if (i != this.ByteOffset + this.fixedLength - 1)
                {
                    val.Append(" ");
                }
            }

            return val.ToString();
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetValue(string value)
        {
            // Every "0x" is removed, then the text is split on single spaces and each token is
            // parsed as hex; a token that is not hex makes Convert.ToByte throw.
            value = value.Replace("0x", string.Empty);
            var p = value.Split(' ').Select(hex => Convert.ToByte(hex, 16)).ToArray();
            // With fewer bytes than fixedLength the rest is set to 0, extra tokens are ignored,
            // and positions past the end of Data are skipped.
            for (int i = 0; i < this.fixedLength; i++)
            {
                var index = this.ByteOffset + i;
                if (index < Data.Length)
                {
                    Data[index] = i < p.Length ? p[i] : (Byte)0;
                }
            }
        }
    }
}
