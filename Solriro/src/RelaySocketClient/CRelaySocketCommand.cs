/*
 * Represents one relay message and its wire form: a type byte, a two-byte big-endian total length,
 * a two-byte id, a device-id length byte, the UTF-8 device id, then optional user data.
 * GetInstance builds a message, and getType and getId decode the header of received ones.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace RelaySocketClient
{
    class CRelaySocketCommand
    {
        public CRelaySocketCommand()
        {
        }
        public static CRelaySocketCommand GetInstance(ECommandType type, Int32 cmdId, String deviceId, Byte[] data)
        {
            CRelaySocketCommand instance = new CRelaySocketCommand();
            instance.Type = (Byte)type;
            using (MemoryStream ms = new MemoryStream())
            {
                // HostToNetworkOrder makes the int big-endian, so bytes 2 and 3 hold its low 16
                // bits; 8194 (0x2002) gives Id {0x20, 0x02}.
                ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(cmdId)), 2, 2);
                instance.Id = ms.ToArray();
            }
            instance.DeviceId = deviceId == null ? "self" : deviceId;
            // One more than the UTF-8 byte count of the device id; "self" gives 5.
            instance.DeviceLength = (byte)(instance.getDeviceIdByteArray().Length + 1);
            if (data != null)
            {
                instance.UserData = data;
            }
            // Length is computed by a trial serialization. The length field is always two bytes,
            // so its current value does not change the size. "self" with no data gives 1+2+2+1+4 =
            // 10. Sizes above 65535 wrap in the ushort cast.
            instance.Length = (ushort)instance.ByteSize;
            return instance;
        }
        public Byte Type { get; set; }
        public UInt16 Length { get; set; }
        public Byte[] Id { get; set; }
        public Byte DeviceLength { get; set; }
        public String DeviceId { get; set; }
        public Byte[] UserData { get; set; }

        public string toString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("0x" + Type.ToString("X2"));
            sb.Append(" ");
            sb.Append(Length.ToString());
            sb.Append(" 0x" + Id[0].ToString("X2"));
            sb.Append(Id[1].ToString("X2"));
            sb.Append(" " + DeviceLength.ToString());
            sb.Append(" " + DeviceId);
            if (this.UserData != null)
            {
                sb.Append(" 0x");
                foreach (byte b in this.UserData)
                {
                    sb.Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }
        public byte[] toByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.WriteByte(this.Type);
                // Written the same way as the id: the low two bytes of the big-endian int.
                ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)this.Length)), 2, 2);
                ms.WriteByte(this.Id[0]);
                ms.WriteByte(this.Id[1]);
                ms.WriteByte(this.DeviceLength);
                byte[] id = this.getDeviceIdByteArray();
                ms.Write(id, 0, id.Length);
                if (this.UserData != null)
                {
                    ms.Write(this.UserData, 0, this.UserData.Length);
                }
                return ms.ToArray();
            }

        }

        internal ECommandType getType()
        {
            // Type bytes that match no ECommandType value become UNDEFINED.
            if (Enum.IsDefined(typeof(ECommandType), (int)this.Type))
            {
                return (ECommandType)this.Type;
            }
            else
            {
                return ECommandType.UNDEFINED;
            }
        }

        internal UInt16 getId()
        {
            // Reads the two id bytes back from network order; {0x20, 0x02} yields 8194.
            return (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(this.Id, 0));
        }

        internal byte[] getDeviceIdByteArray()
        {
            return UTF8Encoding.UTF8.GetBytes(this.DeviceId);
        }

        /// <summary>
        /// Serializes the whole message on every read.
        /// </summary>
        public Int32 ByteSize
        {
            get
            {
                return toByteArray().Length;
            }
        }
    }
}
