using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 外部出力線の共通機能
    /// </summary>
    public enum OutputFunctions : byte
    {
        /// <summary>
        /// [VAL3]出力
        /// </summary>
        [EnumDisplayName("ControllerExternalOutputTypesVal3")]  
        Val3 = 0,

        /// <summary>
        /// [VAL2]出力
        /// </summary>
        [EnumDisplayName("ControllerExternalOutputTypesVal2")]
        Val2 = 1,

        /// <summary>
        /// ロジック出力
        /// </summary>
        [EnumDisplayName("ControllerExternalOutputTypesLogic")]
        Logic = 2,

        /// <summary>
        /// ロジック出力2
        /// </summary>
        [EnumDisplayName("ControllerExternalOutputTypesLogic2")]
        Logic2 = 3,

        /// <summary>
        /// ホールド出力
        /// </summary>
        [EnumDisplayName("ControllerExternalOutputTypesHold")]
        Hold = 4,
    }
}
