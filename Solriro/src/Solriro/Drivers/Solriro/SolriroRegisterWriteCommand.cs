/*
 * Builds the request data for writing one register to a device and decodes the device's reply. A
 * request instance is built from destination and source ids, security settings and optional AES
 * parameters. Its data section is the register id as a ushort, followed by a payload whose layout
 * GetRegisterToBytes picks from that id. A response instance is built from raw bytes and a time
 * stamp, and SetResponseDataBytes reads back the register id and a result status. ValidResponse
 * checks a raw frame against a fixed four-byte header.
 */
namespace Solriro.Drivers.Solriro
{
    using System;
    using System.Linq;
    using global::Solriro.Models;
    using global::Solriro.Models.Managers;
    using global::Solriro.Types;
    using AldaTia.CustomControls;
    using AldaTia.Logs;
    using AldaTia.Utilities.Helpers;

    internal class SolriroRegisterWriteCommand : ConetCommandBase
    {
        /// <summary>
        /// Write request taken from the sending constructor; instances built from response bytes
        /// leave it at its default value.
        /// </summary>
        private TSendParameters sendParams;

        /// <summary>
        /// Sending constructor: the destination, source, security and optional encryption go to the
        /// base class, and the register choice and its data are kept for GetRequestDataBytes.
        /// </summary>
        public SolriroRegisterWriteCommand(DeviceId dstId, DeviceId srcId, TSendParameters sendParams, SolriroSecurityArea.TSendParameters security, AESParameters encryption = null)
            : base(dstId, srcId, security, encryption)
        {
            this.sendParams = sendParams;
        }

        /// <summary>
        /// Receiving constructor: the base class takes the raw reply and its time stamp, and
        /// sendParams stays unset.
        /// </summary>
        public SolriroRegisterWriteCommand(byte[] responseData, DateTime timeStamp)
            : base(responseData, timeStamp)
        {
        }

        /// <summary>
        /// Filled only by SetResponseDataBytes.
        /// </summary>
        public TRecvParameters RecvParameters { get; private set; }

        public override ConetEnums.ConetCommandCode GetCommandCode()
        {
            return ConetEnums.ConetCommandCode.RegWrite;
        }

