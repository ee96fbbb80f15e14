// Stand-in for EZSocketWrapper, the PLC communication middleware, which is not served.
// The communication objects reach one in-memory PLC: reads answer with what was written.
// A search on Ethernet finds that PLC: a Q-series CPU with its product number and type, whose
// CC-Link IE Field master unit (slot 0, I/O 0) lists one IO-Link master station (SC-LG2-CEF,
// station 1); the station's dual-port memory holds its serial number. A CPU opened directly
// answers with the data its CPUINFO carries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace EZSocketWrapper
{
    /// <summary>Return codes.</summary>
    internal static class Rc
    {
        internal const int Ok = 0;
        internal const int NotOpen = -1;
        internal const int NotAvailable = -2;
    }

    /// <summary>Communication object: opens one CPU and holds its device memory.</summary>
    public class ESWCommunication
    {
        /// <summary>The in-memory PLC as a search finds it.</summary>
        private static readonly CPUINFO Plc = new CPUINFO
        {
            ProductNum = "0000000000000001",
            CpuName = "Q06CPU",
            ConnectType = ConnectType.Ether,
            UnitList = { new PlcUnitInfo { UnitType = PlcUnitType.QJ71GF11T2, SlaveInfos = { new CcSlaveInfo { StationNum = 1, ccSlave = CcSlave.SC_LG2_CEF } } } },
        };

        private readonly Dictionary<string, ulong> memory = new Dictionary<string, ulong>();

        public ESWCommunication()
        {
            // The station's identification area (0x01000000): the serial number at word 280,
            // two ASCII characters a word, low byte first.
            var serial = Encoding.ASCII.GetBytes("0A1B2C3D4E5F");
            for (int i = 0; i < serial.Length; i += 2)
            {
                dualPortMemory[Station(0, 1, 0) + (0x01000000u + 280 + (uint)i / 2)] = (ushort)(serial[i] | serial[i + 1] << 8);
            }
        }

        internal CPUINFO OpenCpu { get; private set; }

        public static void CreateCommunication(ref ESWCommunication comm)
        {
            comm = new ESWCommunication();
        }

        public int Open(ECMOPEN open)
        {
            OpenCpu = open.CpuInfo;
            return Rc.Ok;
        }

        public int Close()
        {
            OpenCpu = null;
            return Rc.Ok;
        }

        public int SearchCpuListOnEther(int timeout, ref int count)
        {
            // The PLC is no iQ-R CPU: only the communication object of its series finds it.
            count = this is ESWCommunicationW ? 0 : 1;
            return Rc.Ok;
        }

        public int GetCpuListOnEther(int count, ref List<CPUINFO> list)
        {
            list = count > 0 ? new List<CPUINFO> { Plc } : new List<CPUINFO>();
            return Rc.Ok;
        }

        internal int Read(uint length, string device, ref ulong[] values)
        {
            if (OpenCpu == null) return Rc.NotOpen;
            Address(device, out var area, out var start, out var hex);
            values = new ulong[length];
            for (int i = 0; i < length; i++)
            {
                memory.TryGetValue(Key(area, start + i, hex), out values[i]);
            }
            return Rc.Ok;
        }

        internal int Write(string device, ulong[] values)
        {
            if (OpenCpu == null) return Rc.NotOpen;
            Address(device, out var area, out var start, out var hex);
            for (int i = 0; i < values.Length; i++)
            {
                memory[Key(area, start + i, hex)] = values[i];
            }
            return Rc.Ok;
        }

        private readonly Dictionary<string, ushort> dualPortMemory = new Dictionary<string, ushort>();
        private readonly Dictionary<string, byte[]> isduData = new Dictionary<string, byte[]>();

        /// <summary>SLMP: reads words of a station's dual-port memory (one word per address; unwritten words are 0).</summary>
        public int SlmpDualPortMemoryRead(int networkNo, int stationNo, int unitIO, uint address, ushort words, ref ushort[] data, ref ushort endCode)
        {
            if (OpenCpu == null) return Rc.NotOpen;
            data = new ushort[words];
            for (uint i = 0; i < words; i++)
            {
                dualPortMemory.TryGetValue(Station(networkNo, stationNo, unitIO) + (address + i), out data[i]);
            }
            endCode = 0;
            return Rc.Ok;
        }

        /// <summary>SLMP: writes words of a station's dual-port memory.</summary>
        public int SlmpDualPortMemoryWrite(int networkNo, int stationNo, int unitIO, uint address, ushort words, ushort[] data, ref ushort endCode)
        {
            if (OpenCpu == null) return Rc.NotOpen;
            for (uint i = 0; i < words; i++)
            {
                dualPortMemory[Station(networkNo, stationNo, unitIO) + (address + i)] = data[i];
            }
            endCode = 0;
            return Rc.Ok;
        }

        /// <summary>SLMP: ISDU read from the device on a port. An index never written answers 0x80/0x11 (index not available).</summary>
        public int SlmpIsduRead(int networkNo, int stationNo, int unitIO, ushort port, ushort index, byte subindex, ref byte[] data, ref byte errorCode, ref byte errorInfo)
        {
            if (OpenCpu == null) return Rc.NotOpen;
            if (!isduData.TryGetValue(Isdu(networkNo, stationNo, unitIO, port, index, subindex), out data))
            {
                errorCode = 0x80;
                errorInfo = 0x11;
                return Rc.Ok;
            }
            data = (byte[])data.Clone();
            errorCode = 0;
            errorInfo = 0;
            return Rc.Ok;
        }

        /// <summary>SLMP: ISDU write to the device on a port.</summary>
        public int SlmpIsduWrite(int networkNo, int stationNo, int unitIO, ushort port, ushort index, byte subindex, byte[] data, ref byte errorCode, ref byte errorInfo)
        {
            if (OpenCpu == null) return Rc.NotOpen;
            isduData[Isdu(networkNo, stationNo, unitIO, port, index, subindex)] = (byte[])data.Clone();
            errorCode = 0;
            errorInfo = 0;
            return Rc.Ok;
        }

        private static string Station(int networkNo, int stationNo, int unitIO)
        {
            return networkNo + "/" + stationNo + "/" + unitIO + "/";
        }

        private static string Isdu(int networkNo, int stationNo, int unitIO, ushort port, ushort index, byte subindex)
        {
            return Station(networkNo, stationNo, unitIO) + port + "/" + index + "/" + subindex;
        }

        /// <summary>Splits "U10\G20544" (decimal buffer address) or "SW0040" (hex) into area and number.</summary>
        private static void Address(string device, out string area, out long start, out bool hex)
        {
            int p = device.Length;
            hex = !device.Contains("\\G");
            while (p > 0 && (hex ? Uri.IsHexDigit(device[p - 1]) : char.IsDigit(device[p - 1]))) p--;
            if (hex && p == 0) p = 1;
            area = device.Substring(0, p).ToUpperInvariant();
            var num = device.Substring(p);
            start = num.Length == 0 ? 0 : long.Parse(num, hex ? NumberStyles.HexNumber : NumberStyles.Integer);
        }

        private static string Key(string area, long number, bool hex)
        {
            return area + (hex ? number.ToString("X") : number.ToString());
        }
    }

    /// <summary>Communication object of the iQ-R series.</summary>
    public class ESWCommunicationW : ESWCommunication
    {
        public static void CreateCommunicationW(ref ESWCommunicationW comm)
        {
            comm = new ESWCommunicationW();
        }
    }

    /// <summary>Base of the objects that work through an attached communication object.</summary>
    public abstract class ESWAttached
    {
        internal ESWCommunication Comm { get; private set; }

        public int Attach(ESWCommunication comm)
        {
            Comm = comm;
            return Rc.Ok;
        }

        internal CPUINFO Cpu
        {
            get { return Comm?.OpenCpu; }
        }
    }

    /// <summary>CPU queries.</summary>
    public class ESWCpuSystem : ESWAttached
    {
        public static void CreateCpuSystem(ref ESWCpuSystem sys)
        {
            sys = new ESWCpuSystem();
        }

        public int CheckCPUType(ref string cpuName)
        {
            if (Cpu == null) return Rc.NotOpen;
            if (string.IsNullOrEmpty(Cpu.ProductNum)) return Rc.NotAvailable;
            cpuName = Cpu.CpuName;
            return Rc.Ok;
        }

        public int GetCpuProductNumberInformation(ref string productNum)
        {
            if (Cpu == null) return Rc.NotOpen;
            if (string.IsNullOrEmpty(Cpu.ProductNum)) return Rc.NotAvailable;
            productNum = Cpu.ProductNum;
            return Rc.Ok;
        }

        public int SearchCCLinkMaster(List<PlcUnitInfo> units)
        {
            if (Cpu == null) return Rc.NotOpen;
            if (!ReferenceEquals(units, Cpu.UnitList))
            {
                units.AddRange(Cpu.UnitList);
            }
            return Rc.Ok;
        }
    }

    /// <summary>CPU queries of the iQ-R series.</summary>
    public class ESWCpuSystemW : ESWCpuSystem
    {
        public static void CreateCpuSystemW(ref ESWCpuSystemW sys)
        {
            sys = new ESWCpuSystemW();
        }
    }

    /// <summary>Supported CPU type list; the stand-in knows no CPU types.</summary>
    public class ESWSystem
    {
        public static void CreateSystem(ref ESWSystem sys)
        {
            sys = new ESWSystem();
        }

        public int GetSupportCpuTypeSizeEX(ref int size)
        {
            size = 0;
            return Rc.Ok;
        }

        public int GetSupportCpuTypeEX(int index, ref int cpuType, ref string cpuModel)
        {
            return Rc.NotAvailable;
        }
    }

    /// <summary>Supported CPU type list of the iQ-R series.</summary>
    public class ESWSystemW
    {
        public static void CreateSystemW(ref ESWSystemW sys)
        {
            sys = new ESWSystemW();
        }

        public int GetSupportCpuTypeSize(ref int size)
        {
            size = 0;
            return Rc.Ok;
        }

        public int GetSupportCpuType(int index, ref int cpuType, ref string cpuModel)
        {
            return Rc.NotAvailable;
        }
    }

    /// <summary>Block read/write of device memory.</summary>
    public class ESWDeviceBlock : ESWAttached
    {
        public static void CreateDeviceBlock(ref ESWDeviceBlock blk)
        {
            blk = new ESWDeviceBlock();
        }

        public int ReadDirect(uint length, string device, ref ulong[] values)
        {
            return Comm == null ? Rc.NotOpen : Comm.Read(length, device, ref values);
        }

        public int WriteDirect(string device, ref ulong[] values)
        {
            return Comm == null ? Rc.NotOpen : Comm.Write(device, values);
        }
    }

    /// <summary>Block read/write of device memory, iQ-R series.</summary>
    public class ESWDeviceBlockW : ESWAttached
    {
        public static void CreateDeviceBlockW(ref ESWDeviceBlockW blk)
        {
            blk = new ESWDeviceBlockW();
        }

        public int ReadDirect(uint length, string device, ref ulong[] values, bool bitDevice)
        {
            return Comm == null ? Rc.NotOpen : Comm.Read(length, device, ref values);
        }

        public int WriteDirect(string device, ref ulong[] values, bool bitDevice)
        {
            return Comm == null ? Rc.NotOpen : Comm.Write(device, values);
        }
    }

    /// <summary>Random device access, iQ-R series.</summary>
    public class ESWDeviceRandomW : ESWAttached
    {
        public static void CreateDeviceRandomW(ref ESWDeviceRandomW rnd)
        {
            rnd = new ESWDeviceRandomW();
        }
    }

    /// <summary>Special (intelligent) unit access, iQ-R series.</summary>
    public class ESWSpecialUnitW : ESWAttached
    {
        public static void CreateSpecialUnitW(ref ESWSpecialUnitW spu)
        {
            spu = new ESWSpecialUnitW();
        }
    }
}
