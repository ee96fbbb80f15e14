namespace IOLinkCore.Communications
{
    /// <summary>
    /// Data Storage configuration
    /// </summary>
    public enum DSConfig : byte
    {
        /// <summary>It is prohibited (setting value 0 (0x00))</summary>
        DISABLED = 0x00,
        /// <summary>Enabled ・ Upload only (set value 129 (0x81))</summary>
        ENABLED_UPLOAD_ONLY = 0x81,
        /// <summary>Enabled ・ Download only (setting value 130 (0x82))</summary>
        ENABLED_DOWNLOAD_ONLY = 0x82,
        /// <summary>Enabled ・ Both upload and download (set value 131 (0x83))</summary>
        ENABLED_BOTH = 0x83
    }
}
