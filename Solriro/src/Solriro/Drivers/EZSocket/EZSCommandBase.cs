using System.Net.Sockets;
using AldaTia.Logs;

namespace Solriro.Drivers.EZSocket
{
    /// <summary>
    /// Base for commands sent to a network controller: GetData builds the request, SetData parses
    /// the reply and reports success.
    /// </summary>
    public class EZSCommandBase
    {
        public enum CommandCodeTypes
        {
            /// <summary>
            /// 0x0401	デバイスメモリ一括読み出し要求
            /// 0x1401	デバイスメモリ一括書き込み要求
            /// </summary>
            RD,
            /// <summary>
            /// 0x16E3	ブロック読み出し要求
            /// 0x16E4	ブロック書き込み要求	
            /// </summary>
            WD,
            /// <summary>読み出し (RD と同じ)</summary>
            Read = RD,
            /// <summary>書き込み (WD と同じ)</summary>
            Write = WD
        }

        /// <summary>
        /// 通信種別
        /// </summary>
        public enum CommTypes
        {
            /// <summary>
            /// バッファメモリアクセス
            /// </summary>
            BufferMemory,
            /// <summary>
            /// SLMPリクエストISDU
            /// </summary>
            SLMPISDU,
            /// <summary>
            /// SLMP二重ポートメモリ
            /// </summary>
            SLMPDualPortMemory,
            /// <summary>CPUバッファメモリ (BufferMemory と同じ)</summary>
            CpuBuffer = BufferMemory,
            /// <summary>SLMPセッション (SLMPDualPortMemory と同じ)</summary>
            Session = SLMPDualPortMemory,
            /// <summary>SLMPタグ (SLMPISDU と同じ)</summary>
            Tag = SLMPISDU
        }

        // 表示エラー系
        /// <summary>
        /// SLMPに即したエラーコード
        /// </summary>
        public ushort ErrorCode { get; protected set; }
        /// <summary>
        /// 通信デバイス固有のエラーコード
        /// </summary>
        public byte AdditionalCode { get; protected set; }

        /// <summary>
        /// ネットワークコントローラーに送信するデータを取得する
        /// このクラスのインスタンスのプロパティを使用して送信するバイナリデータを作成する
        /// </summary>
        /// <returns>送信データ</returns>
        public virtual byte[] GetData()
        {
            // Null by default; subclasses that send must override.
            return null;
        }

        /// <summary>
        /// 送信データから生成した受信データからクラスへのデータセットを行う。
        /// </summary>
        /// <param name="data">受信データ</param>
        /// <returns>設定の成否</returns>
        public virtual bool SetData(byte[] data)
        {
            // Reports success without parsing; a subclass that does not override accepts any
            // reply.
            return true;
        }

        /// <summary>
        /// 送信データから生成した受信データからクラスへのデータセットを行う。
        /// </summary>
        /// <param name="data">受信データ</param>
        /// <returns>設定の成否</returns>
        public virtual bool SetData(ulong[] data)
        {
            return true;
        }

        /// <summary>
        /// Sim用ダミーレスポンスを作成する
        /// </summary>
        public virtual void DummyResponse()
        {
        }

        /// <summary>
        /// Sim用ダミーレスポンスを作成する
        /// </summary>
        /// <param name="serialNo">使用時のシリアル番号</param>
        public virtual void DummyResponse(string serialNo)
        {
            // Falls back to the parameterless version, which does nothing unless overridden.
            DummyResponse();
        }

        /// <summary>
        /// EZSコマンドの種別
        /// </summary>
        public CommTypes CommType { get; protected set; }

        public CommandCodeTypes Code { get; set; }
        /// <summary>
        /// Separate from any WordSize constant a subclass declares; a constant with the same name
        /// hides this property inside that subclass.
        /// </summary>
        public int WordSize { get; set; }
    }
}
