namespace BelriNor.ViewModel.Items
{
    /// <summary>
    /// 設定値検証用項目
    /// </summary>
    public class SettingVerificationItem
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingVerificationItem(string name, string value1, string value2, bool isDifference)
        {
            // Immutable row; IsDifference is supplied by the caller and is not derived from
            // comparing Value1 with Value2.
            this.Name = name;
            this.Value1 = value1;
            this.Value2 = value2;
            this.IsDifference = isDifference;
        }

        /// <summary>
        /// パラメータ名
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 値1
        /// </summary>
        public string Value1 { get; private set; }

        /// <summary>
        /// 値2
        /// </summary>
        public string Value2 { get; private set; }

        /// <summary>
        /// 差異有無
        /// </summary>
        public bool IsDifference { get; private set; }
    }
}
