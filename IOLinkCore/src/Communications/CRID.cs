using System;

namespace IOLinkCore.Communications
{
    /// <summary>
    /// Compatible Revision ID
    /// </summary>
    public enum CRID : Byte
    {
        /// <summary>v1.0</summary>
        V_1_0 = 0x10,

        /// <summary>v1.1</summary>
        V_1_1 = 0x11,
    }
}
