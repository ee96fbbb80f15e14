/*
 * Parses a read confirmation body. Byte 0 gives the count of data bytes, and that many bytes after
 * it are copied into Data. Example: the body 3, 0xA0, 0xA1, 0xA2 yields Length 3 and those three
 * bytes as Data.
 */
namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// Read Responseをあらわすクラス
    /// </summary>
    internal class ReadBody : IBody
    {
        #region const

        /// <summary>
        /// ReadのResponseで成功を表す値
        /// </summary>
        internal const int ResultSuccess = (int)IOLinkResult.Success;

        //バイト配列用インデックス
        private const int IndexLength = 0;
        private const int IndexData = IndexLength + 1; 

        #endregion

        #region Properties

        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; private set; }

        /// <summary>
        /// 読み取った配列の長さ
        /// </summary>
        internal int Length { get; private set; }

        /// <summary>
        /// 読み取った配列の身
        /// </summary>
        internal byte[] Data { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        internal ReadBody(byte[] body)
        {
            this.Bytes = body;
            this.Length = body[IndexLength];

            // 送られてきたデータ
            this.Data = new byte[this.Length];
            // A length byte larger than the bytes that follow makes BlockCopy throw
            // ArgumentException. A length of 0 gives an empty Data array, and extra trailing bytes
            // are ignored.
            System.Buffer.BlockCopy(body, 1, this.Data, 0, this.Length);
        }

        #endregion
    }
}
