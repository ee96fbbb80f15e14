namespace IOLinkCore.Communications
{
    /// <summary>
    /// the communication type
    /// </summary>
    public enum CommMode
    {
        /// <summary>ethernet</summary>
        COM1,

        /// <summary>serial</summary>
        COM2,

        /// <summary>usb</summary>
        COM3
    }
}
