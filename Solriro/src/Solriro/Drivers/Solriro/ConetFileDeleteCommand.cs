using AldaTia.CustomControls;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;

using Solriro.Models;
using Solriro.Types;

using System.Text;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// フルパスネームで指定されたファイル、およびフォルダを削除する
    /// リクエストの仕事です。
    /// </summary>
    internal class ConetFileDeleteCommand : ConetCommandBase
    {
        /// <summary>
        /// フルパスネームで指定されたファイル、およびフォルダを削除する
        /// リクエストの仕事です。
        /// </summary>
        /// <param name="dstId">Set up destination World Di</param>
        /// <param name="srcId">Setting source world di</param>
        /// <param name="param">File receipt command data. Related to the sending you specified.</param>
        /// <param name="security">特定のセキュリティオプションを表す</param>
        /// <param name="encryption">そのグローバルパラメータ設定クラス（パスフレーズ、IV データ）を表す。</param>
        public ConetFileDeleteCommand( DeviceId dstId, DeviceId srcId, TSendParameters param, SolriroSecurityArea.TSendParameters security
                                        , AESParameters encryption = null ) :  base( dstId, srcId, security, encryption){
            this.SendParameters = param;
        }

        /// <summary>
        /// フルパスネームで指定されたファイル、およびフォルダを削除する
        /// レスポンスの仕事です。
        /// </summary>
        /// <param name="responseData">ConetCommandHeadder and Application Data to be sent to the device</param>
        /// <param name="timeStamp">Received time</param>
        public ConetFileDeleteCommand( byte[] responseData, System.DateTime timeStamp ) : base( responseData, timeStamp ){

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
        /// A command to delete the file specified by the full path name, and folder
        /// This is a request
        /// </summary>
        public struct TSendParameters{
            /// <summary>
            /// Specify the Unicode character string byte length of a full path to a file or folder.
            /// </summary>
            public ushort FilePathLength { get; private set; }

            /// <summary>
            /// Fullpath only remove the file or folder. Unicode character string
            /// </summary>
            public byte[] FilePathBytes { get; private set; }
            
            /// <summary>
            /// A command to delete the file specified by the full path name, and folder
            /// </summary>
            /// <param name="path">Fullpath only remove the file or folder. Unicode character string</param>
            /// <param name="encoding">Encoding information</param>
            public TSendParameters( string path, Encoding encoding ) : this(){
                byte[] pathByte = encoding.GetBytes( path );
                this.FilePathLength = (ushort)pathByte.Length;
                this.FilePathBytes = pathByte;
            }
        }

        /// <summary>
        /// A command to delete the file specified by the full path name, and folder
        /// This is the response
        /// </summary>
        public struct TRecvParameters
        {
            /// <summary>
            /// File transfer status code
            /// </summary>
            public ConetEnums.ConetFileErrorCode ResultStatus { get; set; }
        }
        
        /// <summary>
        /// レスポンスのヘッダが本コマンドのものか判定する
        /// </summary>
        public static bool ValidResponse( byte[] response ){
            if( response[0] == 0x88 && response[1] == 0x30 
                && response[2] == 0x17 && response[3] == 0x10 ){
                return true;
            } else {
                return false;
            }
        }

        public override ConetEnums.ConetCommandCode GetCommandCode(){
            return ConetEnums.ConetCommandCode.FileDelete;
        }

        protected override byte[] GetRequestDataBytes(){
            using( CustomMemoryStream memory = new CustomMemoryStream( true ) ){
                memory.Write( SendParameters.FilePathLength );
                memory.Write( SendParameters.FilePathBytes );

                return memory.ToArray();
            }
        }
        
        protected override void SetResponseDataBytes( byte[] dataBytes ) {
            using( CustomMemoryStream memory = new CustomMemoryStream( dataBytes, true ) ) {
                TRecvParameters param = new TRecvParameters();

                param.ResultStatus = (ConetEnums.ConetFileErrorCode)(byte)memory.ReadByte();
                
                RecvParameters = param;
            }
        }
    }
}
