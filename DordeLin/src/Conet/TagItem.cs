namespace Conet
{
    /// <summary>
    /// タグ情報 (tags テーブルの 1 行)
    /// </summary>
    public class TagItem
    {
        #region Constructors
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="key">タグキー</param>
        /// <param name="name">タグ名</param>
        /// <param name="itemIds">アイテムIDの一覧 (カンマ区切り)</param>
        public TagItem(int key, string name, string itemIds)
        {
            this.Key = key;
            this.Name = name;
            this.ItemIds = itemIds;
        }
        #endregion

        #region Properties
        /// <summary>
        /// タグキー
        /// </summary>
        public int Key { get; private set; }

        /// <summary>
        /// タグ名
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// アイテムIDの一覧 (カンマ区切り)
        /// </summary>
        public string ItemIds { get; private set; }
        #endregion
    }
}
