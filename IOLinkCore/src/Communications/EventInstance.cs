namespace IOLinkCore.Communications
{
    /// <summary>
    /// IO-Link event instance
    /// </summary>
    public enum EventInstance : byte
    {

        /// <summary>unknown</summary>
        UNKNOWN = 0,

        /// <summary>physical layer</summary>
        PHYSICAL_LAYER = 1,

        /// <summary>data layer</summary>
        DATA_LAYER = 2,

        /// <summary>application layer</summary>
        APPLICATION_LAYER = 3,

        /// <summary>application</summary>
        APPLICATION = 4,

    }
}
