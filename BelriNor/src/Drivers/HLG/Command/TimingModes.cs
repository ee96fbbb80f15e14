/*
 * Timing modes, with Hold at 0 and OneShot at 1, labelled by ControllerHoldTrigger display-name
 * resource keys.
 */
using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// タイミングモード
    /// </summary>
    public enum TimingModes : int
    {
        [EnumDisplayName("ControllerHoldTriggerHold")] 
        Hold    = 0,
        
        [EnumDisplayName("ControllerHoldTriggerOneShot")] 
        OneShot = 1
    }
}
