/*
 * Holds one index and mask pair that CCLGWMasterEvent uses to test an event bit: the index picks a
 * 16-bit word from the event data and the mask selects bits in it.
 */
using System;
using System.Runtime.Serialization;

namespace IOLinkCore.Communications
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class CCLGWEventBitInfo
    {
        public CCLGWEventBitInfo(byte index,ushort mask)
        {
            Index = index;
            Mask = mask;
        }

        [DataMember]
        public byte Index { get; private set; }
        [DataMember]
        public ushort Mask { get; private set; }
    }
}
