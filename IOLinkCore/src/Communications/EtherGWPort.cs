/*
 * Sends a port's request frames through the static connector owned by EtherGWMaster, opening it on
 * first use. Replies come back through EtherGWMaster's receive routing, not through this class.
 */
using IOLinkCore.Commons.Tools;
using IOLinkCore.Communications.Requests;
using IOLinkCore.Communications.Responses;

namespace IOLinkCore.Communications
{
    /// <summary>
    /// EtherGWのポート情報を管理するクラス
    /// </summary>
    public class EtherGWPort : GWPortBase
    {
        private EtherGWMaster Parent { get; }

        /// <summary>
        /// EtherGWポート情報格納変数生成
        /// </summary>
        /// <param name="parent">親のEtherGWMasterインスタンス</param>
        /// <param name="num">PortNo</param>
        internal EtherGWPort(EtherGWMaster parent, byte num) : base(parent, num)
        {
            Parent = parent;
        }

        /// <summary>
        /// EtherGWポートにリクエストデータを送る
        /// </summary>
        /// <param name="data">リクエストデータ</param>
        protected override void Request(byte[] data)
        {
            if (!EtherGWMaster.Receiver.IsOpen)
            {
                EtherGWMaster.Receiver.Open();
            }
            // This Send overload names no address, unlike EtherGWMaster's requests, which pass the
            // endpoint explicitly.
            EtherGWMaster.Receiver.Send(data);
        }
    }
}
