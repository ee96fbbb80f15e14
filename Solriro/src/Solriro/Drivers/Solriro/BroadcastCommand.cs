using System;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// UDPブロードキャストコマンドの基底クラス
    /// </summary>
    internal abstract class BroadcastCommand
    {
#region "定数"
        /// <summary>
        /// ヘッダ
        /// </summary>
        public const byte WdConetHeader = 0x88;
        
        /// <summary>
        /// UDPポート番号
        /// </summary>
        public const int    PortNumber = 9090;

        /// <summary>
        /// 予約バイト
        /// </summary>
        public const byte ReservedByte = 0x00;
#endregion

        /// <summary>
        /// レスポンスデータを受信した時刻
        /// </summary>
        public DateTime ReceivedTimeStamp{ get; protected set; }
        
        /// <summary>
        /// 送信するバイト配列を取得する
        /// </summary>
        /// <returns>バイト配列</returns>
        public abstract byte[] GetBytes();
        
        /// <summary>
        /// 受信したバイト配列をクラスに設定する
        /// </summary>
        /// <param name="response">レスポンスのバイト配列</param>
        protected abstract void SetResponse( byte[] response );
    }
}
