/*
 * Discovers controllers reachable over Ethernet and serial links through the EZSocket wrapper and
 * turns them, their network master units and some field stations into Device objects keyed by
 * 12-byte ids. GetDevices calls Search, which holds the shared EZSocketManager lock while it lists
 * CPUs, resolves each CPU's type, reads its product number and asks it for CC-Link and IE Field
 * masters. For each master found, SearchPidsxIEFieldSlave or SearchPidsxCcLinkSlave reads station
 * records from the master's buffer memory and appends CcSlaveInfo entries to that unit. GetDevices
 * then packs family prefixes, product numbers and slot numbers into the ids. For SC_LG2_CEF
 * stations it also reads a serial number over SLMP.
 */
using System;
using System.Collections.Generic;
using static Solriro.Types.ConetEnums;
using AldaTia.Logs;
using Solriro.Models;
using EZSocketWrapper;
using System.Text;

namespace Solriro.Drivers.EZSocket
{
    /// <summary>
    /// Holds only constants, so every GetDevices call runs a full search through the shared
    /// EZSocketManager singleton.
    /// </summary>
    internal class EZSocketSearch
    {
        /// <summary>
        /// Passed unchanged to both SearchCpuListOnEther calls in Search, one on EswComm and one on
        /// EswCommW.
        /// </summary>
        private const int SearchTimeOutTime = 1000;

        //R04CPU
        private const byte RSeriesCpuProductID1 = 0xFE;
        /// <summary>
        /// Each three-constant group is a prefix that GetDevices writes into bytes 0 to 2 of a
        /// device id. The CPU groups share 0xFE, 0xD0 and differ only in the third byte, which is
        /// chosen by the first letter of the CPU name.
        /// </summary>
        private const byte RSeriesCpuProductID2 = 0xD0;
        private const byte RSeriesCpuProductID3 = 0x00;

        //F04CPU
        private const byte FSeriesCpuProductID1 = 0xFE;
        private const byte FSeriesCpuProductID2 = 0xD0;
        private const byte FSeriesCpuProductID3 = 0x01;

        //Q06CPU
        private const byte QSeriesCpuProductID1 = 0xFE;
        private const byte QSeriesCpuProductID2 = 0xD0;
        private const byte QSeriesCpuProductID3 = 0x02;

        //L07CPU
        private const byte LSeriesCpuProductID1 = 0xFE;
        private const byte LSeriesCpuProductID2 = 0xD0;
        private const byte LSeriesCpuProductID3 = 0x03;

        //R71en71
        private const byte R71en71ProductID1 = 0xFE;
        /// <summary>
        /// The master-unit groups share 0xFE, 0xD1 and differ in the third byte; GetDevices picks
        /// the group from the unit's PlcUnitType.
        /// </summary>
        private const byte R71en71ProductID2 = 0xD1;
        private const byte R71en71ProductID3 = 0x00;

        //RJ71gf11-t2
        private const byte RJ71gf11ProductID1 = 0xFE;
        private const byte RJ71gf11ProductID2 = 0xD1;
        private const byte RJ71gf11ProductID3 = 0x01;

        //RD71gf
        private const byte RD71gfProductID1 = 0xFE;
        private const byte RD71gfProductID2 = 0xD1;
        private const byte RD71gfProductID3 = 0x02;

        //RJ61bt11
        private const byte RJ61bt11ProductID1 = 0xFE;
        private const byte RJ61bt11ProductID2 = 0xD1;
        private const byte RJ61bt11ProductID3 = 0x03;

        //L LJ71gf11-t2
        private const byte LJ71gf11ProductID1 = 0xFE;
        private const byte LJ71gf11ProductID2 = 0xD1;
        private const byte LJ71gf11ProductID3 = 0x04;

        //L LJ61bt11
        private const byte LJ61bt11ProductID1 = 0xFE;
        private const byte LJ61bt11ProductID2 = 0xD1;
        private const byte LJ61bt11ProductID3 = 0x05;

        //L26CPU-BT
        private const byte L26cpubtProductID1 = 0xFE;
        private const byte L26cpubtProductID2 = 0xD1;
        private const byte L26cpubtProductID3 = 0x06;

        //L26CPU-P-BT
        private const byte L26cpupbtProductID1 = 0xFE;
        private const byte L26cpupbtProductID2 = 0xD1;
        private const byte L26cpupbtProductID3 = 0x07;

        //QJ71gf11-t2
        private const byte QJ71gf11ProductID1 = 0xFE;
        private const byte QJ71gf11ProductID2 = 0xD1;
        private const byte QJ71gf11ProductID3 = 0x08;

        //QD77gf16
        private const byte QD77gf16ProductID1 = 0xFE;
        private const byte QD77gf16ProductID2 = 0xD1;
        private const byte QD77gf16ProductID3 = 0x09;

        //QJ61bt11
        private const byte QJ61bt11ProductID1 = 0xFE;
        private const byte QJ61bt11ProductID2 = 0xD1;
        private const byte QJ61bt11ProductID3 = 0x0A;

