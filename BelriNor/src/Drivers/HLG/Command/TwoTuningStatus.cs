using System.ComponentModel;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 2点チューニング状態
    /// </summary>
    public enum TwoTuningStatus : int
    {
        /// <summary>
        /// 2点チューニング条件入力後、チューニング開始前
        /// </summary>
        [Description("実行待ち")]
        Waiting = 0,

        /// <summary>
        /// 2点チューニング実行中(１点目)
        /// </summary>
        [Description("1点目のチューニング実行中")]
        FirstTuning = 1,

        /// <summary>
        /// 2点チューニング実行中(２点目)
        /// </summary>
        [Description("2点目のチューニング実行中")]
        SecondTuning = 2,

        /// <summary>
        /// 2点チューニング実行成功
        /// </summary>
        [Description("2点チューニング実行成功")]
        SecondTuneSucceed = 3,

        /// <summary>
        /// 2点チューニング実行失敗
        /// </summary>
        [Description("2点チューニング実行失敗")]
        TuneFailed = 4
    }
}
