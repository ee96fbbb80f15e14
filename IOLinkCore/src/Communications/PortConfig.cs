using System.Text;
using IOLinkCore.Communications.Responses;

namespace IOLinkCore.Communications
{
    /// <summary>
    /// ポート構成をあらわすクラス
    /// </summary>
    /// <remarks>5章　Table 55 – Overview of the Master Parameters</remarks>
    public class PortConfig
    {
        /// <summary>
        /// 文字列配列の最大の長さ
        /// </summary>
        /// <remarks> 6.5.7.8 Table 76 – Generic SingleValueString Datatype </remarks>
        internal const int SerialNumberMaxByte = 16;

        /// <summary>
        /// ProcessDataInputの最大サイズ
        /// </summary>
        internal const byte ProcessDataInputMaxLength = 32;

        /// <summary>
        /// ProcessDataOutputの最大サイズ
        /// </summary>
        internal const byte ProcessDataOutputMaxLength = 32;

        /// <summary>
        /// 接続機器からのProcessDataの受信サイズ
        /// </summary>
        public byte InputLength { get; set; } = ProcessDataInputMaxLength;

        /// <summary>
        /// 接続機器へのProcessDataの送信サイズ
        /// </summary>
        public byte OutputLength { get; set; } = ProcessDataOutputMaxLength;

        /// <summary>
        /// コミュニケーションモード
        /// </summary>
        /// <remarks> Table 71 – 71 CRID </remarks>
        public CRID CRID { get; set; } = CRID.V_1_1;

        /// <summary>
        /// 接続機器の各項目
        /// </summary>
        public PortConfig()
        {
        }

        /// <summary>
        /// GetpPortConfigRequestで受け取ったBodyをもつコンストラクタ
        /// </summary>
        /// <param name="body">GetpPortConfigRequestで受け取ったBody</param>
        internal PortConfig(GetPortConfigBody body)
        {
            // Copies every field from the reply. serialNumber is set directly, so the 16-byte
            // truncation in the setter is skipped.
            this.PortModeDetails = body.PortMordeDetails;
            this.TargetMode = body.TargetMode;
            this.CRID = body.CRID;
            this.DSConfig = body.DSConfig;
            this.Synchronisation = body.Synchronisation;
            this.FunctionID = body.FunctionID;
            this.InspectionLevel = body.InspectionLevel;
            this.ValidationAndBackupType = body.ValidationAndBackupType;
            this.VendorID = body.VendorID;
            this.DeviceID = body.DeviceID;
            this.serialNumber = body.SerialNumber;
            this.InputLength = body.InputLength;
            this.OutputLength = body.OutputLength;
        }

        /// <summary>
        /// インスペクションレベル
        /// </summary>
        /// <remarks> Table 74 – InspectionLevel assignments </remarks>
        public InspectionLevel InspectionLevel { get; set; }

        /// <summary>
        /// 挿していい機器の種類
        /// </summary>
        /// <remarks> Table 75 – Assignments of ValidationAndBackupType </remarks>
        public ValidationAndBackupType ValidationAndBackupType { get; set; }

        /// <summary>
        /// ベンダーID
        /// </summary>
        public ushort VendorID { get; set; }

        /// <summary>
        /// デバイスID
        /// </summary>
        public uint DeviceID { get; set; }

        /// <summary>
        /// シリアルナンバー
        /// </summary>
        private string serialNumber = string.Empty;

        /// <summary>
        /// シリアルナンバー
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }
            set
            {
                // A null value is stored as an empty string.
                byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
                // The value is cut at 16 UTF-8 bytes. For example, 20 ASCII characters become the
                // first 16. A multibyte character cut in half decodes to a replacement character.
                var length = (bytes.Length < SerialNumberMaxByte) ? bytes.Length : SerialNumberMaxByte;
                this.serialNumber = Encoding.UTF8.GetString(bytes, 0, length);
            }
        }

        /// <summary>
        /// ポートモードの詳細
        /// </summary>
        /// <remarks> Table 72 – Details of the PortModePinX parameters	</remarks>
        public PortModeDetails PortModeDetails { get; set; }

        /// <summary>
        /// 機能状態
        /// </summary>
        public OpeMode TargetMode { get; set; }

        /// <summary>
        /// デバイスとのパラメータ送受信方法
        /// </summary>
        /// <remarks> Table 73 – DSConfig assignments	</remarks>
        public DSConfig DSConfig { get; set; }

        /// <summary>
        /// サイクル時間
        /// </summary>
        internal byte Synchronisation { get; set; }

        /// <summary>
        /// 拡張関数の識別ID
        /// </summary>
        internal ushort FunctionID { get; set; }

        /// <summary>
        /// 接続機器の構成パラメータを初期化する機体設定値
        /// </summary>
        internal static readonly PortConfig InitializeInstance = new PortConfig()
        {
            InputLength = 0,
            OutputLength = 0
        };
    }
}
