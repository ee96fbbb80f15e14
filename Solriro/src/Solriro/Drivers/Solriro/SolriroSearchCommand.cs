/*
 * Builds a search request and decodes one device's search reply. The request goes to
 * DeviceId.MaxValue, and its whole data section is the response filter. SetResponseDataBytes reads
 * a fixed-order reply into properties: filter, connection block, optional relay hop, hardware
 * version, counters, status bytes, name and IO-Link device groups. The 32-byte connection block is
 * turned into ConnectionInfo by a parser chosen by connection type, and each parser gives null on
 * failure instead of throwing.
 */
namespace Solriro.Drivers.Solriro
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using global::Solriro.Models;
    using global::Solriro.Types;
    using AldaTia.CustomControls;
    using AldaTia.Logs;
    using AldaTia.Utilities.Helpers;

    internal class SolriroSearchCommand : ConetCommandBase
    {
        private byte[] respFilter;

        public SolriroSearchCommand(DeviceId srcId, byte[] responceFilter, SolriroSecurityArea.TSendParameters security)
            : base(DeviceId.MaxValue, srcId, security, null)
        {
            this.respFilter = responceFilter;
        }

        public SolriroSearchCommand(byte[] responseData, DateTime timeStamp)
            : base(responseData, timeStamp)
        {
        }

        public string Name { get; private set; }

        public global::Solriro.Models.ConnectionInfo ConnectionInfo { get; private set; }

        public HardwareInfo HardwareInfo { get; private set; }

        public byte ErrorNum { get; private set; }

        public byte WarningNum { get; private set; }

        public byte ErrorCounter { get; private set; }

        public byte WarningCounter { get; private set; }

        public byte PushCounter { get; private set; }

        public ConetEnums.OperationTypes Operation { get; private set; }

        public ConetEnums.ToolCtrlTypes ToolControl { get; private set; }

        public byte AuthenticationStatus { get; private set; }

        public byte[] ResponceFilter { get; private set; }

        public ConetEnums.LinkModes LinkMode { get; private set; }

        /// <summary>
        /// Each tuple holds the port number, vendor id, device id, device name and trailing
        /// reserved byte, in reply order.
        /// </summary>
        public List<Tuple<byte, ushort, uint, string, byte>> IolDevices { get; private set; }

        public override ConetEnums.ConetCommandCode GetCommandCode()
        {
            return ConetEnums.ConetCommandCode.Search;
        }

        /// <summary>
        /// The response must hold at least four bytes. The header is the same as the register-write
        /// check except for its third byte.
        /// </summary>
        public static bool ValidResponse(byte[] response)
        {
            if (response[0] == 0x88 && response[1] == 0x30 && response[2] == 0x01 && response[3] == 0x10)
            {
                return true;
            }

            return false;
        }

        protected override byte[] GetRequestDataBytes()
        {
            return this.respFilter;
        }

        /// <summary>
        /// Fields are read in strict sequence, so any change to the reply layout shifts every field
        /// that follows it.
        /// </summary>
        protected override void SetResponseDataBytes(byte[] dataBytes)
        {
            using (var stream = new CustomMemoryStream(dataBytes, true))
            {
                this.ResponceFilter = stream.Read(2);
                var type = (ConetEnums.ConnectionTypes)stream.ReadToUshort();
                // The connection block always takes 32 bytes, whatever the type, so the relay id
                // that follows starts at a fixed offset.
                var connectionBytes = stream.Read(32);
                this.ConnectionInfo = this.BytesToConnectionInfo(type, connectionBytes);

                var relay = new DeviceId(stream.Read(12));
                // A relay id whose code string is 24 '0' characters means there is no hop, and
                // ConnectionInfo.Hop is then left as it is.
                if (relay.DeviceCodeString != new string('0', 24))
                {
                    this.ConnectionInfo.Hop = relay;
                }

                this.HardwareInfo = new HardwareInfo();
                this.HardwareInfo.SystemVersion = stream.Read(4);
                this.ErrorCounter = (byte)stream.ReadByte();
                this.WarningCounter = (byte)stream.ReadByte();
                this.PushCounter = (byte)stream.ReadByte();
                var warningErrorNum = (byte)stream.ReadByte();
                // One byte carries two counts: the high nibble is the error number and the low
                // nibble is the warning number. For example, 0x32 gives ErrorNum 3 and WarningNum
                // 2.
                this.ErrorNum = (byte)((warningErrorNum & 0xf0) >> 4);
                this.WarningNum = (byte)(warningErrorNum & 0x0f);
                this.Operation = (ConetEnums.OperationTypes)(byte)stream.ReadByte();
                this.ToolControl = (ConetEnums.ToolCtrlTypes)(byte)stream.ReadByte();
                this.AuthenticationStatus = (byte)stream.ReadByte();
                this.LinkMode = (ConetEnums.LinkModes)(byte)stream.ReadByte();
                stream.ReadByte(); // reserved
                ConetEnums.CharacterCodes code = (ConetEnums.CharacterCodes)(byte)stream.ReadByte();
                var nameLength = (byte)stream.ReadByte();
                // The name is length-prefixed and decoded with the encoding for the character code
                // byte sent just before it.
                this.Name = stream.ReadToString(nameLength, code.GetEncoding());
                // This is the number of device groups, and each group starts with a reserved
                // ushort.
                var num = stream.ReadByte();

                for (int i = 0; i < num; i++)
                {
                    stream.ReadToUshort(); // reserved
                    // The list is created on the first pass and collects the devices of every
                    // group; with zero groups it stays null.
                    this.IolDevices = this.IolDevices ?? new List<Tuple<byte, ushort, uint, string, byte>>();
                    var devNum = (byte)stream.ReadByte();
                    for (int j = 0; j < devNum; j++)
                    {
                        var portNum = (byte)stream.ReadByte();
                        var vendorId = stream.ReadToUshort();
                        var deviceId = stream.ReadToUint();
                        // The device name has its own one-byte length prefix and is always decoded
                        // as UTF-8, whatever the character code of the device name.
                        var deviceName = stream.ReadToString(stream.ReadByte(), Encoding.UTF8);
                        var reserved = (byte)stream.ReadByte();

                        this.IolDevices.Add(
                            Tuple.Create(portNum, vendorId, deviceId, deviceName, reserved));
                    }
                }
            }
        }

        private global::Solriro.Models.ConnectionInfo BytesToConnectionInfo(ConetEnums.ConnectionTypes type, byte[] bytes)
        {
            global::Solriro.Models.ConnectionInfo info = new global::Solriro.Models.ConnectionInfo();
            info.Type = type;

            // The flags are tested in a fixed order and the first match wins. A type with both the
            // IPv4 and IPv6 flags is parsed as IPv4 only.
            if (type.HasFlag(ConetEnums.ConnectionTypes.IPv4))
            {
                info.IPv4[0] = this.BytesToIpv4(bytes);
            }
            else if (type.HasFlag(ConetEnums.ConnectionTypes.IPv6))
            {
                info.IPv6[0] = this.BytesToSerchIpv6(bytes);
            }
            else if (type.HasFlag(ConetEnums.ConnectionTypes.Rs232c) || type.HasFlag(ConetEnums.ConnectionTypes.Usb))
            {
                info.SerialOptions = this.BytesToSerchSerial(bytes);
            }
            else if (type.HasFlag(ConetEnums.ConnectionTypes.Expantion))
            {
                info.ExpantionDispPos = (ConetEnums.ExpantionDispPosTypes)bytes[0];
            }
            else if (type.HasFlag(ConetEnums.ConnectionTypes.IoLink))
            {
                info.IoLinkPortNumber = (byte)bytes[0];
            }
            else
            {
                ConetLog.Print(LogLevels.Warn, LogTypes.Device, "定義されていない接続タイプです。接続タイプ：" + type);
                // An unmatched type throws out of SetResponseDataBytes, so the rest of the reply
                // is not parsed.
                throw new ArgumentException();
            }

            return info;
        }

        /// <summary>
        /// The layout is a 4-byte address and then two 5-byte port entries, 14 bytes in all. Any
        /// exception is logged and gives null instead of partial options.
        /// </summary>
        private EthernetOptions BytesToIpv4(byte[] bytes)
        {
            EthernetOptions options = new EthernetOptions();
            int pos = 0;

            try
            {
                options.IpAddress = new System.Net.IPAddress(bytes.GetSubArray(pos, 4)).ToString();
                pos += 4;
                options.Port1 = ConetCommandConverter.BytesToPortInfo(bytes.GetSubArray(pos, 5));
                pos += 5;
                options.Port2 = ConetCommandConverter.BytesToPortInfo(bytes.GetSubArray(pos, 5));
                pos += 5;
            }
            catch (Exception)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Device, "バイト配列をIPv4情報に変換失敗");
                options = null;
            }

            return options;
        }

        /// <summary>
        /// The layout is a 16-byte address and then two 2-byte port numbers, 20 bytes in all. Only
        /// the port numbers are set here, through Port1 and Port2 on the new options.
        /// </summary>
        private EthernetOptions BytesToSerchIpv6(byte[] bytes)
        {
            EthernetOptions options = new EthernetOptions();
            int pos = 0;

            try
            {
                options.IpAddress = new System.Net.IPAddress(bytes.GetSubArray(pos, 16)).ToString();
                pos += 16;
                options.Port1.Number = bytes.GetSubArray(pos, 2).ToUshort(true);
                pos += 2;
                options.Port2.Number = bytes.GetSubArray(pos, 2).ToUshort(true);
                pos += 2;
            }
            catch (Exception)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Device, "バイト配列をIPv6情報に変換失敗");
                options = null;
            }

            return options;
        }

        /// <summary>
        /// Four single bytes are cast to the serial enums in order. Casts accept out-of-range
        /// values, so only an index error reaches the catch.
        /// </summary>
        private SerialOptions BytesToSerchSerial(byte[] bytes)
        {
            SerialOptions options = new SerialOptions();
            int pos = 0;

            try
            {
                options.Baundrate = (ConetEnums.Baudrates)bytes[pos++];
                options.DataBit = (ConetEnums.DataBits)bytes[pos++];
                options.ParityBit = (ConetEnums.ParityBits)bytes[pos++];
                options.StopBit = (ConetEnums.StopBits)bytes[pos++];
            }
            catch (Exception)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Device, "バイト配列をSerial情報に変換失敗");
                options = null;
            }

            return options;
        }
    }
}
