/*
 * Conversion helpers for network settings: dotted IPv4 text to and from 32-bit values,
 * colon-separated MAC text to and from six bytes, byte-order swaps, and code page 932 text. The
 * read commands combine SwapUS32 with ConvIp to turn addresses taken from a reply into display
 * strings.
 */
using System;
using System.Text;

namespace Solriro.Drivers.Solriro
{
    internal class EthernetCommon
    {
        public const string IP_BLANK = "0.0.0.0";
        public const string IP_BLOADCAST = "255.255.255.255";
        public const string MAC_BLOADCAST = "FF:FF:FF:FF:FF:FF";
        public static uint ConvIp(string strip)
        {
            char[] sp = { '.' };
            uint ip = 0;
            uint num = 0;
            string[] ips = strip.Split(sp);
            if (ips.Length == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (uint.TryParse(ips[i], out num))
                    {
                        ip = ip | (num << ((3 - i) * 8));
                    }
                }
            }
            return ip;
        }
        public static string ConvIp(uint ip)
        {
            return ConvIp(ip, false);
        }
        public static string ConvIp(uint ip, bool pad)
        {
            string stripAddress = EthernetCommon.IP_BLANK;
            byte[] bytes = BitConverter.GetBytes(ip);
            if (bytes != null)
            {
                if (pad)
                {
                    stripAddress = string.Format("{0,3}.{1,3}.{2,3}.{3,3}", bytes[3], bytes[2], bytes[1], bytes[0]);
                }
                else
                {
                    stripAddress = string.Format("{0}.{1}.{2}.{3}", bytes[3], bytes[2], bytes[1], bytes[0]);
                }
            }
            return stripAddress;
        }

        public static string ConvMacAddr(byte[] mac)
        {
            return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", mac[0], mac[1], mac[2], mac[3], mac[4], mac[5]);
        }
        public static int ConvMacAddr(string MacAddress, ref byte[] data, int offset)
        {
            ////// "XX:XX:XX:XX:XX:XX"
            int n;
            byte[] array = new byte[6];
            ////// send non blank space data
            for (n = 0; n < 6; n++)
            {
                // Takes two hex digits at offsets 0, 3, 6, 9, 12 and 15 without checking the
                // separators; a pair that fails to parse becomes 0.
                byte.TryParse(MacAddress.Substring(3 * n, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out array[n]);
            }
            // Resizing to offset + 6 drops anything past the MAC, and it creates the array when
            // data is null, as it is in the Com5 constructor.
            Array.Resize<byte>(ref data, offset + 6);
            Array.Copy(array, 0, data, offset, 6);
            return data.Length;
        }
        public static UInt16 SwapUS16(UInt16 value)
        {
            return (UInt16)(((value >> 8) & 0xFF) | ((value << 8) & 0xFF00));
        }
        public static UInt32 SwapUS32(UInt32 value)
        {
            // Reverses byte order, so 0x0A01A8C0 becomes 0xC0A8010A.
            return ((value >> 24) & 0xFF) | ((value >> 8) & 0xFF00) | ((value << 8) & 0xFF0000) | ((value << 24) & 0xFF000000);
        }
        public static string GetString(byte[] bytes, int index, int count)
        {
            Encoding sjisEncode = Encoding.GetEncoding(932);
            return sjisEncode.GetString(bytes, index, count);
        }
        public static byte[] GetBytes(string s)
        {
            Encoding sjisEncode = Encoding.GetEncoding(932);
            // A null string encodes to an empty array instead of throwing.
            if (s == null)
            {
                return new byte[0];
            }
            return sjisEncode.GetBytes(s);
        }
    }
}
