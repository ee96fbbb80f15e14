/*
 * Builds the ALREADREQ frame for an ISDU read: the shared Header, then the index high byte first,
 * then the subindex.
 */
namespace IOLinkCore.Communications.Requests
{
    /// <summary>
    /// ISDU Read（ALREADREQ）の送信Dataクラス
    /// </summary>
    public static class ReadRequest
    {
        /// <summary>
        /// 全体の長さ: Header + Index(2, BigEndian) + Subindex(1)
        /// </summary>
        private const ushort RequestLength = Header.HeaderSize + 3; //Always 0x08

        internal static byte[] Create(int index, int subindex, byte portNum)
        {
            Header header = new Header(RequestLength, HeaderCommand.ALREADREQ, portNum);
            byte[] bytes = new byte[RequestLength];
            System.Buffer.BlockCopy(header.Bytes, 0, bytes, 0, Header.HeaderSize);

            // Only the low 16 bits of index are sent, so 0x1234 gives bytes 12 34; the subindex
            // keeps only its low byte.
            bytes[Header.HeaderSize + 0] = (byte) (index >> 8);
            bytes[Header.HeaderSize + 1] = (byte) index;
            bytes[Header.HeaderSize + 2] = (byte) subindex;

            return bytes;
        }
    }
}
