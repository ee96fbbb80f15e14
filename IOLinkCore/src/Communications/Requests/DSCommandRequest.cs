/*
 * Builds a six-byte DS_COMMAND frame for one port: the header followed by the DSCommand value as a
 * single byte.
 */
namespace IOLinkCore.Communications.Requests
{
    public static class DSCommandRequest
    {
        /// <summary>
        /// 全体の長さ
        /// </summary>
        private const ushort RequestLength = Header.HeaderSize + 1; //Always 0x06

        internal static byte[] Create(DSCommand command, byte portNum)
        {
            Header header = new Header(RequestLength, HeaderCommand.DS_COMMAND, portNum);
            byte[] bytes = new byte[RequestLength];

            System.Buffer.BlockCopy(header.Bytes, 0, bytes, 0, Header.HeaderSize);

            // Header.HeaderSize + 0 is byte 5, the only data byte.
            bytes[Header.HeaderSize + 0] = (byte) command;

            return bytes;
        }
    }
}
