namespace IOLinkCore.Communications
{
    /// <summary>
    /// Event type
    /// </summary>
    public enum EventType : byte
    {
        /// <summary>message</summary>
        MESSAGE = 0x10,

        /// <summary>warning</summary>
        WARNING = 0x20,

        /// <summary>error</summary>
        ERROR = 0x30,
    }
}
