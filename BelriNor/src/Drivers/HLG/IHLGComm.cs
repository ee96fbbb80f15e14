using BelriNor.Drivers.HLG.Command;

namespace BelriNor.Drivers.HLG
{
    /// <summary>
    /// HLG通信 ドライバー IF
    /// </summary>
    public interface IHLGComm
    {
        /// <summary>
        /// 接続先確認フラグ
        /// </summary>
        bool IsCheckedForConnectionToSameUnit { get; set; }

        /// <summary>
        /// コマンド送信
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <returns></returns>
        bool SendCommand(CommandBase command);

        /// <summary>
        /// 通信開始
        /// </summary>
        void Init();

        /// <summary>
        /// 通信終了
        /// </summary>
        void Close();
    }
}
