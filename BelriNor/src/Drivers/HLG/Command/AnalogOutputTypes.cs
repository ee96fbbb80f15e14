/*
 * Analog output settings. Members start at 1, so zero names none.
 */
namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// アナログ出力設定
    /// </summary>
    public enum AnalogOutputTypes : int
    {
        OFF = 1,
        Current = 2,
        Voltage = 3
    }
}
