using AldaTia.CustomControls;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;

using Solriro.Models;
using Solriro.Types;

using System;
using System.Linq;
using System.Text;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    ///UDP broadcast download ファイル下り指定されたファイルのコマンドの基本クラスを表現します。
    /// </summary>
    internal class ConetFileDownloadCommand : ConetCommandBase
    {
        /// <summary>
        /// The UDP broadcast download ファイル下り指定されたファイルのコマンドの基本クラスを表現します。
        /// </summary>
        /// <param name="dstId">Set up destination World Di</param>
        /// <param name="srcId">Setting source world di</param>
        /// <param name="param">File receipt command data. Related to the sending you specified.</param>
        /// <param name="security">特定のセキュリティオプションを表す</param>
        /// <param name="encryption">そのグローバルパラメータ設定クラス（パスフレーズ、IV データ）を表す。</param>
        public ConetFileDownloadCommand( DeviceId dstId, DeviceId srcId, TSendParameters param, SolriroSecurityArea.TSendParameters security
                                        , AESParameters encryption = null ) :  base( dstId, srcId, security, encryption){
            this.SendParameters = param;
        }

        
        /// <summary>
        /// The UDP broadcast download ファイル下り指定されたファイルのコマンドの基本クラスを表現します。
        /// レスポンス部です。
        /// </summary>
        /// <param name="responseData">ConetCommandHeadder and Application Data to be sent to the device</param>
        /// <param name="timeStamp">Received time</param>
        public ConetFileDownloadCommand( byte[] responseData, System.DateTime timeStamp ) : base( responseData, timeStamp ){
            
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
        /// The UDP broadcast download ファイル下り指定されたファイルのコマンドの基本クラスを表現します。
        /// リクエスト部を呼び出す構造体です。
        /// </summary>
        public struct TSendParameters{
            /// <summary>
            /// Specify the uploaded file fragment offset size.
            /// </summary>
            public uint    FragmentOffset { get; set; }

            /// <summary>
            /// You can specify the upload file fragment size.
            /// If you specify 0, hardware specifier The upload file fragment size defines the size.
            /// </summary>
            public ushort  FragmentSize { get; set; }

            /// <summary>
            /// Setting the headquarters (Nare's default settings ) file that I have made the upload destination on the device side .
            /// Unicode character string only .
            /// </summary>
            public ushort FilePathLength { get; private set; }

            /// <summary>
            /// Setting the headquarters (Nare's default settings ) file that I have made the upload destination on the device side .
            /// Unicode character string only .
            /// </summary>
            public byte[] FilePathBytes { get; private set; }
            
            /// <summary>
            /// Setting the headquarters (Nare's default settings ) file that I have made the upload destination on the device side .
            /// Unicode character string only .
            /// </summary>
            /// <param name="path">Unicode character string</param>
            /// <param name="encoding">Encoding information</param>
            public void SetFilePath( string path, Encoding encoding ){
                byte[] filePath = encoding.GetBytes( path );
                this.FilePathLength = (ushort)filePath.Length;
                this.FilePathBytes = filePath;
            }
        }

        /// <summary>
        ///UDP broadcast download ファイル下り指定されたファイルのコマンドの基本クラスを表現します。
        /// レスポンス部を呼び出す構造体です。
        /// </summary>
        public struct TRecvParameters{
            /// <summary>
            /// File transfer status code
            /// </summary>
            public ConetEnums.ConetFileErrorCode  ResultStatus { get; set; }
            /// <summary>
            /// File attribute
            /// </summary>
            public ConetEnums.ConetFileAttribute  FileAttribute { get; set; }
            /// <summary>
            /// File size (in bytes)
            /// </summary>
            public uint    FileSize { get; set; }
            
            /// <summary>
            /// 最終更新日時
            /// </summary>
            public DateTime LastWriteTime { get; set; }

            /// <summary>
            /// ダウンロードしたファイルのフラグメントデータサイズ
            /// </summary>
            public ushort  DataSize { get; set; }
            /// <summary>
            /// ダウンロードしたファイルのフラグメントデータを加算したチェックサム
            /// 加算対象はFileDataのみ
            /// </summary>
            public short   DataSum { get; set; }
            /// <summary>
            /// ダウンロードしたファイルのフラグメントデータ
            /// </summary>
            public byte[] Data { get; set; }
        }
        
        /// <summary>
        /// レスポンスのヘッダが本コマンドのものか判定する
        /// </summary>
        public static bool ValidResponse( byte[] response ){
            if( response[0] == 0x88 && response[1] == 0x30 
                && response[2] == 0x13 && response[3] == 0x10 ){
                return true;
            } else {
                return false;
            }
        }
        

        public override ConetEnums.ConetCommandCode GetCommandCode(){
            return ConetEnums.ConetCommandCode.FileDownload;
        }

        protected override byte[] GetRequestDataBytes(){
            using( CustomMemoryStream memory = new CustomMemoryStream( true ) ){
                memory.Write( SendParameters.FragmentOffset );
                memory.Write( SendParameters.FragmentSize );
                memory.Write( SendParameters.FilePathLength );
                memory.Write( SendParameters.FilePathBytes );

                return memory.ToArray();
            }
        }
        
        protected override void SetResponseDataBytes( byte[] dataBytes ) {
            using( CustomMemoryStream memory = new CustomMemoryStream( dataBytes, true ) ) {
                TRecvParameters param = new TRecvParameters();

                param.ResultStatus = (ConetEnums.ConetFileErrorCode)(byte)memory.ReadByte();

                if( param.ResultStatus == ConetEnums.ConetFileErrorCode.Success ){
                    param.FileAttribute = (ConetEnums.ConetFileAttribute)(byte)memory.ReadByte();
                    param.FileSize = memory.ReadToUint();
                    param.LastWriteTime = memory.ReadToDateTime( true );
                    param.DataSize = memory.ReadToUshort();
                    param.DataSum = memory.ReadToShort();
                    param.Data = memory.Read( param.DataSize  );
                    
                    // 加算によるチェック
                    short sumValue = param.DataSum;
                    param.Data.ToList().ForEach( x => {
                        sumValue += x;
                    });

                    if( sumValue != 0 ){
                        param.ResultStatus = ConetEnums.ConetFileErrorCode.CheckSum;
                    }
                }
                RecvParameters = param;
            }
        }
    }
}