        //SC_LG2_CEF
        private const byte ScLg2cefProductID1 = 0x0C;
        /// <summary>
        /// Prefix for SC_LG2_CEF stations, the only kind of slave that GetDevices turns into a
        /// Device.
        /// </summary>
        private const byte ScLg2cefProductID2 = 0x0F;
        private const byte ScLg2cefProductID3 = 0x02;

        /// <summary>
        /// Compared with CcSlave.ToString(), so it must equal the enum member name with
        /// underscores, not the hyphenated model names read from the station.
        /// </summary>
        private const string ScLg2cefPid = "SC_LG2_CEF";

        /// <summary>
        /// Builds a flat list in tree order: each CPU, then each of its master units, each unit
        /// followed by its SC_LG2_CEF stations. Ids are 12 bytes. Bytes 0 to 2 hold the family
        /// prefix, byte 3 holds the slot for units, and the later bytes hold the hex-decoded
        /// product or serial number. An empty search yields an empty list.
        /// </summary>
        public IList<Device> GetDevices()
        {
            // Search does the discovery; apart from the SLMP serial read for SC_LG2_CEF stations,
            // this method only reshapes what Search returned.
            var searchResults = Search();

            //CPU
            var devList = new List<Device>();
            foreach (var e in searchResults)
            {
                var pid = new byte[12];
                // Only the first letter selects the prefix. A name starting with any other letter
                // leaves bytes 0 to 2 at zero, and an empty CpuName makes Substring throw.
                string str = e.CpuName.Substring(0, 1);
                switch (str)
                {
                    case "R":
                        pid[0] = RSeriesCpuProductID1;
                        pid[1] = RSeriesCpuProductID2;
                        pid[2] = RSeriesCpuProductID3;
                        break;
                    case "F":
                        pid[0] = FSeriesCpuProductID1;
                        pid[1] = FSeriesCpuProductID2;
                        pid[2] = FSeriesCpuProductID3;
                        break;
                    case "Q":
                        pid[0] = QSeriesCpuProductID1;
                        pid[1] = QSeriesCpuProductID2;
                        pid[2] = QSeriesCpuProductID3;
                        break;
                    case "L":
                        pid[0] = LSeriesCpuProductID1;
                        pid[1] = LSeriesCpuProductID2;
                        pid[2] = LSeriesCpuProductID3;
                        break;
                }

				// A CPU whose product number is not exactly 16 characters gets no Device, and
				// neither do its units or stations, because continue also skips the unit loop.
				ConetLog.Assert (e.ProductNum.Length == 16, LogTypes.Debug, "CPUの製造番号が16桁以外です Code:" + e.ProductNum);
				if (e.ProductNum.Length != 16) {
					continue;
				}
                // Each pair of hex digits becomes one byte, so 16 characters fill pid[4] through
                // pid[11]; for example, a number starting "3241" gives pid[4] = 0x32 and pid[5] =
                // 0x41. pid[3] stays zero for CPUs.
                var n = 4;
                for (var i = 0; i < e.ProductNum.Length; i += 2)
                {
                    var ch = (char)Convert.ToInt32(e.ProductNum.Substring(i, 2), 16);
                    pid[n] = Convert.ToByte(ch);
                    n += 1;
                }
                // The CPU device carries only its id and name; its connection, hardware and status
                // objects are fresh defaults.
                var dev = new Device(new DeviceId(pid), e.CpuName, new ConnectionInfo(), new HardwareInfo(), new DeviceStatus());
                devList.Add(dev);

                // The loop runs by index because EZSocketOptions later needs the CPU together with
                // the master and slave positions to reach a station.
                for (int masterIndex = 0; masterIndex < e.UnitList.Count; masterIndex++)
                {
                    var master = e.UnitList[masterIndex];
                    // The unit's enum name becomes its Device name.
                    var type = master.UnitType.ToString();
                    var pidm = new byte[12];
                    // Unit types not matched below keep a zero prefix but still become Devices.
                    if (master.UnitType == PlcUnitType.R71En71)
                    {
                        pidm[0] = R71en71ProductID1;
                        pidm[1] = R71en71ProductID2;
                        pidm[2] = R71en71ProductID3;
                    }
                    else if (master.UnitType == PlcUnitType.RJ71GF11T2)
                    {
                        pidm[0] = RJ71gf11ProductID1;
                        pidm[1] = RJ71gf11ProductID2;
                        pidm[2] = RJ71gf11ProductID3;
                    }
                    else if (master.UnitType == PlcUnitType.RD71GF)
                    {
                        pidm[0] = RD71gfProductID1;
                        pidm[1] = RD71gfProductID2;
                        pidm[2] = RD71gfProductID3;
                    }
                    else if (master.UnitType == PlcUnitType.RJ61Bt11)
                    {
                        pidm[0] = RJ61bt11ProductID1;
                        pidm[1] = RJ61bt11ProductID2;
                        pidm[2] = RJ61bt11ProductID3;
                    }
                    else if (master.UnitType == PlcUnitType.L26CPU_BT)
                    {
                        pidm[0] = L26cpubtProductID1;
                        pidm[1] = L26cpubtProductID2;
                        pidm[2] = L26cpubtProductID3;
                    }
                    else if (master.UnitType == PlcUnitType.QJ71GF11T2)
                    {
                        pidm[0] = QJ71gf11ProductID1;
                        pidm[1] = QJ71gf11ProductID2;
                        pidm[2] = QJ71gf11ProductID3;
                    }
                    else if (master.UnitType == PlcUnitType.QD77GF16)
                    {
                        pidm[0] = QD77gf16ProductID1;
                        pidm[1] = QD77gf16ProductID2;
                        pidm[2] = QD77gf16ProductID3;
                    }
                    else if (master.UnitType == PlcUnitType.QJ61BT11N)
                    {
                        pidm[0] = QJ61bt11ProductID1;
                        pidm[1] = QJ61bt11ProductID2;
                        pidm[2] = QJ61bt11ProductID3;
                    }
                    else if (master.UnitType == PlcUnitType.LJ71GF11T2)
                    {
                        pidm[0] = LJ71gf11ProductID1;
                        pidm[1] = LJ71gf11ProductID2;
                        pidm[2] = LJ71gf11ProductID3;
                    }
                    else if (master.UnitType == PlcUnitType.LJ61Bt11)
                    {
                        pidm[0] = LJ61bt11ProductID1;
                        pidm[1] = LJ61bt11ProductID2;
                        pidm[2] = LJ61bt11ProductID3;
                    }
                    // Uses the same hex-pair decoding as the CPU, starting at pidm[4]. There is no
                    // length check here; a 16-character number fills pidm[4] to pidm[11].
                    var n2 = 4;
                    for (var i = 0; i < master.ProductNum.Length; i += 2)
                    {
                        var ch = (char)Convert.ToInt32(master.ProductNum.Substring(i, 2), 16);
                        pidm[n2] = Convert.ToByte(ch);
                        n2 += 1;
                    }
                    // Byte 3 takes the slot number, cut to its low eight bits by the cast.
                    pidm[3] = (byte)master.SlotNum;
                    var devm = new Device(new DeviceId(pidm), type, new ConnectionInfo(), new HardwareInfo(), new DeviceStatus());
                    devList.Add(devm);

                    // Only stations classified as SC_LG2_CEF become Devices.
                    // SearchPidsxIEFieldSlave is the only place that assigns that kind, from
                    // "SC-LG2-CEF" or "SC-LG2-CEF-P", so stations found by the CC-Link scan never
                    // appear here.
                    for (int slaveIndex = 0; slaveIndex < master.SlaveInfos.Count; slaveIndex++)
                    {
                        var slaveName = master.SlaveInfos[slaveIndex].ccSlave.ToString();
                        if (slaveName == ScLg2cefPid)
                        {
                            var pids = new byte[12];
                            pids[0] = ScLg2cefProductID1;
                            pids[1] = ScLg2cefProductID2;
                            pids[2] = ScLg2cefProductID3;

                            pids[11] = (byte)master.SlotNum;

							// Unlike the CPU and unit devices, which get an empty ConnectionInfo,
							// the station's Device keeps this one with its type and addressing
							// options.
							var conInfo = new ConnectionInfo {
								Type = ConnectionTypes.CCLinkIEField,
								EZSocketOptions = new EZSocketOptions(e,masterIndex,slaveIndex)
							};
                            
                            // A new EZSocketComm is created for each station and sends one SLMP
                            // dual-port memory request; after it succeeds, the command's
                            // SerialNumber is decoded below.
                            EZSocketComm ezSocketCommSlave = new EZSocketComm(conInfo.EZSocketOptions);
							IOLinkSerialNumberCommand command = new IOLinkSerialNumberCommand();
                            if(!ezSocketCommSlave.SLMP_DualPortMemory(command))
							{
                                // A failed read logs an error and skips only this station; the
                                // master's remaining stations are still tried.
                                ConetLog.Assert(false, LogTypes.Error, "IOLinkMasterLG2 ReadPortsDeviceStatus SendCommandに失敗しました");
                                continue;
                            }
                            // Reads six hex pairs (12 characters) from the serial, e.g. a serial
                            // of 12 digits fills pids[6]..pids[11]; a station whose serial could
                            // not be read is skipped above.
                            var ii = 6;
                            var nn = 0;
                            while(ii < 12){
								// nn walks the serial two characters at a time while ii walks the
								// id bytes, so the serial needs at least 12 characters or
								// Substring throws.
								var chLG = (char)Convert.ToInt32(command.SerialNumber.Substring(nn, 2), 16);
                                pids[ii] = Convert.ToByte(chLG);
                                ii += 1;
								nn +=2;
                            }
                            // The Device is named with the enum name SC_LG2_CEF, not the model
                            // string the station reported.
                            var dev2 = new Device(new DeviceId(pids), slaveName, conInfo, new HardwareInfo(), new DeviceStatus());
                            devList.Add(dev2);
                        }
                    }
                }
            }
            return devList;
        }

