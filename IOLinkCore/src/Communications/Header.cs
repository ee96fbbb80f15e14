using System;

namespace IOLinkCore.Communications
{
    /// <summary>
    /// IO-Linkデータフレーム用　ヘッダー
    /// </summary>
    internal class Header
    {
        #region Const

        /// <summary>
        /// Headerのサイズ
        /// </summary>
        internal const int HeaderSize = 5;

        /// <summary>
        /// ヘッダー内　Lengthのインデックス
        /// </summary>
        private const int IndexLength = 0;

        /// <summary>
        /// ヘッダー内　Typeのインデックス
        /// </summary>
        private const int IndexType = 2;

        /// <summary>
        /// ヘッダー内　Commandのインデックス
        /// </summary>
        private const int IndexCommand = 3;

        /// <summary>
        /// ヘッダー内　Portのインデックス
        /// </summary>
        private const int IndexPort = 4;

        #endregion

        #region Properties

        /// <summary>
        /// byte配列
        /// </summary>
        internal byte[] Bytes { get; }

        /// <summary>
        /// ヘッダーを含む全体の長さ
        /// </summary>
        internal ushort Length { get; }

        /// <summary>
        /// コマンドタイプ
        /// </summary>
        internal HeaderType Type { get; } = HeaderType.IOLINK_2;

        /// <summary>
        /// コマンド
        /// </summary>
        internal HeaderCommand Command { get; }

        /// <summary>
        /// ポート番号
        /// </summary>
        internal byte Port { get; }

        #endregion

        #region Constructor 

        /// <summary>
        /// コンストラクタ（byte配列から生成）
        /// </summary>
        /// <param name="bytes">byte配列</param>
        internal Header(byte[] bytes)
        {
            // byte[]に$$格納
            byte[] val = new byte[HeaderSize];
            // Only the first 5 bytes are kept in Bytes. The input must hold at least HeaderSize
            // bytes.
            Buffer.BlockCopy(bytes, 0, val, 0, val.Length);
            this.Bytes = val;

            // 各項目に格納
            this.Length = BitConverter.ToUInt16(bytes, IndexLength);
            // Byte 1 is skipped; Length takes bytes 0 and 1 in the machine's byte order.
            this.Type = (HeaderType) bytes[IndexType];
            this.Command = (HeaderCommand) bytes[IndexCommand];
            this.Port = bytes[IndexPort];
        }

        /// <summary>
        /// コンストラクタ（項目から生成）
        /// </summary>
        /// <param name="length">ヘッダー以下の長さ</param>
        /// <param name="command">コマンド</param>
        /// <param name="portNum">ポート番号</param>
        internal Header(ushort length, HeaderCommand command, byte portNum)
        {
            // GetBytes uses the machine's byte order, which matches how the other constructor
            // reads Length back.
            byte[] lengthBytes = BitConverter.GetBytes(length);
            // Layout: length (2 bytes), type, command, port. The total is HeaderSize bytes.
            this.Bytes = new byte[]
            {
                lengthBytes[0],
                lengthBytes[1],
                (byte) HeaderType.IOLINK_2,
                (byte) command,
                portNum
            };

            // Bytesから参照できるているものが多いがパフォーマンス計測用
            this.Length = length;
            this.Command = command;
            this.Port = portNum;
        }

        #endregion
    }
}
