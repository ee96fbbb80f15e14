// Stand-in for the TEConcept.IOLink IODD interpreter library, which is not served.
namespace TEConcept.IOLink.IODD.Types
{
    /// <summary>IODD (IO-Link) revision. The values are the revision ids sent on the wire (0x10 = v1.0).</summary>
    public enum IODDVersion
    {
        IODD10 = 0x10,
        IODD11 = 0x11,
        VERSION_1_0 = IODD10,
    }
}
