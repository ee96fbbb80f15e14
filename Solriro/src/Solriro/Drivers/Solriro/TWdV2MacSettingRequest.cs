namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// WD の MAC を変更するコマンド 他の項目は全て 0xff とすれば可能
    /// </summary>
    public class TWdV2MacSettingRequest
    {
        /// <summary>modifyしないときはnull</summary>
        public string MacAddress;

        /// <summary>湯沸かし器デバイスの場合は0x00～0x0F, WDの場合は0xFF</summary>
        public byte mode;

        /// <summary>modifyしないときはnull</summary>
        public string NewMacAddress;

        /// <summary>先頭から10桁、modifyしないときはnull</summary>
        public byte[] SerialNumber;

        /// <summary>装置ロックを行うならtrue</summary>
        public bool LockFlag;

        /// <summary>ロック状態取得 : 1, ロック解除クエリ : 0, ロック : 1</summary>
        public byte LockStatusQueryId;

        /// <summary><ロック解除クエリ><ロック>用 旧パスワード</summary>
        public string password;

        /// <summary><ロック>用 新パスワード</summary>
        public string newPassword;
    }
}
