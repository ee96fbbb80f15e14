using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// SLMP:DSTプロセッサ番号の種類
    /// </summary>
    public enum SLMPDstProcessorNoTypes : int
    {
        /// <summary>
        /// デフォルト設定
        /// </summary>
        [EnumDisplayName("ControllerSLMPDefaultProcessor")]
        DefaultProcessor = 0x03FF,


        /// <summary>
        /// 制御プロセッサ
        /// </summary>
        [EnumDisplayName("ControllerSLMPControlProcessor")]
        ControlProcessor = 0x03D0,


        /// <summary>
        /// WAITプロセッサ
        /// </summary>
        [EnumDisplayName("ControllerSLMPWaitProcessor")]
        WaitProcessor = 0x03D1,


        /// <summary>
        /// Aプロセッサ
        /// </summary>
        [EnumDisplayName("ControllerSLMPAProcessor")]
        AProcessor = 0x03D2,


        /// <summary>
        /// Bプロセッサ
        /// </summary>
        [EnumDisplayName("ControllerSLMPBProcessor")]
        BProcessor = 0x03D3,


        /// <summary>
        /// 多重プロセッサ１
        /// </summary>
        [EnumDisplayName("ControllerSLMPMultiProcessor1")]
        MultiProcessor1 = 0x03E0,


        /// <summary>
        /// 多重プロセッサ２
        /// </summary>
        [EnumDisplayName("ControllerSLMPMultiProcessor2")]
        MultiProcessor2 = 0x03E1,


        /// <summary>
        /// 多重プロセッサ３
        /// </summary>
        [EnumDisplayName("ControllerSLMPMultiProcessor3")]
        MultiProcessor3 = 0x03E2,


        /// <summary>
        /// 多重プロセッサ４
        /// </summary>
        [EnumDisplayName("ControllerSLMPMultiProcessor4")]
        MultiProcessor4 = 0x03E3,
    }
}
