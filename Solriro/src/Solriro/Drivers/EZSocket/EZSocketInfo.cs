/*
 * Holds how one station is reached: the master unit's start I/O number, the station number, and
 * where its RX, RWr and RWw areas sit in buffer memory as an offset and a word count. Each area
 * starts as a new object with zero offset and size.
 */
namespace Solriro.Drivers.EZSocket
{
    /// <summary>
    /// 局（スレーブ）のアクセス情報：ユニットの先頭入出力番号、局番、リンクデバイスの割付
    /// </summary>
    public class EZSocketInfo
    {
        /// <summary>
        /// バッファメモリ上の位置とワード数
        /// </summary>
        public class OffsetSizeInfo
        {
            public uint Offset { get; set; }
            public uint Size { get; set; }
        }

        /// <summary>マスタユニットの先頭入出力番号</summary>
        public int XyTop { get; set; }

        /// <summary>局番</summary>
        public int StationNo { get; set; }

        /// <summary>RX の割付</summary>
        public OffsetSizeInfo RxOffsetSizeInfo { get; set; } = new OffsetSizeInfo();

        /// <summary>RWr の割付</summary>
        public OffsetSizeInfo RwrOffsetSizeInfo { get; set; } = new OffsetSizeInfo();

        /// <summary>RWw の割付</summary>
        public OffsetSizeInfo RwwOffsetSizeInfo { get; set; } = new OffsetSizeInfo();
    }
}
