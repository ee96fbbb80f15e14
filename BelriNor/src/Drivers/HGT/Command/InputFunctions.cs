using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 外部入力線の共通機能
    /// </summary>
    public enum InputFunctions : byte
    {
        /// <summary>
        /// PRT
        /// </summary>
        [EnumDisplayName("ControllerExternalInputTypesPRT")]
        PRT = 0,

        /// <summary>
        /// BP
        /// </summary>
        [EnumDisplayName("ControllerExternalInputTypesBP")]
        BP = 1,

        /// <summary>
        /// BR
        /// </summary>
        [EnumDisplayName("ControllerExternalInputTypesBR")]
        BR = 2,

        /// <summary>
        /// BT
        /// </summary>
        [EnumDisplayName("ControllerExternalInputTypesBT")]
        BT = 3,

        /// <summary>
        /// PTL
        /// </summary>
        [EnumDisplayName("ControllerExternalInputTypesPTL")]
        PTL = 4
    }
}
