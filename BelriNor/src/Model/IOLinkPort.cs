/*
 * Models one port of an IO-Link master: the port settings read from or written to the device, an
 * edited copy of them, and an IOLinkDevice standing for whatever is attached. Device traffic goes
 * through the sendCommand delegate handed in by the master; without one, reads and writes fail and
 * the port is used offline. Settings holds the last values the device reported or accepted, and
 * DisplaySettings holds the edits; ReadPortConfig, WritePortConfig and SetOfflineDevice copy one
 * into the other through DeepCopyHelper. UpdateDeviceStatus rebuilds Device from a status report
 * and chooses a placeholder product for ports without a usable device.
 */
using System;
using System.Collections.Generic;
using AldaTia.Utilities.Helpers;
using Solriro.Drivers.EZSocket;
using Solriro.Models;
using Solriro.Models.Managers;
using Solriro.Types;
using BelriNor.Model.Managers;

namespace BelriNor.Model
{
    /// <summary>
    /// IOLinkマスターのポート(ポート設定と接続デバイス)
    /// </summary>
    public class IOLinkPort
    {
        #region フィールド
        /// <summary>送信処理(マスター経由、オフラインはnull)</summary>
        private readonly Func<EZSCommandBase, bool> sendCommand;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="portNo">ポート番号(0始まり)</param>
        /// <param name="sendCommand">送信処理</param>
        /// <param name="deviceType">デバイス種別</param>
        public IOLinkPort(int portNo, Func<EZSCommandBase, bool> sendCommand = null, ConetEnums.DeviceTypes deviceType = default(ConetEnums.DeviceTypes))
        {
            PortNo = portNo;
            // A null delegate makes ReadPortConfig and WritePortConfig return false without
            // sending anything.
            this.sendCommand = sendCommand;
            DeviceType = deviceType;

            // 状態を読むまではポート無効のデバイスを置く
            Product product;
            // If the product table has no entry for the inactive-port id, Device stays null until
            // UpdateDeviceStatus or SetOfflineDevice sets it.
            if (ConetManager.Instance.ProductInfo.TryGetValue(AppManager.IOLinkPortModeDeactiveProductId, out product))
            {
                Device = new IOLinkDevice(null, product, string.Empty, PortNo);
            }
        }
        #endregion

        #region プロパティ
        /// <summary>ポート番号(0始まり)</summary>
        public int PortNo { get; private set; }

        /// <summary>ポート番号(1始まり)</summary>
        public int SequenceNo => PortNo + 1;

        /// <summary>デバイス種別</summary>
        public ConetEnums.DeviceTypes DeviceType { get; private set; }

        /// <summary>機器から読んだポート設定</summary>
        public IOLinkPortSetting Settings { get; private set; } = new IOLinkPortSetting();

        /// <summary>編集中のポート設定</summary>
        public IOLinkPortSetting DisplaySettings { get; private set; } = new IOLinkPortSetting();

        /// <summary>ポートに接続されたデバイス</summary>
        public IOLinkDevice Device { get; private set; }
        #endregion

        #region メソッド
        /// <summary>
        /// ポート設定を読み込む
        /// </summary>
        /// <returns>true:成功、false:失敗</returns>
        public bool ReadPortConfig()
        {
            // RD reads this port's configuration; after a successful send, the values are taken
            // back from the same command object.
            var command = new IOLinkPortConfigCommand
            {
                Code = EZSCommandBase.CommandCodeTypes.RD,
                Port = PortNo
            };
            if (sendCommand == null || !sendCommand(command))
            {
                return false;
            }

            // A new object replaces Settings, so only the fields listed here carry over. Vendor
            // and product names set earlier by UpdateDeviceStatus are not kept in either copy.
            Settings = new IOLinkPortSetting
            {
                PortMode = command.PortMode,
                PortModeDetail = command.PortModeDetail,
                PdSizeIn = command.InputLength,
                PdSizeOut = command.OutputLength,
                DataStorageType = command.DataStorageType,
                ValidationAndBackupType = command.ValidationAndBackupType,
                IODDVersion = command.IoddVersion,
                VendorId = command.VendorId,
                DeviceId = command.DeviceId,
                Synchronisation = command.Synchronisation,
                FunctionID = command.FunctionId
            };
            // Any edits are reset: DisplaySettings becomes a copy of what was just read.
            DisplaySettings = DeepCopyHelper.DeepCopy(Settings);
            return true;
        }

