namespace Conet
{
    #region List of usings
    using System;
    using System.Collections.Generic;
    #endregion

    /// <summary>
    /// アイテム情報 (items テーブルの 1 行)
    /// </summary>
    /// <remarks>
    /// 呼び出し元が読むのはカテゴリー名とファイルパスだけなので、その 2 つを保持する。
    /// </remarks>
    public class DbItem
    {
        #region Enums
        /// <summary>
        /// アイテムタイプ
        /// </summary>
        public enum ItemType
        {
            /// <summary>
            /// 予約 (未知のタイプ)
            /// </summary>
            Reserved = 0,
        }

        /// <summary>
        /// アイテムの権限
        /// </summary>
        public enum ItemAuthority
        {
            /// <summary>
            /// ユーザー
            /// </summary>
            User = 0,
        }

        /// <summary>
        /// アイテムの評価
        /// </summary>
        public enum ItemRate
        {
            /// <summary>
            /// 未評価
            /// </summary>
            未評価 = 0,
        }

        /// <summary>
        /// アイテムの言語 (値は LCID)
        /// </summary>
        public enum ItemLanguage
        {
            /// <summary>
            /// 英語
            /// </summary>
            English = 1033,

            /// <summary>
            /// 日本語
            /// </summary>
            Japanese = 1041,

            /// <summary>
            /// 韓国語
            /// </summary>
            Korean = 1042,

            /// <summary>
            /// 中国語
            /// </summary>
            Chinese = 2052,
        }
        #endregion

        #region Constructors
        /// <summary>
        /// コンストラクタ (引数は items テーブルの列の順)
        /// </summary>
        public DbItem(int key, int ver, string docCode, ItemType itemType, List<ItemLanguage> language, List<int> productIds,
            string categoryName, string subName, string name, string description, string filePath, string thumbnail,
            long fileSize, int bgColor, List<int> itemTags, DateTime modified, ItemRate rating, ItemAuthority authority,
            int accessRight, string extInfo, int enabled, int usedCache, List<string> stKeywords, int newDocNotify)
        {
            this.CategoryName = categoryName;
            this.FilePath = filePath;
        }
        #endregion

        #region Properties
        /// <summary>
        /// カテゴリー名
        /// </summary>
        public string CategoryName { get; private set; }

        /// <summary>
        /// キャッシュフォルダからのファイルパス
        /// </summary>
        public string FilePath { get; private set; }
        #endregion
    }
}
