/*
 * Received-light level modes, labelled through System.ComponentModel Description attributes
 * holding Japanese text rather than resource keys.
 */
using System.ComponentModel;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 受光レベルのモード
    /// </summary>
    public enum PowerModeTypes : int
    {
        [Description("オート")]
        Auto = 0,
        
        [Description("2点チューニング")]
        TwoTuning = 1
    }
}
