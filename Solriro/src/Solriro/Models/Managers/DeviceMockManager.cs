/*
 * Keeps a shared, in-process list of simulated devices, each stored as its own binary-serialized
 * .bin file in a folder. LoadMocks reads every top-level .bin file through LoadMock into the
 * static list, GetMockDevices hands out that same list, and SaveMocks and SaveMock write devices
 * back under a file name built from the device code string. CreateSampleMocks, CreateComMocks,
 * CreateG2Mocks and CreateTestDevice build devices from a code byte array, Ethernet options and
 * connection info, using MakeMock, MakeEthernetOptions and MakeConnectionInfo.
 * UpdateMockDeviceStatus and ReadMockDeviceInfo answer status and register requests with a random
 * operation state, fixed error sets per product ID and random delays. All state is static, so
 * every caller shares one list and one seed counter.
 */
namespace Solriro.Models.Managers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Threading;
    using AldaTia.Logs;
    using AldaTia.Utilities.Helpers;
    using Solriro.Types;
    using static Solriro.Types.ConetEnums;

    /// <summary>Mockマネージャー</summary>
    public class DeviceMockManager
    {
        private static Dictionary<string, Device> webMockDic = new Dictionary<string, Device>();
        /// <summary>
        /// Shared list of loaded mocks. LoadMocks fills it, LoadMocks and UnloadMocks clear it, and
        /// GetMockDevices returns this same instance.
        /// </summary>
        private static IList<Device> mocks = new List<Device>();
        /// <summary>
        /// Seed for UpdateMockDeviceStatus, raised by one on each call. Each call therefore gets a
        /// different Random, and a fresh process repeats the same sequence of operation states
        /// starting from seed 0.
        /// </summary>
        private static int seedValue = 0;

        /// <summary>
        /// モックリストを取得します
        /// </summary>
        /// <returns>モックリストを返します</returns>
        public static IList<Device> GetMockDevices()
        {
            // Returns the live list, not a copy. A caller holding it sees the list emptied by a
            // later UnloadMocks or LoadMocks.
            return mocks;
        }

        /// <summary>
        /// モックリストをアンロードします
        /// </summary>
        public static void UnloadMocks()
        {
            mocks.Clear();
        }

        /// <summary>
        /// モックリストをロードします
        /// </summary>
        /// <param name="mockPath">モック才バイナリ置き場</param>
        public static void LoadMocks(string mockPath)
        {
            // Clearing first makes a repeated load replace the list instead of appending to it. If
            // the folder does not exist, the list is left empty.
            mocks.Clear();
            if (Directory.Exists(mockPath))
            {
                // モック資料
                string[] mockFiles = Directory.GetFiles(mockPath, "*.bin", SearchOption.TopDirectoryOnly);
                // Only files directly in the folder that match *.bin are read, in the order
                // GetFiles returns them. Subfolders are ignored.
                foreach (string assemblyFile in mockFiles)
                {
                    Device mock = LoadMock(assemblyFile);
                    // LoadMock returns null when a file cannot be deserialized, so a bad file is
                    // skipped and the rest still load.
                    if (mock != null)
                    {
                        mocks.Add(mock);
                    }
                }
            }
        }

        /// <summary>
        /// モックリストをセーブします
        /// </summary>
        /// <param name="mockPath">モック才バイナリ置き場</param>
        public static void SaveMocks(string mockPath)
        {
            // Each device goes to its own file through SaveMock. Two devices with the same code
            // string write to the same file name, and the later one overwrites the earlier.
            foreach (Device dev in mocks)
            {
                SaveMock(dev, mockPath);
            }
        }

        /// <summary>
        /// モックの状態を設定します
        /// </summary>
        /// <param name="productId">プロダクトID</param>
        /// <returns>モック状態を戻します</returns>
        public static DeviceStatus UpdateMockDeviceStatus(int productId)
        {
            DeviceStatus stat = new DeviceStatus();
            // The Random is seeded with the current seedValue, then the counter is raised.
            // Next(20) yields 0–19 and % 4 folds that into 0–3. For example, a draw of 13 gives 13
            // % 4 = 1, which is cast to the OperationTypes value 1.
            stat.Operation = (OperationTypes)(new Random(seedValue++).Next(20) % 4);
            // All three lists are always created, so callers can read Count and iterate even when
            // nothing is added.
            stat.Errors = new List<DeviceError>();
            stat.Warnings = new List<DeviceError>();
            stat.Pushes = new List<DeviceEvent>();

            // The product ID selects a fixed set of error and warning codes. Repeated calls for
            // the same ID give the same codes, and only Operation changes between calls.
            if (productId == 0x3100)
            {
                stat.Errors.Add(new DeviceError(productId, 2, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 211, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 230, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 0, 0, null, DeviceNotifyTypes.Error));
                stat.Warnings.Add(new DeviceError(productId, 600, 0, null, DeviceNotifyTypes.Error));
                stat.Warnings.Add(new DeviceError(productId, 602, 0, null, DeviceNotifyTypes.Error));
            }
            else if (productId == 0x5100)
            {
                stat.Errors.Add(new DeviceError(productId, 1, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 20, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 40, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 100, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 0, 0, null, DeviceNotifyTypes.Error));
                stat.Warnings.Add(new DeviceError(productId, 121, 0, null, DeviceNotifyTypes.Warning));
            }
            else if (productId == 0x5400)
            {
                stat.Errors.Add(new DeviceError(productId, 1, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 4, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 6, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 7, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 9, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 0, 0, null, DeviceNotifyTypes.Error));
            }
            else if (productId == 0x5d00)
            {
                stat.Errors.Add(new DeviceError(productId, 20, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 27, 0, null, DeviceNotifyTypes.Error));
                stat.Errors.Add(new DeviceError(productId, 0, 0, null, DeviceNotifyTypes.Error));
                stat.Warnings.Add(new DeviceError(productId, 50, 0, null, DeviceNotifyTypes.Warning));
            }
            else
            {
                // With all three counts at zero the loops below add nothing, so an unlisted
                // product ID gets empty error, warning and push lists.
                int errorNum = 0;
                int warningNum = 0;
                int pushNum = 0;
                for (int i = 0; i < errorNum; i++)
                {
                    stat.Errors.Add(new DeviceError(productId, 0, 0, null, DeviceNotifyTypes.Error));
                }

                for (int i = 0; i < warningNum; i++)
                {
                    stat.Warnings.Add(new DeviceError(productId, 0, 0, null, DeviceNotifyTypes.Warning));
                }

                for (int i = 0; i < pushNum; i++)
                {
                    stat.Pushes.Add(new DeviceEvent(productId, 0x5000, 0, null, 0xffff, DateTime.MinValue, false, DateTime.MinValue, DeviceEvent.Levels.Infomation));
                }
            }

            // The counts are narrowed to byte. For 0x5400 this gives ErrorNum 6 and WarningNum 0,
            // and for 0x3100 it gives ErrorNum 4 and WarningNum 2.
            stat.ErrorNum = (byte)stat.Errors.Count;
            stat.WarningNum = (byte)stat.Warnings.Count;

            return stat;
        }

        /// <summary>
        /// モックをセーブします
        /// </summary>
        /// <param name="dev">モック</param>
        /// <param name="mockPath">セーブ先</param>
        public static void SaveMock(Device dev, string mockPath)
        {
            // フォルダがなかったら作る
            if (Directory.Exists(mockPath) == false)
            {
                // CreateDirectory also creates any missing parent folders, so a nested path works
                // on first save.
                Directory.CreateDirectory(mockPath);
            }

            // The deep copy, not the caller's device, is what gets serialized and what supplies
            // the file name.
            Device sdev = DeepCopyHelper.DeepCopy(dev);

            // mockPath is joined to the name by plain concatenation, so it must end with a
            // directory separator. DestroyComMocks rebuilds this exact path to delete the file,
            // and the .bin extension matches the filter used by LoadMocks.
            string filename = mockPath + sdev.DeviceId.DeviceCodeString + ".bin";

            // FileMode.Create truncates an existing file, so saving the same device again replaces
            // its earlier file.
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                fs.SetAccessControl(new System.Security.AccessControl.FileSecurity(filename, System.Security.AccessControl.AccessControlSections.None));

                BinaryFormatter bf = new BinaryFormatter();
                // BinaryFormatter needs Device and everything it references to be serializable.
                // LoadMock reads the file back with the same formatter.
                bf.Serialize(fs, sdev);
            }
        }
        
        /// <summary>
        /// サンプルのモックデバイスセーブします
        /// </summary>
        /// <param name="mockPath">セーブ先</param>
        public static void CreateSampleMocks(string mockPath)
        {
            // Each block below builds fresh random Ethernet options and connection info with a
            // chosen set of ConnectionTypes flags that always includes Mock, then saves the
            // device. The first device is kept in dev because its DeviceId is reused as a hop
            // target further down.
            byte[] deviceCode = new byte[] { 0x00, 0x24, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x30, 0x31 };
            EthernetOptions ethOpt = MakeEthernetOptions();
            // No hop, no COM port and an empty cloud gateway ID. Most of the samples below use the
            // same pattern.
            ConnectionInfo connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4, ethOpt, null, null, string.Empty);
            Device dev = MakeMock(deviceCode, "サンプル", ethOpt, connInfo);
            SaveMock(dev, mockPath);

            deviceCode = new byte[] { 0x00, 0x25, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x30, 0x41 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4 | ConnectionTypes.Rs232c | ConnectionTypes.Usb, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x26, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x30, 0x51 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Other | ConnectionTypes.Mock | ConnectionTypes.Rs232c, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x27, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x30, 0x60 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Other | ConnectionTypes.Mock | ConnectionTypes.Rs232c, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x28, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x30, 0x70 };
            ethOpt = MakeEthernetOptions();
            // Hop is set to the first sample's DeviceId, so this mock is reached through that
            // device. It is kept as dev1 for the next hops.
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Rs232c, ethOpt, dev.DeviceId, null, string.Empty);
            Device dev1 = MakeMock(deviceCode, "サンプル", ethOpt, connInfo);
            SaveMock(dev1, mockPath);

            deviceCode = new byte[] { 0x00, 0x2b, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x30, 0x80 };
            ethOpt = MakeEthernetOptions();
            // The hop goes to dev1, which in turn hops to the first sample, giving a two-step
            // chain.
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Rs232c, ethOpt, dev1.DeviceId, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x2c, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x30, 0x90 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4 | ConnectionTypes.Usb, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x30, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x40, 0x00 };
            ethOpt = MakeEthernetOptions();
            // This device also hops through dev1, so dev1 has two devices behind it.
            connInfo = MakeConnectionInfo(ConnectionTypes.Other | ConnectionTypes.Mock | ConnectionTypes.Rs232c, ethOpt, dev1.DeviceId, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x31, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x40, 0x10 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4 | ConnectionTypes.Rs232c, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x33, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x40, 0x20 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4 | ConnectionTypes.Rs232c, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x34, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x40, 0x30 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4 | ConnectionTypes.Rs232c, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x35, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x40, 0x40 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Other | ConnectionTypes.Mock, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x36, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x40, 0x50 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4 | ConnectionTypes.Rs232c, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x37, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x40, 0x60 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Other | ConnectionTypes.Mock | ConnectionTypes.IPv4 | ConnectionTypes.Rs232c, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x38, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x40, 0x70 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4 | ConnectionTypes.Rs232c, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x40, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x40, 0x80 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Other | ConnectionTypes.Mock | ConnectionTypes.IPv4 | ConnectionTypes.Rs232c, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x51, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x40, 0x90 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Rs232c | ConnectionTypes.Usb, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x5d, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x30, 0x31 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Cloud | ConnectionTypes.IPv4, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "わたしのFP0H", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x5d, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x30, 0x32 };
            ethOpt = MakeEthernetOptions();
            // This USB mock carries a named COM port, unlike most samples, which pass null.
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Usb, ethOpt, null, "COM5", string.Empty);

            SaveMock(MakeMock(deviceCode, "あなたのFP0H", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x53, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x50, 0x00 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4 | ConnectionTypes.Rs232c | ConnectionTypes.Usb, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x54, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x50, 0x10 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4 | ConnectionTypes.Rs232c | ConnectionTypes.Usb, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x55, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x50, 0x20 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x58, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x50, 0x30 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x00, 0x5a, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x50, 0x40 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x01, 0x01, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x50, 0x50 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Other | ConnectionTypes.Mock, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x01, 0x02, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x50, 0x60 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Other | ConnectionTypes.Mock, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x02, 0x00, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x50, 0x70 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x02, 0x01, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x50, 0x80 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv6, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x03, 0x10, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x50, 0x90 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Usb, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "LINK対応サンプル1", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x03, 0x10, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x50, 0x91 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Usb, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "LINK対応サンプル2", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x04, 0x01, 0x00, 0x00, 0x00, 0x00, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Usb, ethOpt, null, "COM1", string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x04, 0x02, 0x00, 0x00, 0x00, 0x00, 0x53, 0x45, 0x52, 0x49, 0x41, 0x4C };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x06, 0x00, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x60, 0x20 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv6, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0x06, 0x01, 0x00, 0x00, 0x20, 0x20, 0x43, 0x43, 0x30, 0x30, 0x60, 0x30 };
            ethOpt = MakeEthernetOptions();
            connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Cloud, ethOpt, null, null, string.Empty);
            SaveMock(MakeMock(deviceCode, "サンプル", ethOpt, connInfo), mockPath);

            deviceCode = new byte[] { 0xFF, 0x0F, 0x00, 0x00, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38 };
            // The remaining samples go through CreateComMocks, which picks connection flags and
            // port settings from a single connection type.
            CreateComMocks(mockPath, deviceCode, ConnectionTypes.CCLinkIEField);

            deviceCode = new byte[] { 0x02, 0x02, 0x00, 0x00, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38 };
            CreateComMocks(mockPath, deviceCode, ConnectionTypes.Usb);

            deviceCode = new byte[] { 0x04, 0x03, 0x00, 0x00, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38 };
            CreateComMocks(mockPath, deviceCode, ConnectionTypes.Usb);
            
            deviceCode = new byte[] { 0x00, 0x63, 0x00, 0x00, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38 };
            CreateComMocks(mockPath, deviceCode, ConnectionTypes.IPv4);
        }

        /// <summary>
        /// G2シリアルビュー対応のモック設定を作成
        /// </summary>
        /// <param name="mockPath">保存パス</param>
        /// <param name="deviceCode">デバイスコード</param>
        /// <param name="type">接続種別</param>
        public static void CreateComMocks(string mockPath, byte[] deviceCode, ConnectionTypes type)
        {
            EthernetOptions ethOpt = MakeEthernetOptions();
            // If type matches none of the cases, this default ConnectionInfo is kept and ethOpt is
            // never attached to it. Passing Cloud, for example, yields a device with default
            // connection info.
            ConnectionInfo connInfo = new ConnectionInfo();
            switch (type)
            {
                case ConnectionTypes.Usb:
                    // Usb and Rs485 get the port name COM0 in their serial options, while IPv4 and
                    // CCLinkIEField get no port.
                    connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Usb, ethOpt, null, "COM0", string.Empty);
                    break;

                case ConnectionTypes.IPv4:
                    connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4, ethOpt, null, null, string.Empty);
                    break;

                case ConnectionTypes.Rs485:
                    connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Rs485, ethOpt, null, "COM0", string.Empty);
                    break;

                case ConnectionTypes.CCLinkIEField:
                    connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.CCLinkIEField, ethOpt, null, null, string.Empty);
                    // CCLinkIEField is the only case that also sets EZSocketOptions, here with
                    // null and zero arguments.
                    connInfo.EZSocketOptions = new EZSocketOptions(null, 0, 0);
                    break;
            }

            Device comDev = MakeMock(deviceCode, "サンプル", ethOpt, connInfo);
            SaveMock(comDev, mockPath);
        }

        /// <summary>
        /// G2シリアルビュー対応のモック設定を作成
        /// </summary>
        /// <param name="mockPath">保存パス</param>
        /// <param name="deviceCode">デバイスコード</param>
        /// <param name="type">接続種別</param>
        /// <param name="ip">IPアドレス</param>
        /// <param name="subnet">サブネット</param>
        public static void CreateG2Mocks(string mockPath, byte[] deviceCode, ConnectionTypes type, string ip, string subnet)
        {
            // Unlike CreateComMocks, the Ethernet options are fixed here: the caller's IP and
            // subnet, a fixed gateway, no MAC, and ports 49152 and 502. The switch below is the
            // same as in CreateComMocks.
            EthernetOptions ethOpt = MakeEthernetOptions(ip, "192.168.1.3", string.Empty, 49152, 502, subnet);
            ConnectionInfo connInfo = new ConnectionInfo();
            switch (type)
            {
                case ConnectionTypes.Usb:
                    connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Usb, ethOpt, null, "COM0", string.Empty);
                    break;

                case ConnectionTypes.IPv4:
                    connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4, ethOpt, null, null, string.Empty);
                    break;

                case ConnectionTypes.Rs485:
                    connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Rs485, ethOpt, null, "COM0", string.Empty);
                    break;

                case ConnectionTypes.CCLinkIEField:
                    connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.CCLinkIEField, ethOpt, null, null, string.Empty);
                    connInfo.EZSocketOptions = new EZSocketOptions(null, 0, 0);
                    break;
            }

            Device g1Dev = MakeMock(deviceCode, "サンプル", ethOpt, connInfo);
            SaveMock(g1Dev, mockPath);
        }

        /// <summary>
        /// G2シリアルビュー対応のモック設定を破棄
        /// </summary>
        /// <param name="mockPath">パス</param>
        /// <param name="dev">デバイス</param>
        public static void DestroyComMocks(string mockPath, Device dev)
        {
            // Rebuilds the same path that SaveMock wrote and deletes only that file. The device
            // stays in the in-memory list until the next LoadMocks or UnloadMocks.
            File.Delete(mockPath + dev.DeviceId.DeviceCodeString + ".bin");
        }

        /// <summary>
        /// テスト用のデバイスを作成
        /// </summary>
        /// <param name="mockPath">保存パス</param>
        /// <param name="deviceCode">デバイスコード</param>
        /// <param name="type">接続種別</param>
        /// <param name="ip">IPアドレス</param>
        /// <param name="subnet">サブネット</param>
        /// <returns>デバイスを返します</returns>
        public static Device CreateTestDevice(string mockPath, byte[] deviceCode, ConnectionTypes type, string ip, string subnet)
        {
            // Builds the same device as CreateG2Mocks but returns it instead of saving it, so
            // nothing is written to disk.
            EthernetOptions ethOpt = MakeEthernetOptions(ip, "192.168.1.3", string.Empty, 49152, 502, subnet);
            ConnectionInfo connInfo = new ConnectionInfo();
            switch (type)
            {
                case ConnectionTypes.Usb:
                    connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Usb, ethOpt, null, "COM0", string.Empty);
                    break;

                case ConnectionTypes.IPv4:
                    connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.IPv4, ethOpt, null, null, string.Empty);
                    break;

                case ConnectionTypes.Rs485:
                    connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.Rs485, ethOpt, null, "COM0", string.Empty);
                    break;

                case ConnectionTypes.CCLinkIEField:
                    connInfo = MakeConnectionInfo(ConnectionTypes.Mock | ConnectionTypes.CCLinkIEField, ethOpt, null, null, string.Empty);
                    connInfo.EZSocketOptions = new EZSocketOptions(null, 0, 0);
                    break;
            }

            return MakeMock(deviceCode, "サンプル", ethOpt, connInfo);
        }

        /// <summary>
        /// Simulates a register read on a mock device and returns the matching property of readDev
        /// as an object, or null for unhandled IDs.
        /// </summary>
        internal static object ReadMockDeviceInfo(Device readDev, RegisterId regId)
        {
            object read = null;

            // Pauses the calling thread for 0–1499 ms before answering.
            Thread.Sleep(new Random().Next(1500));

            switch (regId)
            {
                case RegisterId.Name:
                    read = readDev.Name;
                    break;
                case RegisterId.HardwareInfo:
                    read = readDev.HardwareInfo;
                    break;
                case RegisterId.ResponceFilter:
                    read = readDev.ResponseFilter;
                    break;
                case RegisterId.IPv4_Main:
                    // Writes a fresh random colon-separated MAC into the first IPv4 entry, then
                    // returns that entry object itself. Each read therefore changes the device and
                    // shows a new MAC. This requires the IPv4 collection to have an entry at index
                    // 0.
                    readDev.ConnectionInfo.IPv4[0].MacAddress = DeviceMockManager.MakeRandomMacAddress(":", null);
                    read = readDev.ConnectionInfo.IPv4[0];
                    break;
                case RegisterId.IPv6_Main:
                    // Same as the IPv4 case, applied to the first IPv6 entry, which must exist.
                    readDev.ConnectionInfo.IPv6[0].MacAddress = DeviceMockManager.MakeRandomMacAddress(":", null);
                    read = readDev.ConnectionInfo.IPv6[0];
                    break;
                case RegisterId.Serial:
                    read = readDev.ConnectionInfo.SerialOptions;
                    break;
                default:
                    // An unhandled register ID is logged as a warning and the method returns null.
                    ConetLog.Print(LogLevels.WARN, LogTypes.FUNCTION, "定義されていない値、または処理が作成されていません。regId[" + regId + "]", 2);
                    break;
            }

            return read;
        }

        /// <summary>
        /// モックを読み込みます
        /// </summary>
        /// <param name="filename">モックファイル</param>
        /// <returns>モックを返します</returns>
        private static Device LoadMock(string filename)
        {
            Device readMock = null;
            // The file is opened outside the try, so a failure to open it, such as a missing or
            // locked file, is not caught here and reaches the caller.
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                BinaryFormatter bf = new BinaryFormatter();
                try
                {
                    // A SerializationException is swallowed silently. Any other failure, including
                    // an invalid cast of the result to Device, is printed to the console. In both
                    // cases readMock stays null.
                    readMock = (Device)bf.Deserialize(fs);
                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                    // なぜかごくまれに発生するので「何もしない」
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }

            return readMock;
        }

        /// <summary>
        /// モックデバイスを作ります
        /// </summary>
        /// <param name="dc">デバイスコード</param>
        /// <param name="name">名前</param>
        /// <param name="eo">イーサネット情報</param>
        /// <param name="ci">接続情報</param>
        /// <returns>モックデバイスを戻します</returns>
        private static Device MakeMock(byte[] dc, string name, EthernetOptions eo, ConnectionInfo ci)
        {
            // The DeviceId is always marked with the Mock device type, whatever the code bytes
            // contain.
            DeviceId deviceId = new DeviceId(dc) { Type = DeviceTypes.Mock };
            // Every mock gets the same fixed hardware version values.
            HardwareInfo hi = MakeRandomHardwareInfo();

            // Starts with an empty status. UpdateMockDeviceStatus builds status objects separately
            // and does not use this one.
            DeviceStatus stat = new DeviceStatus();

            Device dev = new Device(deviceId, name, ci, hi, stat);
            return dev;
        }

        /// <summary>
        /// イーサネットのオプションを作る
        /// </summary>
        /// <param name="ipAddress">IPアドレス</param>
        /// <param name="gateway">ゲートウェイ</param>
        /// <param name="mac">MAC</param>
        /// <param name="port1">ポート番号１</param>
        /// <param name="port2">ポート番号2</param>
        /// <param name="subnetMask">サブネットマスク</param>
        /// <returns>EthernetOptionsを戻します</returns>
        private static EthernetOptions MakeEthernetOptions(string ipAddress, string gateway, string mac, ushort port1, ushort port2, string subnetMask)
        {
            EthernetOptions eo = new EthernetOptions();
            eo.Gateway = gateway;
            eo.IpAddress = ipAddress;
            eo.MacAddress = mac;
            eo.Port1.Number = port1;
            eo.Port2.Number = port2;
            eo.Subnet = subnetMask;
            // LocalIpAddress is copied from the local machine's first IPv4 entry when one exists,
            // and otherwise left unset. This goes through the ConetManager singleton, which must
            // already be able to report the local machine.
            if (ConetManager.Instance.GetLocalMachine().ConnectionInfo.IPv4.Count > 0)
            {
                eo.LocalIpAddress = ConetManager.Instance.GetLocalMachine().ConnectionInfo.IPv4[0].IpAddress;
            }

            return eo;
        }

        /// <summary>
        /// イーサネットのオプションを作る
        /// </summary>
        /// <returns>EthernetOptionsを戻します</returns>
        private static EthernetOptions MakeEthernetOptions()
        {
            EthernetOptions eo = new EthernetOptions();
            // The Random is seeded from the current tick count truncated to int, and calls with
            // the same seed produce identical addresses and ports. The 1 ms pause before reading
            // the clock spaces consecutive calls apart in time.
            Thread.Sleep(1);
            Random rndO = new Random((int)DateTime.Now.Ticks);
            // Each octet is drawn from 0–255, so gateway and IP are random dotted quads with no
            // relation to each other or to the subnet.
            eo.Gateway = rndO.Next(256) + "." + rndO.Next(256) + "." + rndO.Next(256) + "." + rndO.Next(256);
            eo.IpAddress = rndO.Next(256) + "." + rndO.Next(256) + "." + rndO.Next(256) + "." + rndO.Next(256);

            // Next(65535) yields 0–65534, which always fits in ushort.
            eo.Port1.Number = (ushort)rndO.Next(65535);
            eo.Port2.Number = (ushort)rndO.Next(65535);
            // Unlike the random addresses, subnet, DHCP and DNS settings are the same for every
            // generated option set.
            eo.Subnet = "255.255.255.0";
            eo.Dhcp = DhcpMode.Disabled;
            eo.Dns = DnsMode.Enabled;
            if (ConetManager.Instance.GetLocalMachine().ConnectionInfo.IPv4.Count > 0)
            {
                eo.LocalIpAddress = ConetManager.Instance.GetLocalMachine().ConnectionInfo.IPv4[0].IpAddress;
            }

            return eo;
        }

        /// <summary>
        /// Connection情報を作る
        /// </summary>
        /// <param name="cit">接続情報</param>
        /// <param name="eo">Ethernetオプション</param>
        /// <param name="hop">ホップ先</param>
        /// <param name="comPort">COMポート</param>
        /// <param name="cloudGatewayId">クラウドのゲートウェイID</param>
        /// <returns>接続情報を戻します</returns>
        private static ConnectionInfo MakeConnectionInfo(ConnectionTypes cit, EthernetOptions eo, DeviceId hop, string comPort, string cloudGatewayId)
        {
            // The nested initializers set index 0 of the IPv4 collection and the Port of the
            // SerialOptions that the new ConnectionInfo already holds; they do not create those
            // objects. The IPv4 collection must therefore already have a slot at index 0.
            // cloudGatewayId is not stored in the result.
            return new ConnectionInfo()
            {
                Type = cit,
                IPv4 =
                {
                    [0] = eo,
                },
                SerialOptions =
                {
                    Port = comPort,
                },
                Hop = hop,
            };
        }

        /// <summary>
        /// ハードウェア情報を作る
        /// </summary>
        /// <returns>ハードウェア情報を戻します</returns>
        private static HardwareInfo MakeRandomHardwareInfo()
        {
            HardwareInfo hwInfo = new HardwareInfo();

            // Fixed values, so every mock reports the same version string and system version
            // bytes.
            hwInfo.Version = "1.2.34";
            hwInfo.SystemVersion = new byte[] { 0x01, 0x02, 0x34, 0x56 };

            return hwInfo;
        }

        /// <summary>
        /// ランダムなMacAddressを生成
        /// </summary>
        /// <param name="separator">セパレータ</param>
        /// <param name="vendor">ベンダーIDをあらかじめセットしておきたい場合</param>
        /// <returns>文字を戻します</returns>
        private static string MakeRandomMacAddress(string separator, byte[] vendor = null)
        {
            // Seeded from the tick count, so two calls within the same tick return the same MAC.
            Random rndO = new Random((int)DateTime.Now.Ticks);

            byte[] bytemacaddr = new byte[6];
            string[] strmacaddr = new string[bytemacaddr.Length];

            // 乱数でMACアドレスを生成
            rndO.NextBytes(bytemacaddr);

            // ベンダーIDが指定されていたら、それを埋め込む
            if (vendor != null && vendor.Length >= 3)
            {
                // When at least three vendor bytes are given, they replace the first three random
                // bytes. Shorter arrays and null leave all six bytes random.
                bytemacaddr[0] = vendor[0];
                bytemacaddr[1] = vendor[1];
                bytemacaddr[2] = vendor[2];
            }

            // MACアドレスの書式を整える
            for (int i = 0; i < bytemacaddr.Length; i++)
            {
                // Each byte becomes two uppercase hex digits. For example, bytes 10, 255 and 3
                // become 0A, FF and 03, and with ":" as the separator the result starts 0A:FF:03.
                strmacaddr[i] = bytemacaddr[i].ToString("X2");
            }
            
            // MACアドレスを返す
            return string.Join(separator, strmacaddr);
        }
    }
}
