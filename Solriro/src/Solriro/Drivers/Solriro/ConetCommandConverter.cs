/*
 * Static protocol helpers. One maps the character-code enum to an Encoding. Another pair applies a
 * reversible, chained XOR transform used as "simple encryption" for command bodies. A third pair
 * converts PortInfo to and from a 5-byte layout: a 2-byte number followed by three enum bytes.
 */
using AldaTia.Utilities.Helpers;

namespace Solriro.Drivers.Solriro
{
    using global::Solriro.Types;
    using global::Solriro.Models;
    using global::Solriro.Models.Managers;

    /// <summary>
    /// コマンド変換クラス
    /// </summary>
    public static class ConetCommandConverter
    {
        /// <summary>
        /// CDE暗号化方式のIvの値
        /// </summary>
        static readonly byte CdeIv = 0x5a;

        /// <summary>
        /// CDE暗号化方式のPovの値
        /// </summary>
        static readonly int CdePov = 0x07;

        /// <summary>
        /// 文字コード情報を、Enumで取得する
        /// </summary>
        /// <param name="code">文字コードEnum</param>
        /// <returns>文字コード情報</returns>
        public static System.Text.Encoding GetEncoding( this ConetEnums.CharacterCodes code ){
            // Any value not listed falls back to Shift_JIS, the same result as asking for it
            // explicitly.
            switch( code ){
                case ConetEnums.CharacterCodes.Shift_JIS:
                    return System.Text.Encoding.GetEncoding( "Shift_JIS" );

                case ConetEnums.CharacterCodes.UTF_16:
                    return System.Text.Encoding.Unicode;

                case ConetEnums.CharacterCodes.UTF_8:
                    return System.Text.Encoding.UTF8;

                default:
                    return System.Text.Encoding.GetEncoding( "Shift_JIS" );
            }
        }

        /// <summary>
        /// 簡易暗号方式で暗号化する
        /// </summary>
        /// <param name="dataBytes">暗号化前のバイト配列</param>
        /// <returns>暗号化されたバイト配列</returns>
        public static byte[] EncryptSimpleEncryption(byte[] dataBytes)
        {
            byte[] encryptedBytes = new byte[dataBytes.Length];

            // dataBytes[0] is read unconditionally, so an empty array throws
            // IndexOutOfRangeException instead of returning an empty result.
            encryptedBytes[0] = (byte)(CdeIv ^ dataBytes[0]);

            for (int i = 1; i < dataBytes.Length; i++)
            {
                // Each output byte chains the previous ciphertext byte, and the position key i*7
                // is truncated to a byte. For example, input {0x01,0x02} gives e0 = 0x5A^0x01 =
                // 0x5B and e1 = 0x5B^0x02^0x07 = 0x5E.
                encryptedBytes[i] = (byte)(encryptedBytes[i - 1] ^ dataBytes[i] ^ (byte)(i * CdePov));
            }

            return encryptedBytes;
        }

        /// <summary>
        /// 簡易暗号方式で複合化する
        /// </summary>
        /// <param name="encryptedBytes">暗号化されたバイト配列</param>
        /// <returns>暗号化前のバイト配列</returns>
        public static byte[] DecryptSimpleEncryption(byte[] encryptedBytes)
        {
            byte[] decryptedBytes = new byte[encryptedBytes.Length];

            for (int i = encryptedBytes.Length - 1; i >= 1; i--)
            {
                // Each plaintext byte depends only on ciphertext bytes, so the loop direction does
                // not matter. Reversing the example {0x5B,0x5E} gives d1 = 0x5E^0x07^0x5B = 0x02.
                decryptedBytes[i] = (byte)(encryptedBytes[i] ^ (byte)(i * CdePov) ^ encryptedBytes[i - 1]);
            }

            // The first byte is undone with the fixed initial value alone; like encryption, an
            // empty input throws here.
            decryptedBytes[0] = (byte)(encryptedBytes[0] ^ CdeIv);

            return decryptedBytes;
        }
        
        /// <summary>
        /// ポート情報に変更する
        /// </summary>
        /// <param name="bytes">変換したいバイト配列</param>
        public static PortInfo BytesToPortInfo( byte[] bytes ){
            using( var memory = new AldaTia.CustomControls.CustomMemoryStream( bytes, true ) ){
                var portInfo = new PortInfo();
                // Reads fields in the same order that PortInfoToByte writes them.
                portInfo.Number = memory.ReadToUshort();
                portInfo.CommMethod = (ConetEnums.CommunicationProtocols)(byte)memory.ReadByte();
                portInfo.OpenMethod = (ConetEnums.OpenMethodTypes)(byte)memory.ReadByte();
                portInfo.ProtocolType = (ConetEnums.ProtocolTypes)(byte)memory.ReadByte();
                return portInfo;
            }
        }

        /// <summary>
        /// ポート情報を配列に変更する
        /// </summary>
        /// <param name="port">変換するポート情報</param>
        public static byte[] PortInfoToByte( PortInfo port ){
            // This placeholder is replaced by the list contents on success. On any exception the
            // method logs and returns null, so callers must check for null.
            byte[] bytes = new byte[5];

            System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();

            try{
                //ポート番号
                list.AddRange( ConvertHelper.ToBytes( port.Number, true ) );
                //通信プロトコル
                list.Add( (byte)port.CommMethod );
                //オープン方式
                list.Add( (byte)port.OpenMethod );
                //データ転送種別
                list.Add( (byte)port.ProtocolType );

                bytes = list.ToArray();
            }catch (System.Exception){
            	AldaTia.Logs.ConetLog.Print( AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.Console_LogFile, "ポート情報をバイト配列に変換失敗" );
                bytes = null;
            }

            return bytes;
        }
    }
}
