using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// データ自動書込みFlag：書込みデータ選択
    /// </summary>
    [Flags]
    public enum SLMPWriteDataSelection : short
    {
        /// <summary>
        /// 送出しない
        /// </summary>
        None = 0,

        /// <summary>
        /// 測定値
        /// </summary>
        MeasuredValue = 0x1,

        /// <summary>
        /// 受光波形ピーク
        /// </summary>
        ReceivedWavePeak = 0x2,

        /// <summary>
        /// 内部状態
        /// </summary>
        InternalStateData = 0x4,
        
        /// <summary>
        /// I/O詳細状態
        /// </summary>
        IotFlagDatailData = 0x8,
        
        /// <summary>
        /// 現在のバンクNo
        /// </summary>
        CurrentBankNo = 0x10,
        
        /// <summary>
        /// ラベルデータ
        /// </summary>
        LabelData = 0x20        
    }
}