        /// <summary>
        /// Runs all discovery under EZSocketManager.Instance.LockObject, so other holders of that
        /// lock can't use the shared connection objects while this method opens and closes them
        /// repeatedly. Returns an empty list if EswComm, EswCommW or EswCpuSys is null. The CPUINFO
        /// objects are updated in place with CpuType, ProductNum and UnitList. A CPU whose later
        /// lookups fail still stays in the list with whatever was filled in.
        /// </summary>
        private List<CPUINFO> Search()
        {
            var list = new List<CPUINFO>();

            lock (EZSocketManager.Instance.LockObject)
            {
                if (EZSocketManager.Instance.EswComm == null)
                {
                    ConetLog.Assert(false, LogTypes.Debug, "EswCommがnullの為検索できません");
                    return list;
                }

                if (EZSocketManager.Instance.EswCommW == null)
                {
                    ConetLog.Assert(false, LogTypes.Debug, "EswCommWがnullの為検索できません");
                    return list;
                }

                if (EZSocketManager.Instance.EswCpuSys == null)
                {
                    ConetLog.Assert(false, LogTypes.Debug, "EswCpuSysがnullの為検索できません");
                    return list;
                }

                // Closes any open connection so the searches and serial probes below start closed.
                EZSocketManager.Instance.EZSocketClose();
                int searchNum = 0;
                // Each Ethernet search first reports a count, then fetches that many entries.
                // EswComm and EswCommW are searched separately, and the W objects are also used
                // for the iQ-R probe and the iQ-R lookups below.
                EZSocketManager.Instance.EswComm.SearchCpuListOnEther(SearchTimeOutTime, ref searchNum);
                List<CPUINFO> arrayNet = null;
                EZSocketManager.Instance.EswComm.GetCpuListOnEther(searchNum, ref arrayNet);

                int searchNumW = 0;
                EZSocketManager.Instance.EswCommW.SearchCpuListOnEther(SearchTimeOutTime, ref searchNumW);
                List<CPUINFO> arrayNetW = null;
                EZSocketManager.Instance.EswCommW.GetCpuListOnEther(searchNumW, ref arrayNetW);

                List<CPUINFO> arraySer = new List<CPUINFO>();

                //シリアルQCPU(QnUCPU)
                CPUINFO ii = new CPUINFO()
                {
                    ConnectType = ConnectType.Serial,
                    CpuName = "Q"
                };
                // Serial CPUs are found by probing: a CPUINFO with a one-letter placeholder name
                // is opened as a serial connection. If CheckCPUType succeeds, the placeholder is
                // replaced by the reported name and the entry is kept.
                var op = new ECMOPEN(ii);
                if (EZSocketManager.Instance.EswComm.Open(op) == 0)
                {
                    string cpuName = string.Empty;
                    if (EZSocketManager.Instance.EswCpuSys.CheckCPUType(ref cpuName) == 0)
                    {
                        ii.CpuName = cpuName;
                        arraySer.Add(ii);
                    }
                }
                // The connection is closed before each next Open, so the Q, L and R probes don't
                // share a connection.
                EZSocketManager.Instance.EZSocketClose();
                //シリアルLCPU(LnCPU)
                ii = new CPUINFO()
                {
                    ConnectType = ConnectType.Serial,
                    CpuName = "L"
                };
                op = new ECMOPEN(ii);
                if (EZSocketManager.Instance.EswComm.Open(op) == 0)
                {
                    string cpuName = string.Empty;
                    if (EZSocketManager.Instance.EswCpuSys.CheckCPUType(ref cpuName) == 0)
                    {
                        ii.CpuName = cpuName;
                        arraySer.Add(ii);
                    }
                }

                EZSocketManager.Instance.EZSocketClose();
                //シリアルiQ-R
                ii = new CPUINFO()
                {
                    ConnectType = ConnectType.Serial,
                    CpuName = "R"
                };
                op = new ECMOPEN(ii);
                // The iQ-R probe uses EswCommW and EswCpuSysW, where the Q and L probes use
                // EswComm and EswCpuSys.
                if (EZSocketManager.Instance.EswCommW.Open(op) == 0)
                {
                    string cpuName = string.Empty;
                    if (EZSocketManager.Instance.EswCpuSysW.CheckCPUType(ref cpuName) == 0)
                    {
                        ii.CpuName = cpuName;
                        arraySer.Add(ii);
                    }
                }

                EZSocketManager.Instance.EZSocketClose();
                // The result order is EswComm Ethernet CPUs, then EswCommW Ethernet CPUs, then
                // serial CPUs; GetDevices emits CPUs in this same order.
                list.AddRange(arrayNet);
                list.AddRange(arrayNetW);
                list.AddRange(arraySer);

                //CPU読み込み
                foreach (var i in list)
                {
                    // iQ-R CPUs use the W system objects and the non-EX lookups; every other
                    // series uses EswSys and the EX variants.
                    if (i.SeriesType == SeriesType.IQR)
                    {
                        //CPUのモデル名を探してCPUタイプをセットする
                        int cpuTypeSize = 0;
                        // The supported-type table is scanned by index until an entry's model
                        // equals CpuName; if none matches, CpuType keeps its earlier value. A
                        // failing single entry is logged and the scan moves on. Failing to get the
                        // table size skips the rest of this CPU's steps.
                        if (EZSocketManager.Instance.EswSysW.GetSupportCpuTypeSize(ref cpuTypeSize) == 0)
                        {
                            for (int j = 0; j < cpuTypeSize; j++)
                            {
                                int cpuType = 0;
                                string cpuModel = string.Empty;
                                if (EZSocketManager.Instance.EswSysW.GetSupportCpuType(j, ref cpuType, ref cpuModel) == 0)
                                {
                                    if (!i.CpuName.Equals(cpuModel))
                                    {
                                        continue;
                                    }
                                    i.CpuType = cpuType;
                                    break;
                                }

                                ConetLog.Assert(false, LogTypes.Debug, "iQ-R CPUタイプ取得に失敗しました");
                                continue;
                            }
                        }
                        else
                        {
                            ConetLog.Assert(false, LogTypes.Debug, "iQ-R CPUタイプ個数取得に失敗しました");
                            continue;
                        }

                        //CPU製造番号チェック
                        if (EZSocketManager.Instance.EZSocketOpen(i))
                        {
                            // EZSocketOpen connects to this CPU first. ProductNum is filled by
                            // ref, and GetDevices keeps the CPU only if the result has 16
                            // characters.
                            if (EZSocketManager.Instance.EswCpuSysW.GetCpuProductNumberInformation(ref i.ProductNum) != 0)
                            {
                                ConetLog.Assert(false, LogTypes.Debug, "iQ-R 製造番号取得に失敗しました");
                                continue;
                            }
                        }
                        else
                        {
                            ConetLog.Assert(false, LogTypes.Debug, "iQ-R EZSocketのオープンに失敗しました");
                            continue;
                        }

                        //CC-Linkマスタ、IEFマスタ探して入れる

                        if (EZSocketManager.Instance.EZSocketOpen(i))
                        {
                            // The CPU is opened again before the master search. SearchCCLinkMaster
                            // fills UnitList, and each unit's type decides which scan fills its
                            // SlaveInfos; types in neither group get no station scan.
                            if (EZSocketManager.Instance.EswCpuSysW.SearchCCLinkMaster(i.UnitList) == 0)
                            {
                                foreach (var unit in i.UnitList)
                                {
                                    // On iQ-R all five IE Field master types are scanned,
                                    // including RJ71GF11T2 and RD71GF, which the non-iQ-R branch
                                    // does not scan.
                                    if (unit.UnitType == PlcUnitType.R71En71 ||
                                        unit.UnitType == PlcUnitType.LJ71GF11T2 ||
                                        unit.UnitType == PlcUnitType.QJ71GF11T2 ||
                                        unit.UnitType == PlcUnitType.RJ71GF11T2 ||
                                        unit.UnitType == PlcUnitType.RD71GF)
                                    {
                                        SearchPidsxIEFieldSlave(unit);
                                    }
                                    else if (unit.UnitType == PlcUnitType.RJ61Bt11 ||
                                             unit.UnitType == PlcUnitType.L26CPU_BT ||
                                             unit.UnitType == PlcUnitType.LJ61Bt11 ||
                                             unit.UnitType == PlcUnitType.QJ61BT11N)
                                    {
                                        SearchPidsxCcLinkSlave(unit);
                                    }
                                }
                            }
                            else
                            {
                                ConetLog.Assert(false, LogTypes.Debug, "iQ-R CC-Linkマスタ、IE Fieldマスタの検索に失敗しました");
                                continue;
                            }
                        }
                        else
                        {
                            ConetLog.Assert(false, LogTypes.Debug, "iQ-R EZSocketのオープンに失敗しました");
                            continue;
                        }
                    }
                    else
                    {
                        //CPUのモデル名を探してCPUタイプをセットする
                        int supportCpuType = 0;
                        // Same model-name lookup as the iQ-R branch, using the EX calls on EswSys.
                        if (EZSocketManager.Instance.EswSys.GetSupportCpuTypeSizeEX(ref supportCpuType) == 0)
                        {
                            for (int j = 0; j < supportCpuType; j++)
                            {
                                int cpuType = 0;
                                string cpuModel = string.Empty;
                                if (EZSocketManager.Instance.EswSys.GetSupportCpuTypeEX(j, ref cpuType, ref cpuModel) == 0)
                                {
                                    if (!i.CpuName.Equals(cpuModel))
                                    {
                                        continue;
                                    }
                                    i.CpuType = cpuType;
                                    break;
                                }

                                ConetLog.Assert(false, LogTypes.Debug, "CPUタイプ取得に失敗しました");
                            }
                        }
                        else
                        {
                            ConetLog.Assert(false, LogTypes.Debug, "CPUタイプ個数取得に失敗しました");
                            // Unlike the iQ-R branch, failing to read the table size here ends the
                            // whole search. The list is returned at once, and later CPUs get no
                            // type, product number or units.
                            return list;
                        }

                        //CPU製造番号チェック
                        if (EZSocketManager.Instance.EZSocketOpen(i))
                        {
                            if (EZSocketManager.Instance.EswCpuSys.GetCpuProductNumberInformation(ref i.ProductNum) != 0)
                            {
                                ConetLog.Assert(false, LogTypes.Debug, "製造番号取得に失敗しました");
                                continue;
                            }
                        }
                        else
                        {
                            ConetLog.Assert(false, LogTypes.Debug, "EZSocketのオープンに失敗しました");
                            continue;
                        }

                        //CC-Linkマスタ、IEFマスタ探して入れる

                        if (EZSocketManager.Instance.EZSocketOpen(i))
                        {
                            if (EZSocketManager.Instance.EswCpuSys.SearchCCLinkMaster(i.UnitList) == 0)
                            {
                                foreach (var unit in i.UnitList)
                                {
                                    // Only three IE Field master types are scanned in this branch.
                                    if (unit.UnitType == PlcUnitType.R71En71 || unit.UnitType == PlcUnitType.LJ71GF11T2 || unit.UnitType == PlcUnitType.QJ71GF11T2)
                                    {
                                        SearchPidsxIEFieldSlave(unit);
                                    }
                                    else if (unit.UnitType == PlcUnitType.RJ61Bt11 ||
                                             unit.UnitType == PlcUnitType.L26CPU_BT ||
                                             unit.UnitType == PlcUnitType.LJ61Bt11 ||
                                             unit.UnitType == PlcUnitType.QJ61BT11N)
                                    {
                                        SearchPidsxCcLinkSlave(unit);
                                    }
                                }
                            }
                            else
                            {
                                ConetLog.Assert(false, LogTypes.Debug, "CC-Linkマスタ、IE Fieldマスタの検索に失敗しました");
                                continue;
                            }
                        }
                        else
                        {
                            ConetLog.Assert(false, LogTypes.Debug, "EZSocketのオープンに失敗しました");
                            continue;
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Scans stations 1 to Const.IefStationMax of an IE Field master through its buffer memory
        /// and appends a CcSlaveInfo for each station that reports a model name. Addresses are
        /// built as "U", then the unit's XyTop in hex, then "\G", then the decimal word offset.
        /// Search calls this right after opening the CPU, and every read uses
        /// EZDeviceBlockReadDirect with the unit's IsIQR flag.
        /// </summary>
        private void SearchPidsxIEFieldSlave(PlcUnitInfo iefMaster)
        {
            var networkNo = 0;
            var sb = new StringBuilder();
            sb.Append("SW0040");
            ulong[] dataTmp = null;
            // SW0040 is read as one word and stored as the network number on every station of this
            // master.
            EZSocketManager.Instance.EZDeviceBlockReadDirect(iefMaster.IsIQR, 1, sb.ToString(), ref dataTmp, false);
            //IEFでもCCでも同じ読み方
            networkNo = (int)dataTmp[0];
            //CC-LinkIEFieldでは全体のオフセットを・・・
            var mulOffSet = 0;
            // Masters flagged IsEtherAndIEField read their station records 2000000 words further
            // on; the RX, RY, RWr and RWw reads below don't add this offset.
            if (iefMaster.IsEtherAndIEField)
            {
                mulOffSet = 2000000;
            }

            for (int i = 1; i <= Const.IefStationMax; i++)
            {
                // Each station has a 32-word record. For example, station 1 with no offset starts
                // at 20512 + 32 = 20544, so with XyTop 0x10 the address is "U10\G20544".
                int lastSlaveLoc1 = mulOffSet + 20512 + (i * 32);
                sb = new StringBuilder();
                sb.Append("U");
                sb.Append(Convert.ToString(iefMaster.XyTop, 16));
                sb.Append("\\G");
                sb.Append(lastSlaveLoc1);
                ulong[] data = null;
                EZSocketManager.Instance.EZDeviceBlockReadDirect(iefMaster.IsIQR, 32, sb.ToString(), ref data, false);
                // Word 9 of the record is kept as the maker code.
                var maker = (ushort)data[9];
                byte[] modelMei = new byte[20];
                int pos = 0;
                //モデル名取得
                for (int j = 0; j < 10; j++)
                {
                    // Words 13 to 22 hold the model name as two ASCII characters per word, low
                    // byte first. pos counts bytes up to the first zero, so a word with 'S' low
                    // and 'C' high adds "SC", and a name is at most 20 characters.
                    modelMei[j * 2] = (byte)data[13 + j];
                    if (modelMei[j * 2] == 0)
                    {
                        break;
                    }
                    pos++;
                    modelMei[(j * 2) + 1] = (byte)(data[13 + j] >> 8);
                    if (modelMei[(j * 2) + 1] == 0)
                    {
                        break;
                    }
                    pos++;
                }
                var model = Encoding.ASCII.GetString(modelMei, 0, pos);

                var info = new CcSlaveInfo
                {
                    StationNum = i,
                    MakerCode = maker,
                };

                //フレームコードを探す
                switch (model)
                {
                    // A station with an empty name adds no entry, so it also isn't counted in
                    // TotalNumbOfConnectedDevices.
                    case "":
                        continue;
                    case "SC-GU3-04":
                        //ユニバーサルフィールドネットワーク2局スタックF/W
                        info.ccSlave = CcSlave.SC_GU3_04;
                        break;
                    case "SC-HG1-CEF":
                        //I/O-Linkマスタ（HG）
                        info.ccSlave = CcSlave.SC_HG1_CEF;
                        break;
                    case "SC-LG1-CEF":
                        //I/O-Linkマスタ（LG）
                        info.ccSlave = CcSlave.SC_LG1_CEF;
                        break;
                    // The plain and the -P model both map to SC_LG2_CEF, the kind GetDevices turns
                    // into a Device.
                    case "SC-LG2-CEF":
                    case "SC-LG2-CEF-P":
                        //I/O-Linkマスタ（LG-Pフレーム採用）
                        info.ccSlave = CcSlave.SC_LG2_CEF;
                        break;
                    // Any other non-empty name is still recorded, as Unknown.
                    default:
                        info.ccSlave = CcSlave.Unknown;
                        break;
                }

                info.networkNo = networkNo;
                //Rx先頭アドレス取得
                //CC-Linkフィールドネットワーク局別RX/RY設定情報（配信マスタ使用時は「RX/RYの割付け情報」）
                //n1 = 0～63(//局番1～64)
                int n1 = i - 1;
                // Each allocation table holds one two-word pair per station: the start offset,
                // then the size. For example, station 3 gives n1 = 2 and reads RX from 19460 and
                // 19461. RY, RWw and RWr use the same layout at 19712, 19968 and 20224.
                var addr = 19456 + (n1 * 2);
                sb = new StringBuilder();
                sb.Append("U");
                sb.Append(Convert.ToString(iefMaster.XyTop, 16));
                sb.Append("\\G");
                sb.Append(addr);
                data = null;
                EZSocketManager.Instance.EZDeviceBlockReadDirect(iefMaster.IsIQR, 2, sb.ToString(), ref data, false);
                info.rxOffset = (uint)data[0];
                info.rxSize = (uint)data[1];
                //Ry先頭アドレス取得
                //CC-Linkフィールドネットワーク局別RX/RY設定情報（配信マスタ使用時は「RX/RYの割付け情報」）
                //n1 = 0～63(//局番1～64)
                addr = 19712 + (n1 * 2);
                sb = new StringBuilder();
                sb.Append("U");
                sb.Append(Convert.ToString(iefMaster.XyTop, 16));
                sb.Append("\\G");
                sb.Append(addr);
                data = null;
                EZSocketManager.Instance.EZDeviceBlockReadDirect(iefMaster.IsIQR, 2, sb.ToString(), ref data, false);
                info.ryOffset = (uint)data[0];
                info.rySize = (uint)data[1];

                //Rwr先頭アドレス取得
                //CC-Linkフィールドネットワーク局別RWr/RWw設定情報（配信マスタ使用時は「RWr/RWwの割付け情報」）
                //n1 = 0～63(//局番1～64)
                addr = 20224 + (n1 * 2);
                sb = new StringBuilder();
                sb.Append("U");
                sb.Append(Convert.ToString(iefMaster.XyTop, 16));
                sb.Append("\\G");
                sb.Append(addr);
                data = null;
                EZSocketManager.Instance.EZDeviceBlockReadDirect(iefMaster.IsIQR, 2, sb.ToString(), ref data, false);
                info.rwrOffset = (uint)data[0];
                info.rwrSize = (uint)data[1];

                //Rww先頭アドレス取得
                //CC-Linkフィールドネットワーク局別RWr/RWw設定情報（配信マスタ使用時は「RWr/RWwの割付け情報」）
                //n1 = 0～63(//局番1～64)
                addr = 19968 + (n1 * 2);
                sb = new StringBuilder();
                sb.Append("U");
                sb.Append(Convert.ToString(iefMaster.XyTop, 16));
                sb.Append("\\G");
                sb.Append(addr);
                data = null;
                EZSocketManager.Instance.EZDeviceBlockReadDirect(iefMaster.IsIQR, 2, sb.ToString(), ref data, false);
                info.rwwOffset = (uint)data[0];
                info.rwwSize = (uint)data[1];
                iefMaster.SlaveInfos.Add(info);
            }
            // The count is taken from SlaveInfos after the scan, so it reflects named stations
            // rather than a value read from the master.
            iefMaster.TotalNumbOfConnectedDevices = iefMaster.SlaveInfos.Count;


        }

        /// <summary>
        /// Scans a CC-Link master. It reads the master's connected-station count from buffer word
        /// 1, then walks stations 1 to Const.CcStationMax. It records connected stations whose
        /// vendor equals Const.MakerCodePidsx or whose temporary-connection bit is set. No model
        /// name is read here, so the only kinds assigned are SC_GU3_01, SC_HG1_C and Unknown.
        /// </summary>
        private void SearchPidsxCcLinkSlave(PlcUnitInfo ccMaster)
        {
            var sb = new StringBuilder();
            //自局情報
            var addr = 1;
            sb = new StringBuilder();
            sb.Append("U");
            sb.Append(Convert.ToString(ccMaster.XyTop, 16));
            sb.Append("\\G");
            sb.Append(addr);
            ulong[] data = null;
            EZSocketManager.Instance.EZDeviceBlockReadDirect(ccMaster.IsIQR, 1, sb.ToString(), ref data, false);
            // This count is the stop condition for the station walk below.
            ccMaster.TotalNumbOfConnectedDevices = (int)data[0];
            for (int i = 1; i <= Const.CcStationMax; i++)
            {
                //リモート局情報（1局ずつ）
                int i1 = i - 1;
                //局情報
                var pos1 = 21600 + (i1 * 32);
                sb = new StringBuilder();
                sb.Append("U");
                sb.Append(Convert.ToString(ccMaster.XyTop, 16));
                sb.Append("\\G");
                sb.Append(pos1);
                ulong[] data2 = null;
                // Each station record is 32 words starting at 21600; for example, station 2 (i1 =
                // 1) starts at 21632.
                EZSocketManager.Instance.EZDeviceBlockReadDirect(ccMaster.IsIQR, 32, sb.ToString(), ref data2, false);
                var stationNoSetData = (ushort)data2[0];
                // Bit 0 of word 0 marks the station as connected and bit 2 as temporarily
                // connected; a station without bit 0 is skipped whatever bit 2 says.
                bool isConneted = (stationNoSetData & 0b00000001) != 0;
                bool isTempConnect = (stationNoSetData & 0b00000100) != 0;
                if (isConneted)
                {
                    //ベンダコード
                    ushort ver = (ushort)data2[2];
                    bool isSme =
                        ver == Const.MakerCodePidsx;

                    // The device type is 32 bits split over word 6 (low) and word 7 (high). For
                    // example, word 6 = 2 and word 7 = 256 give 2 | 256 << 16 = 16777218, which is
                    // matched below as SC_HG1_C.
                    uint devType = (uint)data2[6] | ((uint)data2[7] << 16);
                    // Stations from other vendors are recorded only when their
                    // temporary-connection bit is set.
                    if (isSme || isTempConnect)
                    {
                        CcSlaveInfo info = new CcSlaveInfo
                        {
                            StationNum = i,
                            MakerCode = ver,
                        };
                        switch (devType)
                        {
                            case 1:
                                info.ccSlave = CcSlave.SC_GU3_01;
                                break;
                            case 16777218:
                                info.ccSlave = CcSlave.SC_HG1_C;
                                break;
                            default:
                                info.ccSlave = CcSlave.Unknown;
                                break;
                        }
                        //伝送経路情報
                        addr = 32 + i1;
                        sb = new StringBuilder();
                        sb.Append("U");
                        sb.Append(Convert.ToString(ccMaster.XyTop, 16));
                        sb.Append("\\G");
                        sb.Append(addr);
                        data2 = null;
                        // Transmission path information is one word per station at offset 32 + i1
                        // and is stored as StationInfo.
                        EZSocketManager.Instance.EZDeviceBlockReadDirect(ccMaster.IsIQR, 1, sb.ToString(), ref data2, false);
                        info.StationInfo = (int)data2[0];
                        //Rx先頭アドレス
                        addr = 992 + (i1 * 2);
                        sb = new StringBuilder();
                        sb.Append("U");
                        sb.Append(Convert.ToString(ccMaster.XyTop, 16));
                        sb.Append("\\G");
                        sb.Append(addr);
                        data2 = null;
                        // The allocation pairs use the same (offset, size) layout as the IE Field
                        // scan, but at 992, 1120, 1248 and 1376 for RX, RY, RWw and RWr, two words
                        // per station.
                        EZSocketManager.Instance.EZDeviceBlockReadDirect(ccMaster.IsIQR, 2, sb.ToString(), ref data2, false);
                        info.rxOffset = (uint)data2[0];
                        info.rxSize = (uint)data2[1];
                        //Ry先頭アドレス
                        addr = 1120 + (i1 * 2);
                        sb = new StringBuilder();
                        sb.Append("U");
                        sb.Append(Convert.ToString(ccMaster.XyTop, 16));
                        sb.Append("\\G");
                        sb.Append(addr);
                        data2 = null;
                        EZSocketManager.Instance.EZDeviceBlockReadDirect(ccMaster.IsIQR, 2, sb.ToString(), ref data2, false);
                        info.ryOffset = (uint)data2[0];
                        info.rySize = (uint)data2[1];
                        //Rwr先頭アドレス
                        addr = 1376 + (i1 * 2);
                        sb = new StringBuilder();
                        sb.Append("U");
                        sb.Append(Convert.ToString(ccMaster.XyTop, 16));
                        sb.Append("\\G");
                        sb.Append(addr);
                        data2 = null;
                        EZSocketManager.Instance.EZDeviceBlockReadDirect(ccMaster.IsIQR, 2, sb.ToString(), ref data2, false);
                        info.rwrOffset = (uint)data2[0];
                        info.rwrSize = (uint)data2[1];
                        //Rww先頭アドレス
                        addr = 1248 + (i1 * 2);
                        sb = new StringBuilder();
                        sb.Append("U");
                        sb.Append(Convert.ToString(ccMaster.XyTop, 16));
                        sb.Append("\\G");
                        sb.Append(addr);
                        data2 = null;
                        EZSocketManager.Instance.EZDeviceBlockReadDirect(ccMaster.IsIQR, 2, sb.ToString(), ref data2, false);
                        info.rwwOffset = (uint)data2[0];
                        info.rwwSize = (uint)data2[1];
                        ccMaster.SlaveInfos.Add(info);
                        // The walk stops once the recorded count equals the master's reported
                        // count. Unrecorded stations never add to that count, so a master with
                        // unrecorded connected stations, or a reported count of zero, is walked
                        // all the way to Const.CcStationMax.
                        if (ccMaster.SlaveInfos.Count == ccMaster.TotalNumbOfConnectedDevices)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
