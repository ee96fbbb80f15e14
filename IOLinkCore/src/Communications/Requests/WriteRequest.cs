/*
 * Builds the ALWRITEREQ frame for an ISDU write: the Header, the index high byte first, the
 * subindex, a one-byte data length, then the data.
 */
namespace IOLinkCore.Communications.Requests
{
    /// <summary>
    /// ISDU Write（ALWRITEREQ）の送信Dataクラス
    /// </summary>
    public static class WriteRequest
    {
        /// <summary>
        /// データ以外の長さ: Header + Index(2, BigEndian) + Subindex(1) + データ長(1)
        /// </summary>
        private const ushort FixedLength = Header.HeaderSize + 4;

        internal static byte[] Create(int index, int subindex, byte[] data, byte portNum)
        {
            // The data is length-prefixed, as in the ALREADCON reply.
            var requestLength = (ushort) (FixedLength + data.Length);
            Header header = new Header(requestLength, HeaderCommand.ALWRITEREQ, portNum);
            byte[] bytes = new byte[requestLength];
            System.Buffer.BlockCopy(header.Bytes, 0, bytes, 0, Header.HeaderSize);

            bytes[Header.HeaderSize + 0] = (byte) (index >> 8);
            bytes[Header.HeaderSize + 1] = (byte) index;
            bytes[Header.HeaderSize + 2] = (byte) subindex;
            // Worked example: index 0x0010, subindex 0 and data {0xAA, 0xBB} give body bytes 00 10
            // 00 02 AA BB and a frame length of FixedLength + 2.
            bytes[Header.HeaderSize + 3] = (byte) data.Length;
            System.Buffer.BlockCopy(data, 0, bytes, FixedLength, data.Length);

            return bytes;
        }
    }
}
