/*
 * Builds and parses the framed packets shared by every concrete command. To build a request,
 * construct with device ids and security settings, then call GetBytes. It takes the subclass body
 * from GetRequestDataBytes, optionally encrypts it, and writes it after a 40-byte header and a
 * security area. To parse a response, construct with the received bytes, which calls SetResponse.
 * That method reads the header and security area, then hands the body to SetResponseDataBytes
 * either directly or after simple decryption. For official AES encryption it instead keeps the
 * ciphertext until DecryptDataBytes is called with key parameters. Parsing errors set
 * IsAnalysisAbnormalTermination instead of propagating.
 */
using System.IO;
using System.Linq;
using System.Text;

using AldaTia.CustomControls;
using AldaTia.Logs;

using Solriro.Models;
using Solriro.Models.Managers;
using Solriro.Types;

using AldaTia.Utilities.Helpers;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// Conet通信(リクエスト側)命令の基底クラス
    /// </summary>
    internal abstract class ConetCommandBase : BroadcastCommand
    {
        /// <summary>
        /// ヘッダサイズ
        /// </summary>
        protected const ushort ConetHeaderSize = 40;
        
        /// <summary>
        /// コマンドバージョン
        /// </summary>
        protected const byte ConetCommandVersion = 0x00;

        /// <summary>
        /// コマンドバージョン 2nd
        /// </summary>
        protected const byte ConetCommandVersion2nd = 0x10;

        /// <summary>
        /// 送信元デバイスID
        /// </summary>
        private DeviceId srcDeviceId;

        /// <summary>
        /// 送信先デバイスID
        /// </summary>
        private DeviceId dstDeviceId;

        /// <summary>
        /// ヘッダー情報
        /// </summary>
        public ConetCommandHeader Header{ get; private set; }

        /// <summary>
        /// セキュリティ情報
        /// </summary>
        public SolriroSecurityArea SecurityArea{ get; private set; }
        
        /// <summary>
        /// 送信時のセキュリティ情報
        /// </summary>
        private SolriroSecurityArea.TSendParameters sendSecurityParams;
        
        /// <summary>
        /// 暗号化パラメータ
        /// </summary>
        private AESParameters encryptionParams;
        
        /// <summary>
        /// 暗号化されたバイト情報
        /// 暗号化方法が公式の場合は、復号化に必要なパブリックキーを受け取るまで、暗号化されたデータを保持しておく必要がある。
        /// </summary>
        private byte[] encryptedBytes;

        /// <summary>
        /// 異常終了かどうかを返す
        /// </summary>
        public bool IsAnalysisAbnormalTermination{ get; private set; }

        /// <summary>
        /// Returns the low command code byte written into the header; the high code byte is fixed
        /// by ConetCommandHeader.
        /// </summary>
        public abstract ConetEnums.ConetCommandCode GetCommandCode();
        
        /// <summary>
        /// The request constructor only stores its arguments. Missing encryption parameters and
        /// conflicting flags are detected later, in GetBytes.
        /// </summary>
        protected ConetCommandBase( DeviceId dstId, DeviceId srcId, SolriroSecurityArea.TSendParameters security, AESParameters encryption ){
            this.dstDeviceId = dstId;
            this.srcDeviceId = srcId;
            this.sendSecurityParams = security;
            this.encryptionParams = encryption;
        }
        
        protected ConetCommandBase( byte[] responseData, System.DateTime timeStamp ){
            this.ReceivedTimeStamp = timeStamp;
            // SetResponse runs inside the base constructor. The subclass's SetResponseDataBytes
            // therefore executes before the subclass constructor body, and can rely on field
            // initializers but not on anything that body assigns.
            SetResponse( responseData );
        }
        
        public sealed override byte[] GetBytes(){
            byte[] dataBody = new byte[0];
            ushort dataBodySize = 0;

            // With the Null option the body is never built, so the packet is just the header plus
            // the security area, and Size stays 0.
            if( !sendSecurityParams.SecurityOption.HasFlag( ConetEnums.SecurityOptions.Null ) ){
                dataBody = GetRequestDataBytes();
                dataBodySize = (ushort)dataBody.Length;
            }

            // セキュリティオプションRequestチェック
            if( sendSecurityParams.SecurityOption.HasFlag( ConetEnums.SecurityOptions.SimpleEncryption )
                && sendSecurityParams.SecurityOption.HasFlag( ConetEnums.SecurityOptions.OfficialEncryption ) ){
                // 同時指定は未サポート
                throw new System.ArgumentException();
            }

            // 情報漏えい対策
            byte[] encryptedData = dataBody;
            // The check above guarantees at most one of the two encryption flags is set here.
            if( sendSecurityParams.SecurityOption.HasFlag( ConetEnums.SecurityOptions.SimpleEncryption ) ){
                // 簡易暗号化
                encryptedData = ConetCommandConverter.EncryptSimpleEncryption( dataBody );
            } else if( sendSecurityParams.SecurityOption.HasFlag( ConetEnums.SecurityOptions.OfficialEncryption ) ){
                // 公式暗号化
                if( this.encryptionParams == null ){
                    // Official encryption cannot proceed without AES parameters; the exception
                    // propagates to the caller of GetBytes.
                    throw new System.ArgumentException();
                }
                // The IV and the MD5 digest of the plaintext travel in the security area. The
                // receiver needs the IV to decrypt and recomputes the digest to verify, as in
                // DecryptDataBytes.
                sendSecurityParams.InitialVector = this.encryptionParams.IV;
                sendSecurityParams.MACDigest = HashAlgorithmHelper.ComputeHashToBytes( dataBody, HashAlgorithmHelper.HashAlgorithmTypes.MD5 );
                encryptedData = AesEncryptHelper.EncryptToBytes( this.encryptionParams, dataBody );
            }

            dataBody = encryptedData;

            SolriroSecurityArea securityArea = new SolriroSecurityArea( sendSecurityParams );

            ConetCommandHeader header = new ConetCommandHeader();
            header.CodeBottom = GetCommandCode();
            header.Version = ConetCommandVersion2nd;
            // Size records the plaintext body length, not the length of the bytes actually
            // written. DecryptDataBytes passes this value to DecryptToBytes when decrypting a
            // received body.
            header.Size = dataBodySize;
            header.Destination = this.dstDeviceId;
            header.Source = this.srcDeviceId;
            header.Ttl = ConetManager.Instance.Ttl;
            header.ResponseType = ConetEnums.ResponseTypes.Broadcast;

            // The write order (header, security area, body) matches the read order in SetResponse.
            using(CustomMemoryStream stream = new CustomMemoryStream( true )){
                stream.Write( header.GetBytes() );
                stream.Write( securityArea.GetBytes() );
                stream.Write( dataBody );

                return stream.ToArray();
            }
        }

        // 暗号化された情報を復号化し、MACDigest と比較する
        public bool DecryptDataBytes( AESParameters param ){
            // 復号化のためのIV
            param.IV = SecurityArea.RecvParameters.InitialVector;

            // The IV is copied from the received security area into the caller's parameter object
            // before decrypting. The header's Size bounds the decrypted output.
            byte[] decryptedBytes = AesEncryptHelper.DecryptToBytes( param, encryptedBytes, (int)Header.Size );
            // 復号化に失敗
            if( decryptedBytes == null ){
                // Both a failed decryption and a digest mismatch return false without calling the
                // subclass, so RecvParameters keeps its default value.
                return false;
            }             

            // MACDigest比較
            if( !HashAlgorithmHelper.ComputeHashToBytes( decryptedBytes, HashAlgorithmHelper.HashAlgorithmTypes.MD5 ).SequenceEqual( SecurityArea.RecvParameters.MACDigest ) ){
                // 不一致
                return false;
            }

            SetResponseDataBytes( decryptedBytes );
            return true;
        }
        
        protected sealed override void SetResponse( byte[] response ){
            try{
                using(var stream = new CustomMemoryStream( response, true ) ){
                    // The header is always exactly 40 bytes, the size ConetCommandHeader parses.
                    Header = new ConetCommandHeader( stream.Read( ConetHeaderSize ) );
                    // The option byte is peeked and the stream stepped back one byte. The whole
                    // security area, starting with that byte, is then read with an
                    // option-dependent length from GetResponseSize.
                    var securityOption = (ConetEnums.SecurityOptions)(byte)stream.ReadByte();
                    stream.Seek(-1, SeekOrigin.Current );
                    byte[] responseBytes = stream.Read( SolriroSecurityArea.GetResponseSize( securityOption ) );
                    SecurityArea = new SolriroSecurityArea( responseBytes );
                    
                    // 結果がNG
                    if( (byte)SecurityArea.RecvParameters.SecurityResult != 0x00 ){
                        // A nonzero security result ends parsing without reading the body and
                        // without setting IsAnalysisAbnormalTermination, so RecvParameters stays
                        // at its default.
                        return;
                    }
                    
                    // なしでない場合、データ部にバイト配列がある
                    if( !SecurityArea.RecvParameters.SecurityOption.HasFlag( ConetEnums.SecurityOptions.Null ) ){
                        // Everything after the security area is treated as the body, regardless of
                        // the header's Size.
                        byte[] result = stream.ReadToEnd();
                        
                        // セキュリティオプションResponseチェック
                        if( SecurityArea.RecvParameters.SecurityOption.HasFlag( ConetEnums.SecurityOptions.SimpleEncryption ) ){
                            if( SecurityArea.RecvParameters.SecurityOption.HasFlag( ConetEnums.SecurityOptions.OfficialEncryption ) ){
                                // Both encryption flags at once are rejected; the exception is
                                // caught below and reported through IsAnalysisAbnormalTermination.
                                throw new System.ArgumentException();
                            }
                        }
                        
                        if( SecurityArea.RecvParameters.SecurityOption.HasFlag( ConetEnums.SecurityOptions.SimpleEncryption ) ){
                            // 簡易暗号化
                            SetResponseDataBytes( ConetCommandConverter.DecryptSimpleEncryption( result ) );
                        } else if( SecurityArea.RecvParameters.SecurityOption.HasFlag( ConetEnums.SecurityOptions.OfficialEncryption ) ){
                            // 公式暗号化
                            // Passphrase解決後に復号化するため、
                            // 暗号状態のデータを保持しておく
                            this.encryptedBytes = result;
                        } else{
                            SetResponseDataBytes( result );
                        }
                    }
                }
            }catch{
                // This also catches exceptions thrown by the subclass's SetResponseDataBytes, for
                // example a body shorter than its fields.
                IsAnalysisAbnormalTermination = true;
            }
        }
        
        /// <summary>
        /// 送信するバイト配列を作る
        /// </summary>
        /// <returns>送信するデータ部のバイト配列</returns>
        protected abstract byte[] GetRequestDataBytes();
        
        /// <summary>
        /// 受信したバイト配列をクラスに設定する
        /// </summary>
        /// <param name="dataBytes">セキュリティ領域なしで、送られてきたデータ部</param>
        protected abstract void SetResponseDataBytes( byte[] dataBytes );
    }
}
