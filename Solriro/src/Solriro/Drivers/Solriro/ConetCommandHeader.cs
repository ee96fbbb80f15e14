/*
 * Represents the fixed 40-byte header that starts every command packet. GetBytes serializes it for
 * sending and writes the protocol marker and upper code byte itself. The byte-array constructor
 * parses a received header field by field, in the same order.
 */
namespace Solriro.Drivers.Solriro
{
    using global::Solriro.Models;
    using global::Solriro.Types;
    
    /// <summary>
    /// Commandヘッダー部を扱うクラス
    /// </summary>
    internal class ConetCommandHeader
    {
        /// <summary>
        /// ヘッダー部のサイズ
        /// </summary>
        private enum CommandSize
        {
            /// <summary>
            /// The field widths sum to ConetHeaderSize: 1+2+1+2+12+12+1+1+8 = 40. Because several
            /// members share the value 1, those names are aliases of one enum value.
            /// </summary>
            Header = 1,
            Code = 2,
            Version = 1,
            Size = 2,
            Destination = 12,
            Source = 12,
            Ttl = 1,
            ResponseType = 1,
            Reserved = 8,
        }
        
        /// <summary>
        /// CommandHeaderの全体サイズ
        /// </summary>
        public const int ConetHeaderSize = 40;
        
        /// <summary>
        /// Used when building requests; Reserved may stay null because GetBytes always writes eight
        /// zero bytes instead.
        /// </summary>
        public ConetCommandHeader(){}

        /// <summary>
        /// Expects at least 40 bytes; ConetCommandBase passes exactly ConetHeaderSize bytes.
        /// </summary>
        public ConetCommandHeader( byte[] bytes ){
            SetBytes( bytes );
        }
        
        /// <summary>
        /// 通信規約ヘッダ部
        /// 固定　0x88
        /// </summary>
        public byte Header{ get; set; }
        
        /// <summary>
        /// コマンド上位コード
        /// </summary>
        public ConetEnums.ConetCommandCode CodeTop{ get; private set; }
        
        /// <summary>
        /// コマンド下位コード
        /// </summary>
        public ConetEnums.ConetCommandCode CodeBottom{ get; set; }
        
        /// <summary>
        /// コマンドバージョン
        /// </summary>
        public byte Version{ get; set; }
        
        /// <summary>
        /// Data部Byte数
        /// </summary>
        public ushort Size{ get; set; }
        
        /// <summary>
        /// 送信先アドレス
        /// </summary>
        public DeviceId Destination{ get; set; }
        
        /// <summary>
        /// 送信元アドレス
        /// </summary>
        public DeviceId Source{ get; set; }
        
        /// <summary>
        /// Ttl値
        /// </summary>
        public byte Ttl{ get; set; }
        
        /// <summary>
        /// レスポンスタイプ
        /// </summary>
        public ConetEnums.ResponseTypes ResponseType{ get; set; }
        
        /// <summary>
        /// 予約済み
        /// </summary>
        public byte[] Reserved{ get; set; }
        
        /// <summary>
        /// 送信するバイト列を返す
        /// </summary>
        /// <returns>バイト列</returns>
        public byte[] GetBytes(){
            using( AldaTia.CustomControls.CustomMemoryStream stream = new AldaTia.CustomControls.CustomMemoryStream( true ) ){
                // The Header property is ignored on send; the 0x88 constant is always written.
                stream.Write( BroadcastCommand.WdConetHeader );
                // The upper code is fixed at 0x30 and CodeTop, set only when parsing, is not used.
                // The commands' ValidResponse checks test these bytes (0x88, 0x30, lower code,
                // version 0x10).
                byte[] code = new byte[]{ 0x30, (byte)this.CodeBottom };
                stream.Write( code, 0, 2 );
                stream.Write( this.Version );
                stream.Write( this.Size );
                // DeviceCode must hold at least 12 bytes; only its first 12 are written.
                stream.Write( this.Destination.DeviceCode, 0, 12 );
                stream.Write( this.Source.DeviceCode, 0, 12 );
                stream.Write( this.Ttl );
                stream.Write( (byte)this.ResponseType );
                stream.Write( System.Linq.Enumerable.ToArray( System.Linq.Enumerable.Repeat<byte>( 0x00, 8 ) ) );

                return stream.ToArray();
            }
        }

        /// <summary>
        /// バイト配列情報を設定する
        /// </summary>
        private void SetBytes( byte[] bytes ){
            using (AldaTia.CustomControls.CustomMemoryStream stream = new AldaTia.CustomControls.CustomMemoryStream(bytes, true))
            {
                Header = (byte)stream.ReadByte();
                CodeTop = (ConetEnums.ConetCommandCode)(byte)stream.ReadByte();
                CodeBottom = (ConetEnums.ConetCommandCode)(byte)stream.ReadByte();
                Version = (byte)stream.ReadByte();
                // Size is the data-part byte count that ConetCommandBase later uses when
                // decrypting an official-encryption body.
                Size = stream.ReadToUshort(true);
                Destination = new DeviceId(stream.Read(12));
                Source = new DeviceId(stream.Read(12));
                Ttl = (byte)stream.ReadByte();
                ResponseType = (ConetEnums.ResponseTypes)stream.ReadByte();
                // The eight reserved bytes are kept as read, unlike GetBytes, which always sends
                // zeros.
                Reserved = stream.Read(8);
            }
        }
    }
}
