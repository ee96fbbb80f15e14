namespace IOLinkCore.Communications
{
    /// <summary>
    /// IO-Link event mode
    /// </summary>
    public enum EventMode : byte
    {
        /// <summary>single shot</summary>
        SINGLESHOT = 0x40,

        /// <summary>restoration</summary>
        RESTOATION = 0x80,

        /// <summary>occurrence</summary>
        OCCURRENCE = 0xC0
    }
}
