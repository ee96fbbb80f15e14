// Stand-in for EZSocketWrapper, the PLC communication middleware, which is not served.
// Plain data and enums, with the members the callers use.
using System.Collections.Generic;

namespace EZSocketWrapper
{
    /// <summary>PLC series.</summary>
    public enum SeriesType
    {
        Unknown,
        IQR,
        CCLink,
    }

    /// <summary>How a CPU is reached.</summary>
    public enum ConnectType
    {
        Ether,
        Serial,
    }

    /// <summary>Network master unit types.</summary>
    public enum PlcUnitType
    {
        Unknown,
        R71En71,
        RJ71GF11T2,
        RD71GF,
        RJ61Bt11,
        L26CPU_BT,
        LJ71GF11T2,
        LJ61Bt11,
        QJ71GF11T2,
        QD77GF16,
        QJ61BT11N,
    }

    /// <summary>Station kinds found under a master.</summary>
    public enum CcSlave
    {
        Unknown,
        SC_GU3_01,
        SC_GU3_04,
        SC_HG1_C,
        SC_HG1_CEF,
        SC_LG1_CEF,
        SC_LG2_CEF,
    }

    /// <summary>Limits and codes.</summary>
    public static class Const
    {
        /// <summary>Highest IE Field station number.</summary>
        public const int IefStationMax = 120;

        /// <summary>Highest CC-Link station number.</summary>
        public const int CcStationMax = 64;

        /// <summary>Maker code of the stations this tool handles.</summary>
        public const ushort MakerCodePidsx = 0;
    }

    /// <summary>One CPU found on the network or a serial line.</summary>
    public class CPUINFO
    {
        public string ProductNum = string.Empty;
        public string CpuName { get; set; } = string.Empty;
        public int CpuType { get; set; }
        public SeriesType SeriesType { get; set; }
        public ConnectType ConnectType { get; set; }
        public List<PlcUnitInfo> UnitList { get; set; } = new List<PlcUnitInfo>();
    }

    /// <summary>One network master unit on a CPU.</summary>
    public class PlcUnitInfo
    {
        public PlcUnitType UnitType { get; set; }
        public string ProductNum { get; set; } = string.Empty;
        public int SlotNum { get; set; }
        public int XyTop { get; set; }
        public bool IsIQR { get; set; }
        public bool IsEtherAndIEField { get; set; }
        public int TotalNumbOfConnectedDevices { get; set; }
        public List<CcSlaveInfo> SlaveInfos { get; set; } = new List<CcSlaveInfo>();
    }

    /// <summary>One station under a master, with its link-device allocation.</summary>
    public class CcSlaveInfo
    {
        public int StationNum { get; set; }
        public ushort MakerCode { get; set; }
        public CcSlave ccSlave { get; set; }
        public int networkNo { get; set; }
        public int StationInfo { get; set; }
        public uint rxOffset { get; set; }
        public uint rxSize { get; set; }
        public uint ryOffset { get; set; }
        public uint rySize { get; set; }
        public uint rwrOffset { get; set; }
        public uint rwrSize { get; set; }
        public uint rwwOffset { get; set; }
        public uint rwwSize { get; set; }
    }

    /// <summary>Open parameters built from a CPU.</summary>
    public class ECMOPEN
    {
        public ECMOPEN(CPUINFO cpuInfo)
        {
            CpuInfo = cpuInfo;
        }

        public CPUINFO CpuInfo { get; }
    }
}
