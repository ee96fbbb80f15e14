namespace IOLinkCore.Communications
{
    /// <summary>
    /// Defines a constants representing type characterize in EZSGW communications.
    /// </summary>
    public enum HeaderType : byte
    {
        /// <summary>IO-Link Ver1.1.2</summary>
        IOLINK_2 = 0x02,

        /// <summary>IO-Link Ver1.1.3</summary>
        IOLINK_3 = 0x03,

        /// <summary>idd acyclic guard.</summary>
        INDIRECT = 0x80, // indirect param use.
    }
}
