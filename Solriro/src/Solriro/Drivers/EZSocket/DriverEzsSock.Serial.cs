/*
 * Enums for selecting a serial port and a CRID byte.
 */
namespace Solriro.Drivers.EZSocket {
    /// <summary>シリアルポートのモード</summary>
    public enum CommModes : int {
        /// <summary>COM1</summary>
        COM1 = 0,
        /// <summary>COM2</summary>
        COM2 = 1,
        /// <summary>COM3</summary>
        COM3 = 2
    }

    /// <summary>
    /// CRID values are 0x10 and 0x11 rather than indices starting at zero.
    /// </summary>
    public enum CRID : byte {
        V10 = 0x10,
        V11 = 0x11
    }
}
