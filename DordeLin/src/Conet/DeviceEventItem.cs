namespace Conet
{
    #region List of usings
    using System.Collections.Generic;
    using Solriro.Models;
    #endregion

    /// <summary>
    /// デバイスから通知されたイベントの表示情報
    /// </summary>
    public class DeviceEventItem
    {
        #region Constructors
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="deviceEvent">イベント情報</param>
        /// <param name="displayCode">表示コード</param>
        /// <param name="title">タイトル</param>
        /// <param name="contents">内容 (行ごと、無ければ null)</param>
        public DeviceEventItem(DeviceEvent deviceEvent, string displayCode, string title, List<string> contents)
        {
            this.Event = deviceEvent;
            this.DisplayCode = displayCode;
            this.Title = title;
            this.Contents = contents;
        }
        #endregion

        #region Properties
        /// <summary>
        /// イベント情報
        /// </summary>
        public DeviceEvent Event { get; private set; }

        /// <summary>
        /// 表示コード
        /// </summary>
        public string DisplayCode { get; private set; }

        /// <summary>
        /// タイトル
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// 内容 (行ごと)
        /// </summary>
        public List<string> Contents { get; private set; }
        #endregion
    }
}