        /// <summary>
        /// 編集中のポート設定を書き込む
        /// </summary>
        /// <returns>true:成功、false:失敗</returns>
        public bool WritePortConfig()
        {
            // WD sends every field from DisplaySettings, changed or not; the byte casts keep only
            // the low 8 bits of the process-data sizes.
            var command = new IOLinkPortConfigCommand
            {
                Code = EZSCommandBase.CommandCodeTypes.WD,
                Port = PortNo,
                PortMode = DisplaySettings.PortMode,
                PortModeDetail = DisplaySettings.PortModeDetail,
                InputLength = (byte)DisplaySettings.PdSizeIn,
                OutputLength = (byte)DisplaySettings.PdSizeOut,
                DataStorageType = DisplaySettings.DataStorageType,
                ValidationAndBackupType = DisplaySettings.ValidationAndBackupType,
                IoddVersion = DisplaySettings.IODDVersion,
                VendorId = DisplaySettings.VendorId,
                DeviceId = DisplaySettings.DeviceId,
                Synchronisation = DisplaySettings.Synchronisation,
                FunctionId = DisplaySettings.FunctionID
            };
            // On failure, Settings keeps the device's last values and DisplaySettings keeps the
            // edits for a retry.
            if (sendCommand == null || !sendCommand(command))
            {
                return false;
            }

            // After a successful write the edits become the new baseline, held as a copy so later
            // edits do not alter it.
            Settings = DeepCopyHelper.DeepCopy(DisplaySettings);
            return true;
        }

        /// <summary>
        /// ポートの状態から接続デバイスを作り直す
        /// </summary>
        /// <param name="status">ポートのデバイス状態</param>
        public void UpdateDeviceStatus(IOLinkDeviceStatus status)
        {
            // Stays null except for a connected IO-Link device whose IODD is found; both the
            // IOLinkDevice and the vendor name below depend on it.
            IODDInfo iodd = null;
            int productId;
            // Inactive and SIO ports get fixed placeholder products. Any other mode is treated as
            // IO-Link, where a disconnected sensor and an unknown IODD each get their own
            // placeholder.
            switch (status.PortMode)
            {
                case PortModes.INACTIVE:
                    productId = AppManager.IOLinkPortModeDeactiveProductId;
                    break;
                case PortModes.SIO_INPUT:
                    productId = AppManager.IOLinkPortModeDIProductId;
                    break;
                case PortModes.SIO_OUTPUT:
                    productId = AppManager.IOLinkPortModeDOProductId;
                    break;
                default:
                    if (status.SensorState == SensorStatusTypes.DISCONNECTED)
                    {
                        productId = AppManager.IOLinkPortModeIOLinkOfNotDeviceProductId;
                        break;
                    }
                    // The IODD is matched on the reported vendor and device ids plus the IODD
                    // version from the last read settings, so ReadPortConfig must run first for
                    // that version to be current.
                    iodd = IODDManager.Instance.GetIoddInfo(status.VendorId, status.DeviceId, Settings.IODDVersion);
                    productId = iodd == null ? AppManager.IOLinkPortModeIOLinkOfUnknownDeviceProductId : AppManager.IOLinkDeviceProductId;
                    break;
            }

            // デバイスコード: 機種コード3バイト、ポート番号、ベンダーID、デバイスID
            var code = new List<byte> { (byte)(productId >> 16), (byte)(productId >> 8), (byte)productId, (byte)PortNo };
            // The product id contributes its three low bytes, high byte first, so 0x010203 on port
            // 2 gives 01 02 03 02. The vendor and device ids follow in host byte order, with
            // widths set by their types.
            code.AddRange(BitConverter.GetBytes(status.VendorId));
            code.AddRange(BitConverter.GetBytes(status.DeviceId));
            var deviceId = new DeviceId(code.ToArray()) { Type = DeviceType };
            // The connection state follows the sensor state, so a disconnected sensor still gets a
            // Device marked Disconnected.
            var connectionInfo = new ConnectionInfo
            {
                Type = ConetEnums.ConnectionTypes.IoLink,
                IoLinkPortNumber = (byte)PortNo,
                ConnectionState = status.SensorState == SensorStatusTypes.DISCONNECTED ? ConetEnums.ConnectionStatus.Disconnected : ConetEnums.ConnectionStatus.Connected
            };
            var device = new Device(deviceId, string.Empty, connectionInfo, new HardwareInfo(), new DeviceStatus());
            // Device is replaced on each status update, and the new one keeps the send delegate so
            // it can talk through the master.
            Device = new IOLinkDevice(sendCommand, device, iodd, string.Empty, PortNo);

            // ベンダー名と品番は、オフラインでIODDを選んだときと同じくポートのIODDとデバイスから
            Settings.VendorName = DisplaySettings.VendorName = iodd?.CurrentDescription.DeviceIdentity.VendorName;
            // ProductName comes from the new Device only when an IODD was found; otherwise both
            // names are cleared in both copies.
            Settings.ProductName = DisplaySettings.ProductName = iodd == null ? null : Device.ModelName;
        }

        /// <summary>
        /// オフライン時に選択したIODDのデバイスをポートに置く
        /// </summary>
        /// <param name="iodd">IODD</param>
        /// <param name="productId">IODDのプロダクトID</param>
        public void SetOfflineDevice(IODDInfo iodd, string productId)
        {
            // The offline device is built from the IODD and the generic IO-Link device product,
            // with no send delegate.
            Device = new IOLinkDevice(iodd, ConetManager.Instance.ProductInfo[AppManager.IOLinkDeviceProductId], productId, PortNo);
            // The offline choice becomes the baseline, so Settings and DisplaySettings match
            // afterwards.
            Settings = DeepCopyHelper.DeepCopy(DisplaySettings);
        }
        #endregion
    }
}
