using AldaTia.CustomControls;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;

using Solriro.Models;
using Solriro.Types;

using System;
using System.Text;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// UDP Broadcast to upload the file 上げるコマンドの基本クラスを表現します。
    /// </summary>
    internal class ConetFileUploadCommand : ConetCommandBase
    {
        /// <summary>
        /// UDP Broadcast to upload the file 上げるコマンドの基本クラスを表現します。
        /// </summary>
        /// <param name="dstId">Set up destination World Di</param>
        /// <param name="srcId">Setting source world di</param>
        /// <param name="param">File receipt command data. Related to the sending you specified.</param>
        /// <param name="security">特定のセキュリティオプションを表す</param>
        /// <param name="encryption">そのグローバルパラメータ設定クラス（パスフレーズ、IV データ）を表す。</param>
        public ConetFileUploadCommand( DeviceId dstId, DeviceId srcId, TSendParameters param, SolriroSecurityArea.TSendParameters security
                                        , AESParameters encryption = null ) :  base( dstId, srcId, security, encryption){
            this.SendParameters = param;
        }

        /// <summary>
        /// UDP Broadcast to upload the file 上げるコマンドの基本クラスを表現します。
        /// </summary>
        /// <param name="responseData">ConetCommandHeadder and Application Data to be sent to the device</param>
        /// <param name="timeStamp">Received time</param>
        public ConetFileUploadCommand( byte[] responseData, System.DateTime timeStamp ) : base( responseData, timeStamp ){
            
        }
        
        /// <summary>
        /// Sending area of the file receipt command.
        /// </summary>
        public TSendParameters SendParameters{ get; set; }
        
        /// <summary>
        /// File receipt command acceptance area.
        /// </summary>
        public TRecvParameters RecvParameters{ get; set; }

        /// <summary>
        /// UDP Broadcast to upload the file 上げるコマンドの基本クラスを表現します。
        /// Structure that calls the request part.
        /// </summary>
        public struct TSendParameters{
            /// <summary>
            /// 機器に送信するファイル情報の種別です
            /// </summary>
            public ConetEnums.FileUploadTypes UploadType { get; set; }

            /// <summary>
            /// ファイルの送信オフセットサイズを指定する
            /// </summary>
            public uint    FragmentOffset { get; set; }

            /// <summary>
            /// ファイルの属性を指定する
            /// </summary>
            public ConetEnums.ConetFileAttribute  FileAttribute { get; set; }

            /// <summary>
            /// ファイルサイズを指定する
            /// </summary>
            public uint    FileSize { get; set; }
            
            /// <summary>
            /// 最終更新日時
            /// </summary>
            public DateTime LastWriteTime { get; set; }

            /// <summary>
            /// 機器側でアップロード先とするファイルのフルパス名を指定する
            /// Unicode文字列のみ
            /// </summary>
            public UInt16  FilePathLength { get; private set; }

            /// <summary>
            /// 機器側でアップロード先とするファイルのフルパス名を指定する
            /// Unicode文字列のみ
            /// </summary>
            public byte[] FilePathBytes { get; private set; }

            /// <summary>
            /// 送信するファイルフラグメントのデータサイズを指定する
            /// </summary>
            public ushort DataSize { get; set; }

            /// <summary>
            /// 送信するファイルフラグメントのデータを加算したチェックサム
            /// 加算対象はFileDataのみ
            /// </summary>
            public short   DataSum { get; set; }

            /// <summary>
            /// 送信するデータ
            /// </summary>
            public byte[] Data { get; set; }
            
            /// <summary>
            /// 機器側でアップロード先とするファイルのフルパス名を指定する
            /// Unicode文字列のみ
            /// </summary>
            /// <param name="path">Unicode string</param>
            /// <param name="encoding">Encoding information</param>
            public void SetFilePath( string path, Encoding encoding ){
                byte[] filePath = encoding.GetBytes( path );
                this.FilePathLength = (ushort)filePath.Length;
                this.FilePathBytes = filePath;
            }
        }
        
        /// <summary>
        /// UDP Broadcast to upload the file 上げるコマンドの基本クラスを表現します。
        /// Structure that answers the response part.
        /// </summary>
        public struct TRecvParameters{
            /// <summary>
            /// File transfer status code
            /// </summary>
            public ConetEnums.ConetFileErrorCode  ResultStatus { get; set; }

            /// <summary>
            ///フラグメントサイズ
            /// </summary>
            public ushort FragmentSize { get; set; }
        }
        
        /// <summary>
        /// レスポンスのヘッダが本コマンドのものか判定する
        /// </summary>
        public static bool ValidResponse( byte[] response ){
            if( response[0] == 0x88 && response[1] == 0x30 
                && response[2] == 0x11 && response[3] == 0x10 ){
                return true;
            } else {
                return false;
            }
        }

        public override ConetEnums.ConetCommandCode GetCommandCode(){
            return ConetEnums.ConetCommandCode.FileUpload;
        }

        protected override byte[] GetRequestDataBytes(){
            using( CustomMemoryStream memory = new CustomMemoryStream( true ) ){
                memory.Write( (byte)SendParameters.UploadType );
                memory.Write( SendParameters.FragmentOffset );
                memory.Write( (byte)SendParameters.FileAttribute );
                memory.Write( SendParameters.FileSize );
                memory.Write( SendParameters.LastWriteTime );
                memory.Write( SendParameters.FilePathLength );
                if( SendParameters.FilePathLength != 0 ){
                    memory.Write( SendParameters.FilePathBytes );
                }
                memory.Write( SendParameters.DataSize );
                memory.Write( SendParameters.DataSum );
                if( SendParameters.DataSize != 0 ){
                    memory.Write( SendParameters.Data );
                }

                return memory.ToArray();
            }
        }
        
        protected override void SetResponseDataBytes( byte[] dataBytes ) {
            using( CustomMemoryStream memory = new CustomMemoryStream( dataBytes, true ) ) {
                TRecvParameters param = new TRecvParameters();

                param.ResultStatus = (ConetEnums.ConetFileErrorCode)(byte)memory.ReadByte();

                param.FragmentSize = memory.ReadToUshort();

                RecvParameters = param;
            }
        }
    }
}
