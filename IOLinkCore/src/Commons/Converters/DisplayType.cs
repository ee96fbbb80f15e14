using System;

namespace IOLinkCore.Commons.Converters
{
    /// <summary>
    /// Define a constants representing format specifications.
    /// </summary>
    public enum DisplayType
    {
        /// <summary>No specified format.</summary>
        NONE,

        /// <summary>Specified in Binary.</summary>
        BIN,

        /// <summary>Specified in Hexadecimal.</summary>
        HEX,

        /// <summary>Specified in Decimal.</summary>
        DEC,
    }
}
