/*
 * Represents one row of the device selection list; Type decides whether the row is a device, a COM
 * port entry or another kind of row such as a spacer. Getters that need a device check Type first
 * and return empty or null for other rows, so a COM port row with no device can still be bound.
 * UpdateNeedIPWarning sets two private flags, one when the device's network differs from the PC's
 * and one when its address clashes with the PC or another listed device. NeedIPWarning is the OR
 * of these flags, and IpWarningMessage builds its text from them. The view re-reads IpAddress only
 * when UpdateIPText raises its change.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Media;

using Solriro.Models;
using static Solriro.Types.ConetEnums;
using CommonUI.UserControls.DeviceTree;
using AldaTia.Logs;
using AldaTia.Utilities.Attributes;
using SolveRex.ViewModel;

using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;

namespace BelriNor.ViewModel.Items
{
	/// <summary>
	/// デバイス選択画面で表示するデバイスの情報を表すクラスです。
	/// </summary>
	public class DeviceSelectorItem : ViewModelBase
	{
		/// <summary>
		/// 対象のデバイスが選択中かどうかを表します。
		/// </summary>
		private bool isSelected;
		/// <summary>
		/// 対象のデバイスが選択活性かどうかを表します。
		/// </summary>
		private bool isEnabled;
		/// <summary>
		/// 対象のデバイスがIP警告を表示するかどうかを表します。
		/// </summary>
		bool needIPWarning;
		/// <summary>
		/// 対象のデバイスがサブネットが違うために警告を表示するかどうかを表します。
		/// </summary>
		private bool isWarningAnotherSubnet;
		/// <summary>
		/// 対象のデバイスがアドレス重複の警告を表示するかどうかを表します。
		/// </summary>
		private bool isWarningIpDoubled;
		/// <summary>
		/// COMポート。
		/// </summary>
		private string comPort = string.Empty;

		/// <summary>
		/// <see cref="DeviceSelectorItem"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="conetDevice">対象のデバイス。</param>
		/// <param name="type">表示種類（デバイス、スペース、黒帯等）。</param>
		public DeviceSelectorItem(ConetDevice conetDevice, StyleType type)
		{
			// A device row keeps comPort empty, so Protocol takes its text from the device
			// instead.
			this.ConetDevice = conetDevice;
			this.Type = type;
		}
		public DeviceSelectorItem(string comPort, StyleType type)
		{
			// A COM port row has no device, so ConetDevice stays null; Protocol returns the port
			// name for this row before it touches the device.
			this.comPort = comPort;
			this.Type = type;
		}

		/// <summary>
		/// 対象のデバイスを取得します。
		/// </summary>
		public ConetDevice ConetDevice { get; private set; }
		/// <summary>
		/// 警告ダイアログ表示コマンドを取得・設定します。
		/// </summary>
		public DelegateCommand WarningCommand { get; set; }

		/// <summary>
		/// 対象のデバイスが選択中かどうかを取得・設定します。
		/// </summary>
		public bool IsSelected
		{
			get
			{
				// A non-device row reads as unselected even if the field was set before Type
				// changed.
				return (this.Type == StyleType.Device) && this.isSelected;
			}

			set
			{
				if (this.Type == StyleType.Device)
				{
					this.isSelected = value;
				}
				else
				{
					// Selecting a non-device row is refused by clearing the field, but the change
					// is still raised so a bound control shows it as unselected.
					this.isSelected = false;
				}

				OnPropertyChanged(() => this.IsSelected);
			}
		}

		/// <summary>
		/// 対象のデバイスが選択活性かどうかを取得・設定します。
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return this.isEnabled;
			}

			set
			{
				this.isEnabled = value;
				OnPropertyChanged(() => this.IsEnabled);
			}
		}

		/// <summary>
		/// 対象のデバイスの名称を取得します。
		/// </summary>
		public string ModelName
		{
			get
			{
				if (this.Type == StyleType.Device)
				{
					// A device that implements IDeviceTreeItem supplies its own model name.
					// Otherwise the product information name is used, and empty is returned when
					// neither is available.
					var IDevice = this.ConetDevice as IDeviceTreeItem;
					if (IDevice != null)
					{
						return IDevice.ModelName;
					}
					if (this.ConetDevice.ProductInfo != null)
					{
						return this.ConetDevice.ProductInfo.Name;
					}
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// 対象のデバイスの画像を取得します。
		/// </summary>
		public ImageSource DeviceImage
		{
			get
			{
				if (this.Type == StyleType.Device)
				{
					return this.ConetDevice.DeviceImage;
				}

				return null;
			}
		}

		/// <summary>
		/// 対象のデバイスのシリアルを取得します。
		/// </summary>
		public string SerialNo
		{
			get
			{
				if (this.Type == StyleType.Device)
				{
					return this.ConetDevice.SerialNo;
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// 対象のデバイスのラベルを取得します。
		/// </summary>
		public string Label
		{
			get
			{
				if (this.Type == StyleType.Device)
				{
					return this.ConetDevice.Label;
				}

				return string.Empty;
			}
		}
		/// <summary>
		/// 対象のデバイスの通信手段を取得します。
		/// </summary>
		public string Protocol
		{
			get
			{
				if (this.Type == StyleType.ComPort)
				{
					return comPort;
				}
				// An offline device takes its connection type from its IDeviceTreeItem view rather
				// than from DeviceInfo.
				if (!this.ConetDevice.IsOnline)
				{
					var item = ConetDevice as IDeviceTreeItem;
					// Clearing the Mode bits leaves only the transport flags, so the label lookup
					// names the medium alone.
					return EnumDisplayNameBaseAttribute.GetLabel(item.ConnectionType & ~ConnectionTypes.Mode);
				}
				return EnumDisplayNameBaseAttribute.GetLabel(this.ConetDevice.DeviceInfo.ConnectionInfo.Type & ~ConnectionTypes.Mode);
			}
		}

		/// <summary>
		/// 表示種類（デバイス、スペース、黒帯等）を取得・設定します。
		/// </summary>
		public StyleType Type { get; set; }

		/// <summary>
		/// IP警告を表示するかどうかを取得・設定します。
		/// </summary>
		public bool NeedIPWarning
		{
			get
			{
				return this.needIPWarning;
			}
			set
			{
				this.needIPWarning = value;
				OnPropertyChanged(() => this.NeedIPWarning);
			}
		}
		/// <summary>
		/// IpAddressを取得します。
		/// </summary>
		public string IpAddress
		{
			get
			{
				if ((this.ConetDevice != null) && this.ConetDevice.IsOnline)
				{
					// Only the first IPv4 setting is shown; an offline device or a row with no
					// device shows empty text.
					return this.ConetDevice.DeviceInfo.ConnectionInfo.IPv4[0].IpAddress;
				}

				return string.Empty;
			}
		}
		/// <summary>
		/// IP警告を表示するメッセージを取得・設定します。
		/// </summary>
		public string IpWarningMessage
		{
			get
			{
				string messageFormat = Resources.MsgIpWarningCommon;
				string anotherSubnetMessage = Resources.MsgIpWarningAnotherSubnet + "\n";
				string ipDoubledMessage = Resources.MsgIpWarningIpDoubled + "\n";
				string warningMessage = string.Empty;

				if (this.isWarningAnotherSubnet)
				{
					warningMessage += anotherSubnetMessage;
				}

				if (this.isWarningIpDoubled)
				{
					warningMessage += ipDoubledMessage;
				}

				// The common text receives all reasons as one argument. Each reason ends in a
				// newline, and when neither flag is set an empty string is inserted. With both
				// flags set, the subnet line comes before the duplicate line.
				return string.Format(messageFormat, warningMessage);
			}
		}

		/// <summary>
		/// IP警告判定処理を行います。
		/// </summary>
		/// <param name="items">デバイス選択のアイテムリストです。</param>
		/// <param name="ipInfos">UnicastIPAddressInformationのリストです。</param>
		public void UpdateNeedIPWarning(ObservableCollection<DeviceSelectorItem> items, List<UnicastIPAddressInformation> ipInfos)
		{
			// Only Ethernet devices with IPv4 settings that are not already in the edit list get a
			// warning; all other rows have their flags cleared.
			if (this.Type == StyleType.Device && this.ConetDevice.DeviceInfo.ConnectionInfo.Type.HasFlag(ConnectionTypes.IPv4) && this.ConetDevice.DeviceInfo.ConnectionInfo.IPv4.Count != 0 && !AppManager.Instance.IsDeviceContains(this.ConetDevice.Id))
			{
				// The PC side is the local address recorded on the device's first IPv4 connection,
				// not an address chosen from the machine.
				IPAddress pcIpAddress = IPAddress.Parse(this.ConetDevice.DeviceInfo.ConnectionInfo.IPv4[0].LocalIpAddress);
				// The mask comes from the passed adapter addresses. If no adapter owns that
				// address the mask is null, and the subnet check logs this and reports no warning.
				IPAddress pcSubnetMask = ipInfos.Where(ipinfo => ipinfo.Address.Equals(pcIpAddress)).FirstOrDefault()?.IPv4Mask;

				//まずアドレス警告をチェック
				this.isWarningAnotherSubnet = this.UpdateIsWarningAnotherSubnet(pcIpAddress, pcSubnetMask);

				//IPの重複をチェック
				this.isWarningIpDoubled = this.UpdateIsWarningIPDoubled(items, pcIpAddress);

				// Either reason alone is enough to show the warning.
				this.NeedIPWarning = this.isWarningAnotherSubnet || this.isWarningIpDoubled;
			}
			else
			{
				this.isWarningAnotherSubnet = false;
				this.isWarningIpDoubled = false;
				this.NeedIPWarning = false;
			}

			// IpWarningMessage has no field of its own, so its change is raised here in both
			// branches after the flags are set.
			OnPropertyChanged(() => this.IpWarningMessage);
		}
		/// <summary>
		/// 画面上のIPアドレスのテキストを更新する処理です。
		/// </summary>
		public void UpdateIPText()
		{
			OnPropertyChanged(() => this.IpAddress);
		}
		/// <summary>
		/// アドレス警告判定処理を行います。
		/// </summary>
		/// <param name="pcIpAddress">PCのIPアドレスを設定します。</param>
		/// <param name="pcSubnetMask">PCのサブネットマスクを設定します。</param>
		/// <returns>アドレス警告判定はあるかどうか。</returns>
		private bool UpdateIsWarningAnotherSubnet(IPAddress pcIpAddress, IPAddress pcSubnetMask)
		{
			// IPAddressから、ネットワークアドレスを求める。
			IPAddress getNetworkAddress(IPAddress address, IPAddress subnetMask)
			{
				// 1.IPAddress値をバイト配列に分解し、配列に格納する。
				// 2.サブネットマスク値をバイト配列に分解し、配列に格納する。
				// 3.IPAdddressに格納したバイト配列配列とサブネットマスクに格納したバイト配列配列とを、AND演算する。
				// 4.AND演算の結果、求められたネットワークアドレスのバイト配列からIPAddressを、生成する。
				byte[] ipAddressBytes = address.GetAddressBytes();
				byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

				byte[] networkAddressBytes = new byte[ipAddressBytes.Length];
				for (int i = 0; i < networkAddressBytes.Length; i++)
				{
					networkAddressBytes[i] = (byte)(ipAddressBytes[i] & subnetMaskBytes[i]);
				}

				return new IPAddress(networkAddressBytes);
			}

			// Missing PC settings are logged and count as no warning, not as an error.
			if (pcIpAddress == null || pcSubnetMask == null)
			{
				ConetLog.Print(LogLevels.Warning, LogTypes.Application, "IP設定が取得できませんでした。");
				return false;
			}

			if (this.ConetDevice.DeviceInfo.ConnectionInfo.IPv4.Count != 0)
			{
				EthernetOptions ethernetSetting = this.ConetDevice.DeviceInfo.ConnectionInfo.IPv4[0];
				IPAddress deviceIpAddress = IPAddress.Parse(ethernetSetting.IpAddress);
				IPAddress deviceSubnetMask = IPAddress.Parse(ethernetSetting.Subnet);

				return !getNetworkAddress(deviceIpAddress, deviceSubnetMask).Equals(getNetworkAddress(pcIpAddress, pcSubnetMask));
			}
			else
			{
				ConetLog.Print(LogLevels.Warning, LogTypes.Application, "IP設定が取得できませんでした。");
				return false;
			}
		}

		/// <summary>
		/// IPの重複をチェックする処理です。
		/// </summary>
		/// <param name="items">デバイス選択のアイテムリストです。</param>
		/// <param name="pcIPAddress">PCのIPアドレスを設定します。</param>
		/// <returns>IPの重複があるかどうか。</returns>
		private bool UpdateIsWarningIPDoubled(ObservableCollection<DeviceSelectorItem> items, IPAddress pcIPAddress)
		{
			//すでに画面上に表示されているデバイスの中で、
			//Ethernetをサポートしており、自分自身ではないデバイスを対象に
			IEnumerable<DeviceSelectorItem> containDevices = items
				.Where(item => item.Type == StyleType.Device)
				.Where(item => item.ConetDevice.DeviceInfo.ConnectionInfo.Type.HasFlag(ConnectionTypes.IPv4))
				.Where(item => item.ConetDevice != this.ConetDevice);

			// UpdateNeedIPWarning calls this only when IPv4[0] exists.
			IPAddress deviceIPAddress = IPAddress.Parse(this.ConetDevice.DeviceInfo.ConnectionInfo.IPv4[0].IpAddress);

			// 対象のデバイスがPCのIPアドレスと重複
			if (deviceIPAddress.Equals(pcIPAddress))
			{
				// A clash with the PC's own address returns true before any other device is
				// checked.
				return true;
			}

			//ほかのデバイスと比較
			foreach (DeviceSelectorItem item in containDevices)
			{
				// Skips rows without a device.
				if (!(item.ConetDevice is null))
				{
					//ただ単に文字列を比較するだけではだめで、IPアドレスに関してはIPという文字列ではない意味を持ち、
					//StringComparerなどでは正確な等値比較とは言えないため。
					IPAddress IPAndress = IPAddress.Parse(item.ConetDevice.DeviceInfo.ConnectionInfo.IPv4[0].IpAddress);
					// The first matching device ends the search. The filtered sequence is
					// evaluated here, so it reflects the items as they are when the loop runs.
					if (IPAndress.Equals(deviceIPAddress))
					{
						return true;
					}
				}
			}

			// No clash with the PC or with any other listed IPv4 device.
			return false;
		}
	}
}
