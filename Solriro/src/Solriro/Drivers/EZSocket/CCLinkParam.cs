namespace Solriro.Drivers.EZSocket
{
    /// <summary>
    /// CC-Link のリンクデバイス設定
    /// </summary>
    public class CCLinkParam
    {
        /// <summary>局の RY 先頭アドレス</summary>
        public uint RyTopAddr { get; set; }

        /// <summary>RY を割り付けたデバイス名（例: "B"）</summary>
        public string RyDevice { get; set; }
    }
}
