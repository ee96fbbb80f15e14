/*
 * Carries the settings for one process-data direction. GetProcessData adds ReadIndex to the
 * buffer-memory start, and CCLGWPortProcessData uses Index as the byte offset it copies from.
 */
using System;

namespace IOLinkCore.Communications
{
    public class CCLGWProcessDataBitInfo
    {
        public const uint StartProcessDataIndex = 4u;
        public CCLGWProcessDataBitInfo() { }
        /// <summary>
        /// バッファメモリから取得する時の開始位置
        /// </summary>
        public uint ReadIndex { get; set; }
        public byte ReadOffset { get; set; }
        public uint ReadSize { get; set; }

        public uint Index { get; set; }
        public uint Offset { get; set; }
        public uint Size { get; set; }
    }
}
