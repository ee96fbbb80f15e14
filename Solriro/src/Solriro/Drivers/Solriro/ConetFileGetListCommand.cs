using AldaTia.CustomControls;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;

using Solriro.Models;
using Solriro.Types;

using System;
using System.Collections.Generic;
using System.Text;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    ///UDP ブロードキャストは 指定したパスのファイル一覧取得 コマンドの基本クラスを表現します。
    /// </summary>
    internal class ConetFileGetListCommand : ConetCommandBase
    {
        /// <summary>
        /// UDP broadcast gets the 指定したパスのファイル一覧取得 command files and routers basic class that expresses.
        /// </summary>
        /// <param name="dstId">Set up destination World Di</param>
        /// <param name="param">File receipt command data. Related to the sending you specified.</param>
        /// <param name="srcId">Setting source world di</param>
        /// <param name="security">Represents a specific security option</param>
        /// <param name="encryption">Represents the global parameter setting class (passphrase and IV data).</param>
        public ConetFileGetListCommand( DeviceId dstId, DeviceId srcId, TSendParameters param, SolriroSecurityArea.TSendParameters security
                                        , AESParameters encryption = null ) :  base( dstId, srcId, security, encryption){
            this.SendParameters = param;
        }
        

        /// <summary>
        /// UDP broadcast gets the 指定したパスのファイル一覧取得 command files and routers basic class that expresses.
        /// </summary>
        /// <param name="responseData">ConetCommandHeadder and Application Data to be sent to the device</param>
        /// <param name="timeStamp">Received time</param>
        public ConetFileGetListCommand( byte[] responseData, System.DateTime timeStamp ) : base( responseData, timeStamp ){
            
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
        /// UDP broadcast gets the 指定したパスのファイル一覧取得 command files and routers basic class that expresses.
        /// Structure that calls the request part.
        /// </summary>
        public struct TSendParameters{
            /// <summary>
            /// 取得一覧の先頭Indexを指定する
            /// </summary>
            public ushort ListIndex { get; set; }
            /// <summary>
            /// 最大で一度に取得する件数を指定する
            /// </summary>
            public byte   CountToRead { get; set; }
            /// <summary>
            /// フルパスで指定するファイルまたはフォルダ。
            /// Unicode文字列
            /// </summary>
            public ushort FilePathLength { get; private set; }
            /// <summary>
            /// フルパスで指定するファイルまたはフォルダ。
            /// Unicode文字列
            /// </summary>
            public byte[] FilePathBytes { get; private set; }
            
            /// <summary>
            /// フルパスで指定するファイルまたはフォルダ。
            /// Unicode文字列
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
        /// UDP broadcast gets the 指定したパスのファイル一覧取得 command files and routers basic class that expresses.
        /// Structure that answers the response part.
        /// </summary>
        public struct TRecvParameters{
            /// <summary>
            /// File transfer status code
            /// </summary>
            public ConetEnums.ConetFileErrorCode  ResultStatus { get; set; }
            /// <summary>
            /// 取得結果の個数
            /// </summary>
            public byte Count { get; set; }
            /// <summary>
            /// ファイル情報
            /// </summary>
            public List<TFileInformation> FileInfomations { get; set; }
        }

        public struct TFileInformation{
            /// <summary>
            /// File attribute
            /// </summary>
            public ConetEnums.ConetFileAttribute FileAttribute { get; set; }

            /// <summary>
            /// File size (in bytes)
            /// </summary>
            public UInt32 FileSize { get; set; }

            /// <summary>
            /// 最終更新日時
            /// </summary>
            public DateTime LastWriteTime { get; set; }

            /// <summary>
            /// ファイル名のバイト長
            /// </summary>
            public ushort FileNameLength { get; set; }

            /// <summary>
            /// ファイル名のバイト配列
            /// </summary>
            public byte[] FileNameBytes { get; set; }
        }
        
        /// <summary>
        /// レスポンスのヘッダが本コマンドのものか判定する
        /// </summary>
        public static bool ValidResponse( byte[] response ){
            if( response[0] == 0x88 && response[1] == 0x30 
                && response[2] == 0x15 && response[3] == 0x10 ){
                return true;
            } else {
                return false;
            }
        }
        

        public override ConetEnums.ConetCommandCode GetCommandCode(){
            return ConetEnums.ConetCommandCode.FileGetList;
        }

        protected override byte[] GetRequestDataBytes(){
            using( CustomMemoryStream memory = new CustomMemoryStream( true ) ){
                memory.Write( SendParameters.ListIndex );
                memory.Write( SendParameters.CountToRead );
                memory.Write( SendParameters.FilePathLength );
                memory.Write( SendParameters.FilePathBytes );

                return memory.ToArray();
            }
        }

        protected override void SetResponseDataBytes( byte[] dataBytes ) {
            using( CustomMemoryStream memory = new CustomMemoryStream( dataBytes, true ) ) {
                TRecvParameters param = new TRecvParameters();
                List<TFileInformation> fileinfo = new List<TFileInformation>();
                                
                param.ResultStatus = (ConetEnums.ConetFileErrorCode)(byte)memory.ReadByte();

                if( param.ResultStatus == ConetEnums.ConetFileErrorCode.Success ){
                    param.Count = (byte)memory.ReadByte();

                    for( int i =0; i < param.Count; i++ ){
                        TFileInformation temp = new TFileInformation();
                        temp.FileAttribute = (ConetEnums.ConetFileAttribute)(byte)memory.ReadByte();
                        temp.FileSize = memory.ReadToUint( true );
                        temp.LastWriteTime = memory.ReadToDateTime( true );
                        temp.FileNameLength = memory.ReadToUshort();
                        temp.FileNameBytes = memory.Read( temp.FileNameLength );

                        fileinfo.Add( temp );
                    }
                    
                    param.FileInfomations = fileinfo;
                }
                RecvParameters = param;
            }
        }
    }
}
