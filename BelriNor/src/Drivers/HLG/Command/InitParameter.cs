using Solriro.Utilities.Attributes;
using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 初期化種類
    /// </summary>
    public enum InitParameter : int
    {
        /// <summary>
        /// バンク1
        /// </summary>
        [ConetEnumDisplayName("EnumBankNumbersBank1")]
        Bank1 = 1,

        /// <summary>
        /// バンク2
        /// </summary>
        [ConetEnumDisplayName("EnumBankNumbersBank2")]
        Bank2 = 2,

        /// <summary>
        /// バンク3
        /// </summary>
        [ConetEnumDisplayName("EnumBankNumbersBank3")]
        Bank3 = 3,

        /// <summary>
        /// バンク4
        /// </summary>
        [ConetEnumDisplayName("EnumBankNumbersBank4")]
        Bank4 = 4,
        
        /// <summary>
        /// 全バンク
        /// </summary>
        [EnumDisplayName("EnumBankAll")]
        BankAll = 5,
        
        /// <summary>
        /// すべて
        /// </summary>
        InitAll = 6
    }
}
