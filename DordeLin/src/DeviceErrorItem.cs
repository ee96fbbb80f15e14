namespace DordeLin
{
    #region List of usings
    using System.Collections.Generic;
    using Solriro.Models;
    using static Solriro.Types.ConetEnums;
    #endregion

    /// <summary>
    /// デバイスのエラー・警告の表示情報
    /// </summary>
    public class DeviceErrorItem
    {
        #region Constructors
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="error">エラー情報</param>
        /// <param name="displayCode">表示コード</param>
        /// <param name="title">タイトル</param>
        /// <param name="contents">対処方法 (行ごと、無ければ null)</param>
        public DeviceErrorItem(DeviceError error, string displayCode, string title, List<string> contents)
        {
            this.Error = error;
            this.DisplayCode = displayCode;
            this.Title = title;
            this.Contents = contents;
        }
        #endregion

        #region Properties
        /// <summary>
        /// エラー情報
        /// </summary>
        public DeviceError Error { get; private set; }

        /// <summary>
        /// 通知種別 (エラー情報の種別)
        /// </summary>
        public DeviceNotifyTypes Type
        {
            get { return this.Error.Type; }
        }

        /// <summary>
        /// 表示コード
        /// </summary>
        public string DisplayCode { get; private set; }

        /// <summary>
        /// タイトル
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// 対処方法 (行ごと)
        /// </summary>
        public List<string> Contents { get; private set; }
        #endregion
    }
}
