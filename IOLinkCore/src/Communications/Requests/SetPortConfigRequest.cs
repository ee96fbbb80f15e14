/*
 * Serialises a PortConfig into a SETPORTCONFIG frame: the Header, then 31 configuration bytes at
 * the offsets the GetPortConfig reply uses after its result byte. Multi-byte values are written
 * most significant byte first. Byte 8 carries either the validation-and-backup type or the
 * inspection level, chosen by the caller.
 */
using System.Text;

namespace IOLinkCore.Communications.Requests
{
    /// <summary>
    /// SetPortConfigの送信Dataクラス
    /// Bodyは GetPortConfig応答の [1]～[31] と同じ配置（先頭のResultを除く）。
    /// ヘッダーのPort（byte 4）からの32バイトが、CC-Linkの16ワード設定ブロックになる。
    /// </summary>
    public static class SetPortConfigRequest
    {
        /// <summary>
        /// 全体の長さ
        /// </summary>
        private const ushort RequestLength = Header.HeaderSize + 31; //Always 0x24

        /// <summary>
        /// ポート設定の送信データ作成
        /// </summary>
        /// <param name="config">ポート設定</param>
        /// <param name="portNum">ポート番号</param>
        /// <param name="isValidationAndBackup">byte 8 に true: ValidationAndBackupType（CC-Link）, false: InspectionLevel</param>
        internal static byte[] Create(PortConfig config, byte portNum, bool isValidationAndBackup)
        {
            Header header = new Header(RequestLength, HeaderCommand.SETPORTCONFIG, portNum);
            byte[] bytes = new byte[RequestLength];
            System.Buffer.BlockCopy(header.Bytes, 0, bytes, 0, Header.HeaderSize);

            // Offsets of the GetPortConfig body; body byte n is frame byte 4 + n.
            const int o = Header.HeaderSize - 1;
            bytes[o + 1] = (byte) config.PortModeDetails;
            bytes[o + 2] = (byte) config.TargetMode;
            bytes[o + 3] = (byte) config.CRID;
            bytes[o + 4] = (byte) config.DSConfig;
            bytes[o + 5] = config.Synchronisation;
            // FunctionID is split high byte first, so 0x1234 gives 12 then 34.
            bytes[o + 6] = (byte) (config.FunctionID >> 8);
            bytes[o + 7] = (byte) config.FunctionID;
            bytes[o + 8] = isValidationAndBackup ? (byte) config.ValidationAndBackupType : (byte) config.InspectionLevel;
            bytes[o + 9] = (byte) (config.VendorID >> 8);
            bytes[o + 10] = (byte) config.VendorID;
            // DeviceID fills three bytes, so bits above 24 are not sent; 0x0A0B0C gives 0A 0B 0C.
            bytes[o + 11] = (byte) (config.DeviceID >> 16);
            bytes[o + 12] = (byte) (config.DeviceID >> 8);
            bytes[o + 13] = (byte) config.DeviceID;
            // The serial number starts at body byte 14, and 30 is the next field; a shorter UTF-8
            // string leaves the bytes after it zero from the array allocation.
            byte[] serialNumber = Encoding.UTF8.GetBytes(config.SerialNumber);
            System.Buffer.BlockCopy(serialNumber, 0, bytes, o + 14, serialNumber.Length);
            bytes[o + 30] = config.InputLength;
            bytes[o + 31] = config.OutputLength;

            return bytes;
        }
    }
}
