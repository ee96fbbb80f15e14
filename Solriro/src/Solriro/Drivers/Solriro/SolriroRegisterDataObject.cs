/*
 * Holds the decoded contents of a device register, with one property per register kind and nested
 * value-type structs for the composite ones. SolriroRegisterReadCommand creates a new instance for
 * each decoded response and fills only the property for the register that was read. All other
 * properties stay at their defaults. Because the grouped values are structs exposed through
 * properties, a caller cannot set one member through the property. The caller has to read the
 * struct, change the copy and assign it back.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Solriro.Models;
using Solriro.Types;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// レジスタの中身を格納するクラス
    /// </summary>
    public class SolriroRegisterDataObject
    {
        #region 構造体

        /// <summary>
        /// Count is the count byte sent by the device and is read separately from Errors. The
        /// reader fills Errors by parsing records until the data ends, so the two can differ.
        /// </summary>
        public struct TRegErrorInfo
        {
            /// <summary>
            /// このディバイスの発生中断定件数
            /// </summary>
            public byte Count { get; set; }
            /// <summary>
            /// 発生エラー情報のリスト
            /// </summary>
            public List<DeviceError> Errors { get; set; }
        }
        /// <summary>
        /// Same shape as the error info. The reader marks each entry with the Warning notify type
        /// instead of Error.
        /// </summary>
        public struct TRegWarningInfo
        {
            /// <summary>
            /// このディバイスの発生警告定義件数
            /// </summary>
            public byte Count { get; set; }
            /// <summary>
            /// 発生警告の情報のリスト
            /// </summary>
            public List<DeviceError> Warnings { get; set; }
        }

        /// <summary>
        /// StartupId and Count are copied from the log header, while Events comes from the record
        /// loop, so Count need not equal Events.Count.
        /// </summary>
        public struct TRegPushLog
        {
            /// <summary>
            /// 起動ID
            /// </summary>
            public ushort StartupId { get; set; }
            /// <summary>
            /// 記録イベント件数
            /// </summary>
            public ushort Count { get; set; }
            /// <summary>
            /// イベントのリスト
            /// </summary>
            public List<DeviceEvent> Events { get; set; }
        }

        public struct TRegFileTransferInfo
        {
            /// <summary>
            /// 文字コード
            /// </summary>
            public ConetEnums.CharacterCodes CharacterCode { get; set; }
            /// <summary>
            /// ファイル転送のフラグメントサイズ
            /// </summary>
            public ushort UploadFragmentSize { get; set; }
        }
        /// <summary>
        /// RunTime is the raw uint from the register. ClockTime is decoded by the stream helper
        /// with no further adjustment.
        /// </summary>
        public struct TRegTimeInfo
        {
            /// <summary>
            /// 起動してからのサイクタイムの累積値
            /// </summary>
            public uint RunTime { get; set; }
            /// <summary>
            /// クロックの現在日時(UTC)
            /// </summary>
            public DateTime ClockTime { get; set; }
        }

        public struct TRegSecurityDefinition
        {
            /// <summary>
            /// Keyed by register ID. The reader fills the dictionary with Dictionary.Add, so a
            /// duplicate register ID in the data throws instead of overwriting.
            /// </summary>
            public Dictionary<ConetEnums.RegisterId,SecurityInfo.TRegSecurity> Definitions{get;set;}
        }
        public struct TFileSecurityDefinition
        {
            public ushort TotalCount { get; set; }
            
            /// <summary>
            /// One tuple per file: the file name as raw bytes, plus the commands that have a
            /// setting. Each command carries a security option, or null when its mode bits give no
            /// option byte.
            /// </summary>
            public List<Tuple<byte[],List<Tuple<ConetEnums.ConetCommandCode,ConetEnums.SecurityOptions?>>>> Definitions { get; set; }
        }

        /// <summary>
        /// The reader sets only AuthenticationStatus. Password is always a new empty SecureString
        /// and PassLen is zero.
        /// </summary>
        public struct TRegAuthSetting
        {
            public byte AuthenticationStatus { get; set; }
            public SecureString Password { get; set; }
            public byte PassLen { get; set; }
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// Display name, decoded with the encoding chosen by the character-code byte in the
        /// register.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 機器情報
        /// </summary>
        public HardwareInfo HardwareInfo { get; set; }


        /// <summary>
        /// コマンド応答フィルタ
        /// </summary>
        public byte[] ResponceFilter { get; set; }

        /// <summary>
        /// 動作状態情報
        /// </summary>
        public ConetEnums.OperationTypes OperationStatus { get; set; }


        /// <summary>
        /// エラー発生中断定情報
        /// </summary>
        public TRegErrorInfo ErrorInfo { get; set; }


        /// <summary>
        /// 警告発生情報
        /// </summary>
        public TRegWarningInfo WarningInfo { get; set; }
        /// <summary>
        /// プッシュ情報
        /// </summary>
        public TRegPushLog PushLogInfo { get; set; }

        /// <summary>
        /// 時刻情報
        /// </summary>
        public TRegTimeInfo TimeInfo { get; set; }

        /// <summary>
        /// SNTP設定
        /// </summary>
        public Sntp Sntp { get; set; }

        /// <summary>
        /// ファイル転送情報
        /// </summary>
        public TRegFileTransferInfo FileTransferInfo { get; set; }

        /// <summary>
        /// レジスタのセキュリティ定義情報
        /// </summary>
        public TRegSecurityDefinition RegisterSecurityDefinition { get; set; }

        /// <summary>
        /// ファイルのセキュリティ定義情報
        /// </summary>
        public TFileSecurityDefinition FileSecurityDefinitions { get; set; }

        /// <summary>
        /// 認証設定
        /// </summary>
        public TRegAuthSetting AuthSetting { get; set; }

        /// <summary>
        /// Aes暗号化で使用する共通鍵
        /// </summary>
        public byte[] AesSessionKey { get; set; }

        
        /// <summary>
        /// IPv4 Ethernetの設定
        /// </summary>
        public EthernetOptions IPv4Main { get; set; }

        /// <summary>
        /// IPv6 Ethernetの設定
        /// </summary>
        public EthernetOptions IPv6Main { get; set; }


        /// <summary>
        /// シリアル　(EZS200TS)
        /// </summary>
        public SerialOptions Serial { get; set; }

        #endregion
    }
}