        /// <summary>
        /// The response must hold at least four bytes, or indexing throws. Only the third byte
        /// differs from the search reply check, so the two commands can be told apart by it.
        /// </summary>
        public static bool ValidResponse(byte[] response)
        {
            if (response[0] == 0x88 && response[1] == 0x30 && response[2] == 0x09 && response[3] == 0x10)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The data section is the register id written as a ushort, then the payload bytes for that
        /// register.
        /// </summary>
        protected override byte[] GetRequestDataBytes()
        {
            using (var stream = new CustomMemoryStream(true))
            {
                stream.Write((ushort)this.sendParams.RegisterId);
                var registerBytes = this.GetRegisterToBytes(this.sendParams.RegisterId, this.sendParams.RegisterData);
                stream.Write(registerBytes);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a ushort register id and then one result byte, in that order, which mirrors the
        /// id-first layout of the request.
        /// </summary>
        protected override void SetResponseDataBytes(byte[] dataBytes)
        {
            using (var stream = new CustomMemoryStream(dataBytes, true))
            {
                this.RecvParameters = new TRecvParameters()
                {
                    RegisterId = (ConetEnums.RegisterId)stream.ReadToUshort(),
                    ResultStatus = (ConetEnums.RegisterResult)stream.ReadByte()
                };
            }
        }

        /// <summary>
        /// Each case yields the payload for one register id. Any id without a case is rejected in
        /// the default branch, so adding a writable register needs a new case here.
        /// </summary>
        private byte[] GetRegisterToBytes(ConetEnums.RegisterId registerId, SolriroRegisterDataObject data)
        {
            switch (registerId)
            {
                case ConetEnums.RegisterId.Name:
                    {
                        using (CustomMemoryStream stream = new CustomMemoryStream(true))
                        {
                            // The character code comes from the shared ConetManager instance, so
                            // the encoding used to build the name bytes and the code byte sent
                            // with them always agree.
                            var code = ConetManager.Instance.CharacterCode;
                            byte[] nameBytes = data.Name.ToBytes(code.GetEncoding());
                            stream.Write((byte)code);
                            // The length is cast to byte, so the encoded name must be at most 255
                            // bytes. A 300-byte name would send a length of 44 while still writing
                            // all 300 bytes.
                            stream.Write((byte)nameBytes.Length);
                            stream.Write(nameBytes);
                            return stream.ToArray();
                        }
                    }

                case ConetEnums.RegisterId.HardwareInfo:
                    {
                        using (var stream = new CustomMemoryStream(true))
                        {
                            stream.Write(data.HardwareInfo.SystemVersion);
                            // Four zero bytes pad the layout between the system version and the
                            // other version fields.
                            stream.Write(Enumerable.Repeat<byte>(0, 4).ToArray());
                            stream.Write(data.HardwareInfo.OtherVersion1);
                            stream.Write(data.HardwareInfo.OtherVersion2);
                            stream.Write(data.HardwareInfo.OtherVersion3);
                            stream.Write(data.HardwareInfo.OtherVersion4);
                            stream.Write(data.HardwareInfo.OtherVersion5);
                            stream.Write(data.HardwareInfo.OtherVersion6);
                            return stream.ToArray();
                        }
                    }

                case ConetEnums.RegisterId.OperationStatus:
                    return new byte[] { (byte)data.OperationStatus };
                case ConetEnums.RegisterId.TimeInfo:
                    using (var stream = new CustomMemoryStream(true))
                    {
                        // The clock time is framed by four leading zero bytes and one trailing
                        // zero byte.
                        stream.Write(Enumerable.Repeat<byte>(0, 4).ToArray());
                        stream.Write(data.TimeInfo.ClockTime);
                        stream.Write((byte)0);
                        return stream.ToArray();
                    }

                case ConetEnums.RegisterId.Sntp:
                    using (var stream = new CustomMemoryStream(true))
                    {
                        var sntp = data.Sntp;
                        stream.Write((byte)sntp.State);
                        stream.Write((byte)sntp.AddressType);

                        byte[] byteAddr = sntp.Address.ToBytes(System.Text.Encoding.ASCII);
                        // Array.Resize pads with zero bytes or truncates, so the address field is
                        // always exactly 256 bytes. A 14-character address gives 14 ASCII bytes
                        // followed by 242 zeros.
                        Array.Resize(ref byteAddr, 256);
                        stream.Write(byteAddr);

                        stream.Write(sntp.TimeZoneOffset);
                        return stream.ToArray();
                    }

                case ConetEnums.RegisterId.AuthSetting:
                    using (var stream = new CustomMemoryStream(true))
                    {
                        stream.Write(data.AuthSetting.AuthenticationStatus);
                        // The password field has a fixed width of 64 bytes. Array.Copy takes the
                        // first PassLen bytes of the ASCII password and leaves the rest zero. For
                        // example, PassLen 8 gives 8 password bytes and 56 zeros. PassLen must not
                        // exceed the encoded password length or 64, or Array.Copy throws.
                        var pass = new byte[64];
                        Array.Copy(ConvertHelper.ToString(data.AuthSetting.Password).ToBytes(System.Text.Encoding.ASCII), 0, pass, 0, data.AuthSetting.PassLen);
                        stream.Write(pass);
                        stream.Write(data.AuthSetting.PassLen);
                        return stream.ToArray();
                    }

                // Both the main and the sub IPv4 ids serialise the IPv4Main data with the same
                // layout.
                case ConetEnums.RegisterId.IPv4_Main:
                case ConetEnums.RegisterId.IPv4_Sub:
                    using (var stream = new CustomMemoryStream(true))
                    {
                        stream.Write((byte)data.IPv4Main.Dhcp);
                        // Text addresses are parsed through ToIPAddress before they are converted
                        // to bytes. Ports are packed by ConetCommandConverter.PortInfoToByte.
                        stream.Write(data.IPv4Main.IpAddress.ToIPAddress().ToBytes());
                        stream.Write(data.IPv4Main.Subnet.ToIPAddress().ToBytes());
                        stream.Write(data.IPv4Main.Gateway.ToIPAddress().ToBytes());
                        stream.Write((byte)data.IPv4Main.Dns);
                        stream.Write(data.IPv4Main.PreferredDns.ToIPAddress().ToBytes());
                        stream.Write(data.IPv4Main.AlternateDns.ToIPAddress().ToBytes());
                        stream.Write(data.IPv4Main.MacAddress.ToMacAddress().ToBytes());
                        stream.Write(ConetCommandConverter.PortInfoToByte(data.IPv4Main.Port1));
                        stream.Write(ConetCommandConverter.PortInfoToByte(data.IPv4Main.Port2));

                        return stream.ToArray();
                    }

                case ConetEnums.RegisterId.IPv6_Main:
                case ConetEnums.RegisterId.IPv6_Sub:
                    using (var stream = new CustomMemoryStream(true))
                    {
                        stream.Write((byte)data.IPv6Main.Dhcp);
                        stream.Write(data.IPv6Main.IpAddress.ToIPAddress().ToBytes());

                        // The IPv6 subnet is a prefix length held as text and parsed into one
                        // byte. For example, "64" becomes 0x40. Text that is not a number, or a
                        // value above 255, makes byte.Parse throw.
                        stream.Write(byte.Parse(data.IPv6Main.Subnet));

                        stream.Write(data.IPv6Main.Gateway.ToIPAddress().ToBytes());
                        stream.Write((byte)data.IPv6Main.Dns);
                        stream.Write(data.IPv6Main.PreferredDns.ToIPAddress().ToBytes());
                        stream.Write(data.IPv6Main.AlternateDns.ToIPAddress().ToBytes());
                        stream.Write(data.IPv6Main.MacAddress.ToMacAddress().ToBytes());
                        stream.Write(ConetCommandConverter.PortInfoToByte(data.IPv6Main.Port1));
                        stream.Write(ConetCommandConverter.PortInfoToByte(data.IPv6Main.Port2));

                        return stream.ToArray();
                    }

                case ConetEnums.RegisterId.ResponceFilter:
                    // The response filter bytes are sent as they are, with no framing.
                    return data.ResponceFilter;
                case ConetEnums.RegisterId.Serial:
                    using (var stream = new CustomMemoryStream(true))
                    {
                        // The four serial settings are each cast to one byte, in the order baud
                        // rate, data bits, parity, stop bits.
                        stream.Write((byte)data.Serial.Baundrate);
                        stream.Write((byte)data.Serial.DataBit);
                        stream.Write((byte)data.Serial.ParityBit);
                        stream.Write((byte)data.Serial.StopBit);
                        return stream.ToArray();
                    }

                default:
                    // Any other register id is logged as an error and rejected with
                    // ArgumentException, which leaves the request unbuilt.
                    ConetLog.Print(LogLevels.Error, LogTypes.Device, "書込みできないREGIDが選択されています。");
                    throw new ArgumentException("書込みできないREGIDが選択されています。");
            }
        }

        public struct TSendParameters
        {
            public ConetEnums.RegisterId RegisterId { get; set; }
            public SolriroRegisterDataObject RegisterData { get; set; }
        }

        public struct TRecvParameters
        {
            public ConetEnums.RegisterId RegisterId { get; set; }
            public ConetEnums.RegisterResult ResultStatus { get; set; }
        }
    }
}
