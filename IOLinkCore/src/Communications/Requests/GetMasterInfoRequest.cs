/*
 * Builds the GETMASTERINFO request, which is only the five header bytes addressed to port 0, with
 * length field 5.
 */
namespace IOLinkCore.Communications.Requests
{
    public static class GetMasterInfoRequest
    {
        /// <summary>
        /// 全体の長さ
        /// </summary>
        private const ushort RequestLength = Header.HeaderSize; //Always 0x05

        internal static byte[] Create()
        {
            Header header = new Header(RequestLength, HeaderCommand.GETMASTERINFO, 0);
            return header.Bytes;
        }
    }
}
