/*
 * Parses the body of a GETPORTCONFIG reply into typed fields that PortConfig copies. The layout is
 * fixed: the result is at byte 0 and single-byte enums at bytes 1 to 5. FunctionID is at bytes 6
 * and 7, VendorID at 9 and 10, and DeviceID at 11 to 13. A serial number of up to 16 bytes sits at
 * 14 to 29, and the input and output lengths are at 30 and 31. The body must therefore hold at
 * least 32 bytes, or the constructor throws IndexOutOfRangeException.
 */
using System.Text;

namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// GetPortConfigBody応答内容をあらわすクラス
    /// </summary>
    internal class GetPortConfigBody : IBody
    {
        #region Const

        /// <summary>
        /// GetPortConfigBodyのResponseで成功を表す値
        /// </summary>
        internal const int ResultSuccess = (int)IOLinkResult.Success;

        /// <summary>
        /// Resultのインデックス
        /// </summary>
        private const int IndexResult = 0;

        /// <summary>
        /// PortModeDetailsのインデックス
        /// </summary>
        private const int IndexPortModeDetails = 1;

        /// <summary>
        /// TargetModeのインデックス
        /// </summary>
        private const int IndexTargetMode = 2;

        /// <summary>
        /// CRIDのインデックス
        /// </summary>
        private const int IndexCRID = 3;

        /// <summary>
        /// DSConfigureのインデックス
        /// </summary>
        private const int IndexDSConfigure = 4;

        /// <summary>
        /// Syncronisationのインデックス
        /// </summary>
        private const int IndexSyncronisation = 5;

        /// <summary>
        /// FunctionIdのインデックス
        /// </summary>
        private const int IndexFunctionId = 6;

        /// <summary>
        /// InspectionLevelのインデックス
        /// </summary>
        private const int IndexInspectionLevel = 8;

        /// <summary>
        /// ValidationAndBackupTypeのインデックス
        /// </summary>
        private const int IndexValidationAndBackupType = 8;

        /// <summary>
        /// VenderIDのインデックス
        /// </summary>
        private const int IndexVenderID = 9;

        /// <summary>
        /// DeviceIDのインデックス
        /// </summary>
        private const int IndexDeviceID = 11;

        /// <summary>
        /// SerialNumberのインデックス
        /// </summary>
        private const int IndexSerialNumber = 14;

        /// <summary>
        /// InputLengthのインデックス
        /// </summary>
        private const int IndexInputLength = 30;

        /// <summary>
        /// OutputLengthのインデックス
        /// </summary>
        private const int IndexOutputLength = 31;

        #endregion

        #region Properties

        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; }

        /// <summary>
        /// 操作の処理結果
        /// </summary>
        internal byte Result { get; }

        /// <summary>
        /// ポートモードの詳細
        /// </summary>
        internal PortModeDetails PortMordeDetails { get; }

        /// <summary>
        /// 機能状態
        /// </summary>
        internal OpeMode TargetMode { get; }

        /// <summary>
        /// コミュニケーションモード
        /// </summary>
        internal CRID CRID { get; }

        /// <summary>
        /// デバイスとのパラメータ送受信方法
        /// </summary>
        internal DSConfig DSConfig { get; }

        /// <summary>
        /// サイクル時間
        /// </summary>
        internal byte Synchronisation { get; }

        /// <summary>
        /// 拡張関数の識別ID
        /// </summary>
        internal ushort FunctionID { get; }

        /// <summary>
        /// 挿していい機器の種類
        /// </summary>
        internal ValidationAndBackupType ValidationAndBackupType { get; }

        /// <summary>
        /// インスペクションレベル
        /// </summary>
        internal InspectionLevel InspectionLevel { get; }

        /// <summary>
        /// ベンダーID
        /// </summary>
        internal ushort VendorID { get; }

        /// <summary>
        /// デバイスID
        /// </summary>
        internal uint DeviceID { get; }

        /// <summary>
        /// シリアルナンバー
        /// </summary>
        internal string SerialNumber { get; }

        /// <summary>
        /// 接続機器からのProcessDataの送信サイズ
        /// </summary>
        internal byte InputLength { get; }

        /// <summary>
        /// 接続機器へのProcessDataの受信サイズ
        /// </summary>
        internal byte OutputLength { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        internal GetPortConfigBody(byte[] body)
        {
            this.Bytes = body;
            this.Result = body[IndexResult];
            // Enum casts do not check the value; a byte with no named member is stored unchanged.
            this.PortMordeDetails = (PortModeDetails) body[IndexPortModeDetails];
            this.TargetMode = (OpeMode) body[IndexTargetMode];
            this.CRID = (CRID) body[IndexCRID];
            this.DSConfig = (DSConfig) body[IndexDSConfigure];
            this.Synchronisation = body[IndexSyncronisation];
            this.InspectionLevel = (InspectionLevel) body[IndexInspectionLevel];
            this.ValidationAndBackupType = (ValidationAndBackupType) body[IndexValidationAndBackupType];

            // Multi-byte fields arrive most significant byte first. On little-endian hosts the
            // bytes are put into a temporary array in reversed order before BitConverter reads
            // them.
            if (System.BitConverter.IsLittleEndian)
            {
                // Example: bytes 6 and 7 holding 0x12 and 0x34 give FunctionID 0x1234.
                this.FunctionID = System.BitConverter.ToUInt16(new[] {body[IndexFunctionId+1], body[IndexFunctionId]}, 0);
                this.VendorID = System.BitConverter.ToUInt16(new[] {body[IndexVenderID+1], body[IndexVenderID]}, 0);
                // DeviceID is three bytes wide and a zero fills the top byte, so 0x01, 0x02, 0x03
                // at bytes 11 to 13 give 0x00010203.
                this.DeviceID = System.BitConverter.ToUInt32(new[] {body[IndexDeviceID+2], body[IndexDeviceID+1], body[IndexDeviceID], (byte) 0}, 0);
            }
            else
            {
                this.FunctionID = System.BitConverter.ToUInt16(new[] {body[IndexFunctionId], body[IndexFunctionId+1]}, 0);
                this.VendorID = System.BitConverter.ToUInt16(new[] {body[IndexVenderID], body[IndexVenderID+1]}, 0);
                this.DeviceID = System.BitConverter.ToUInt32(new[] {body[IndexDeviceID], body[IndexDeviceID+1], body[IndexDeviceID+2], (byte) 0}, 0);
            }

            // Searches bytes 14 to 29 for a terminating zero. A zero at byte 20 gives length 6,
            // and a zero at byte 14 gives length 0 and an empty serial number. With no zero,
            // IndexOf returns -1, the difference is -15, and the full 16 bytes are decoded.
            var serialNumberLength = System.Array.IndexOf(body, (byte) 0x00, IndexSerialNumber,
                PortConfig.SerialNumberMaxByte) - IndexSerialNumber;
            // The bytes are decoded as UTF-8. PortConfig.SerialNumberMaxByte fixes both the search
            // window and the fallback length, so changing it moves where the search ends.
            this.SerialNumber = Encoding.UTF8.GetString(body, IndexSerialNumber, (serialNumberLength < 0) ? PortConfig.SerialNumberMaxByte : serialNumberLength);
            // These are the last bytes read, so byte 31 sets the minimum body length.
            this.InputLength = body[IndexInputLength];
            this.OutputLength = body[IndexOutputLength];
        }

        #endregion
    }
}
