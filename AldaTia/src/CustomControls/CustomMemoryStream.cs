/*
 * A MemoryStream that reads and writes numbers, addresses, strings and UNIX-time stamps in a
 * chosen byte order, using ConvertHelper to turn values into bytes. IsBigEndian sets the order for
 * each typed call, and the ushort and uint readers also accept a per-call override. Reads advance
 * Position, and near the end of the stream they return fewer bytes than asked. The typed writers
 * all go through Write(byte[]) at Position.
 */
namespace AldaTia.CustomControls
{
    #region List of usings
    using System;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Text;

    using AldaTia.Utilities.Helpers;
    #endregion

    /// <summary>
    /// 指定のバイトオーダーで数値を読み書きするメモリストリーム
    /// </summary>
    public class CustomMemoryStream : MemoryStream
    {
        #region Constructors
        /// <summary>
        /// Uses the parameterless MemoryStream, which grows as data is written.
        /// </summary>
        public CustomMemoryStream(bool isBigEndian)
        {
            this.IsBigEndian = isBigEndian;
        }

        /// <summary>
        /// Wraps the given array without copying it. A MemoryStream built this way cannot grow, so
        /// writing past the end of the array throws NotSupportedException.
        /// </summary>
        public CustomMemoryStream(byte[] buffer, bool isBigEndian)
            : base(buffer)
        {
            this.IsBigEndian = isBigEndian;
        }
        #endregion

        #region Properties
        /// <summary>
        /// ビッグエンディアンで読み書きするか
        /// </summary>
        public bool IsBigEndian { get; set; }
        #endregion

        #region Read
        /// <summary>
        /// 指定バイト数を読み込む (末尾に達したときは読めた分のみ)
        /// </summary>
        public byte[] Read(int count)
        {
            var buffer = new byte[count];
            // MemoryStream.Read returns every remaining byte up to count in one call. For example,
            // 3 bytes left with count 4 give a 3-byte array.
            var length = this.Read(buffer, 0, count);
            if (length < count)
            {
                Array.Resize(ref buffer, length);
            }

            return buffer;
        }

        public byte[] ReadToEnd()
        {
            // Reads from Position to the end; at the end of the stream this gives an empty array.
            return this.Read((int)(this.Length - this.Position));
        }

        public short ReadToShort()
        {
            return ConvertHelper.ToShort(this.Read(sizeof(short)), this.IsBigEndian);
        }

        public ushort ReadToUshort()
        {
            return this.ReadToUshort(this.IsBigEndian);
        }

        /// <summary>
        /// This overload ignores IsBigEndian, so a single field can be read in a different order
        /// from the rest of the stream.
        /// </summary>
        public ushort ReadToUshort(bool isBigEndian)
        {
            return ConvertHelper.ToUshort(this.Read(sizeof(ushort)), isBigEndian);
        }

        public uint ReadToUint()
        {
            return this.ReadToUint(this.IsBigEndian);
        }

        public uint ReadToUint(bool isBigEndian)
        {
            return ConvertHelper.ToUint(this.Read(sizeof(uint)), isBigEndian);
        }

        public DateTime ReadToDateTime(bool isLocalize)
        {
            // A 4-byte UNIX time read in the stream's order; isLocalize is passed through to
            // ConvertHelper.
            return ConvertHelper.ToDateTime(this.Read(sizeof(uint)), isLocalize, this.IsBigEndian);
        }

        public IPAddress ReadToIPv4Address()
        {
            // Addresses are read as raw bytes in wire order with no swapping: 4 bytes for IPv4, 16
            // for IPv6 and 6 for a MAC address.
            return ConvertHelper.ToIPAddress(this.Read(4));
        }

        public IPAddress ReadToIPv6Address()
        {
            return ConvertHelper.ToIPAddress(this.Read(16));
        }

        public PhysicalAddress ReadToMacAddress()
        {
            return ConvertHelper.ToMacAddress(this.Read(6));
        }

        public string ReadToString(int length, Encoding encoding)
        {
            return encoding.GetString(this.Read(length));
        }
        #endregion

        #region Write
        public void Write(byte value)
        {
            // This overload keeps a byte as one byte through WriteByte; without it, a byte
            // argument would bind to the short overload and be written as two bytes.
            this.WriteByte(value);
        }

        public void Write(byte[] bytes)
        {
            this.Write(bytes, 0, bytes.Length);
        }

        public void Write(short value)
        {
            this.Write(ConvertHelper.ToBytes(value, this.IsBigEndian));
        }

        public void Write(ushort value)
        {
            this.Write(ConvertHelper.ToBytes(value, this.IsBigEndian));
        }

        public void Write(int value)
        {
            // Ints are written in the stream's order, but no int reader matches them.
            this.Write(ConvertHelper.ToBytes(value, this.IsBigEndian));
        }

        public void Write(uint value)
        {
            this.Write(ConvertHelper.ToBytes(value, this.IsBigEndian));
        }

        /// <summary>
        /// UNIX時刻 (4バイト、ローカライズなし) で書き込む
        /// </summary>
        public void Write(DateTime value)
        {
            // false is the isLocalize argument, so the time goes out as 4 bytes without
            // localization.
            this.Write(ConvertHelper.ToBytes(value, false, this.IsBigEndian));
        }
        #endregion
    }
}
