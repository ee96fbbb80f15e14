/*
 * Extension methods that convert between byte arrays and numbers, text, times, IP and MAC
 * addresses, plus some rounding, formatting and parsing helpers. Each integer reader copies a
 * fixed-size slice with ByteHelper.GetSubArray, passes it through ByteHelper.Reverse with the
 * caller's endianness flag, then decodes it with BitConverter. Each writer does the same steps in
 * reverse. The time conversions build on the uint helpers, storing seconds since UnixEpoch as 4
 * bytes. Nothing is shared between calls except the read-only UnixEpoch field.
 */
using System;
using System.Linq;
using System.Text;
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.ComponentModel;
using AldaTia.Logs;

namespace AldaTia.Utilities.Helpers
{
	/// <summary>
	/// -- 180/180-M 통신을 위한 헬퍼 함수 (변환 및 특정 추출 등)
	/// </summary>
	public static class ConvertHelper
	{
		#region byte[] <--> Type
		// 2바이트 C타입 (short) --------------------------------
		public static short ToShort(this byte[] bytes, bool isBigEndian)
		{
			return ToShort(bytes, 0, isBigEndian);
		}

		public static short ToShort(this byte[] bytes, int startIndex, bool isBigEndian)
		{
			// A slice of sizeof(short), which is 2 bytes, is taken starting at startIndex, so the
			// rest of the source array plays no part.
			var val = ByteHelper.GetSubArray(bytes, startIndex, sizeof(short));
			// BitConverter reads in the machine's byte order, so the slice passes through
			// ByteHelper.Reverse with the isBigEndian flag before it is decoded.
			val = ByteHelper.Reverse(val, isBigEndian);
			return BitConverter.ToInt16(val, 0);
		}

		public static byte[] ToBytes(this short value, bool isBigEndian)
		{
			// This mirrors the read path: BitConverter gives bytes in machine order, and the same
			// Reverse step with the same flag sets the order written out.
			return ByteHelper.Reverse(BitConverter.GetBytes(value), isBigEndian);
		}

		// 2바이트 C타입 (unsigned short) --------------------------------
		public static ushort ToUshort(this byte[] bytes, bool isBigEndian)
		{
			return ToUshort(bytes, 0, isBigEndian);
		}

		// 2바이트 C타입 (unsigned short) --------------------------------
		public static ushort ToUshort(this byte[] bytes, int startIndex, bool isBigEndian)
		{
			var val = ByteHelper.GetSubArray(bytes, startIndex, sizeof(ushort));
			val = ByteHelper.Reverse(val, isBigEndian);
			return BitConverter.ToUInt16(val, 0);
		}

		public static byte[] ToBytes(this ushort value, bool isBigEndian)
		{
			return ByteHelper.Reverse(BitConverter.GetBytes(value), isBigEndian);
		}

		// 4바이트 C타입 (int) --------------------------------
		public static int ToInt(this byte[] bytes, bool isBigEndian)
		{
			return ToInt(bytes, 0, isBigEndian);
		}

		// 4바이트 C타입 (int) --------------------------------
		public static int ToInt(this byte[] bytes, int startIndex, bool isBigEndian)
		{
			// This follows the same slice, reorder and decode path as the 2-byte readers, with 4
			// bytes taken from startIndex.
			var val = ByteHelper.GetSubArray(bytes, startIndex, sizeof(int));
			val = ByteHelper.Reverse(val, isBigEndian);
			return BitConverter.ToInt32(val, 0);
		}

		public static byte[] ToBytes(this int value, bool isBigEndian)
		{
			return ByteHelper.Reverse(BitConverter.GetBytes(value), isBigEndian);
		}

		// 4바이트 C타입 (unsigned long) --------------------------------
		public static uint ToUint(this byte[] bytes, bool isBigEndian)
		{
			return ToUint(bytes, 0, isBigEndian);
		}

		// 4바이트 C타입 (unsigned int) --------------------------------
		public static uint ToUint(this byte[] bytes, int startIndex, bool isBigEndian)
		{
			// Same as ToInt, except that the 4 bytes are decoded as unsigned, so a leading 0xFF
			// byte in big-endian order gives a large positive value.
			var val = ByteHelper.GetSubArray(bytes, startIndex, sizeof(uint));
			val = ByteHelper.Reverse(val, isBigEndian);
			return BitConverter.ToUInt32(val, 0);
		}

		public static byte[] ToBytes(this uint value, bool isBigEndian)
		{
			return ByteHelper.Reverse(BitConverter.GetBytes(value), isBigEndian);
		}

        public static double ToRoundDown(this double dValue, int iDigits)
        {       
            // dCoef moves the last digit to keep into the units place. For example, iDigits 2
            // gives 100.
            double dCoef = System.Math.Pow(10, iDigits);

            // Floor for positive values and Ceiling otherwise both round toward zero. For example,
            // 1.239 becomes 123.9, then 123, then 1.23, and -1.239 becomes -1.23. Zero takes the
            // Ceiling branch and stays 0.
            if (dValue > 0)
            {
                return System.Math.Floor(dValue * dCoef) / dCoef;
            }
            else
            {
                return System.Math.Ceiling(dValue * dCoef) / dCoef;
            }
        }

        public static double ToRoundUp(this double dValue, int iDigits)
        {
            double dCoef = System.Math.Pow(10, iDigits);

            // This mirrors ToRoundDown but rounds away from zero: 1.231 becomes 1.24 and -1.231
            // becomes -1.24.
            if (dValue > 0)
            {
                return System.Math.Ceiling(dValue * dCoef) / dCoef;
            }
            else
            {
                return System.Math.Floor(dValue * dCoef) / dCoef;
            }
        }

      		// 문자열 (string) 텍스트 처리에 공통적으로 사용하기 때문에 encoding 방식을 외부에서 처리 할 수 있도록 함
		public static string ToString(this byte[] bytes, Encoding encoding)
		{		
			return encoding.GetString(bytes, 0, bytes.Length);
		}

		// SecureString을 문자열 (string)로 변환하여 반환
		public static string ToString(this SecureString secureStr)
		{			
			// The text is copied into unmanaged memory as UTF-16. The finally block zeroes and
			// frees that buffer even when PtrToStringUni throws.
			IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(secureStr);
			try
			{
				return Marshal.PtrToStringUni(ptr);
			}
			finally
			{
				Marshal.ZeroFreeGlobalAllocUnicode(ptr);
			}
		}
		
		public static byte[] ToBytes(this string value, Encoding encoding)
		{
			return encoding.GetBytes(value);
		}

		public static bool ToSecureString(this string value, out SecureString sStr)
		{
			// Each character is appended in turn, so an empty string gives an empty SecureString.
			// The method returns true on every path that does not throw.
			sStr = new SecureString();

			foreach (char val in value)
			{
				sStr.AppendChar(val);
			}

			return true;			
		}

		/// <summary>
		/// This is the zero point for the 4-byte seconds counts used by the time conversions below.
		/// </summary>
		public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static DateTime ToDateTime(this byte[] bytes, bool isLocalize, bool isBigEndian)
		{
			// A uint is read from offset 0 and treated as a count of seconds since UnixEpoch.
			return ToDateTime(ToUint(bytes, isBigEndian), isLocalize);
		}

		public static DateTime ToDateTime(this uint unixTime, bool isLocalize)
		{
			TimeSpan span = TimeSpan.Zero;

			if (isLocalize)
			{
				// BaseUtcOffset is the zone's standard offset, for example 9 hours for UTC+09:00.
				// Daylight saving adjustments are not part of it.
				span = TimeZoneInfo.Local.BaseUtcOffset;
			}

			// With that offset, unixTime 0 gives UnixEpoch plus 32400 seconds. The result keeps
			// DateTimeKind.Utc.
			return UnixEpoch.AddSeconds((double)unixTime + span.TotalSeconds);
		}

		public static uint ToUnixTime(this DateTime value, bool isLocalize)
		{
			TimeSpan span = TimeSpan.Zero;

			if (isLocalize)
			{
				span = TimeZoneInfo.Local.BaseUtcOffset;
			}

			// Subtracting the offset undoes the shift added in ToDateTime, so passing
			// ToDateTime(x, true) back in with true gives x.
			TimeSpan result = value.Subtract(UnixEpoch);
			result = result.Subtract(span);

			// The cast drops any fractional seconds.
			return (uint)result.TotalSeconds;
		}

		public static byte[] ToBytes(this DateTime value, bool isLocalize, bool isBigEndian)
		{
			uint result = ToUnixTime(value, isLocalize);
			// The value is written in the same 4-byte uint layout that ToDateTime(byte[], ...)
			// reads.
			return ToBytes(result, isBigEndian);
		}

		public static IPAddress ToIPAddress(this byte[] bytes)
		{
			// IPAddress takes 4 bytes for IPv4 or 16 bytes for IPv6. Any other length throws
			// ArgumentException.
			return new IPAddress(bytes);
		}

		public static IPAddress ToIPAddress(this string value)
		{
			IPAddress address = IPAddress.Parse(value);
			return address;
		}
		
		/// <summary>
		/// IP주소를 byte[]로 변환하여 반환
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public static byte[] ToBytes(this IPAddress address)
		{
            return address.GetAddressBytes();
		}		

		/// <summary>
		/// Mac 주소를 생성
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		public static PhysicalAddress ToMacAddress(this byte[] bytes)
		{
			return new PhysicalAddress(bytes);
		}
		
		/// <summary>
		/// Mac 주소를 생성 (https://msdn.microsoft.com/en-us/library/system.net.networkinformation.physicaladdress.aspx 참고)
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static PhysicalAddress ToMacAddress(this string value)
		{
			// Colons are removed so the text becomes bare hex digits for PhysicalAddress.Parse;
			// for example, "AA:BB" becomes "AABB".
			value = value.Replace(":", string.Empty);
			PhysicalAddress address = PhysicalAddress.Parse(value);
			return address;
		}

		/// <summary>
		/// Mac 주소를 byte[]로 변환하여 반환 (16진수 순서대로 정렬되어 있음)
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public static byte[] ToBytes(this PhysicalAddress address)
		{
			return address.GetAddressBytes();
		}

		/// <summary>
		/// Mac 주소를 문자열로 변환하여 반환
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public static string ToString(this PhysicalAddress address)
		{
			StringBuilder sb = new StringBuilder();
			
			byte[] temps = ToBytes(address);

			for(int pos=0; pos<temps.Length; pos++)
			{
				// Each byte becomes uppercase hex followed by a colon. The "X" format drops
				// leading zeros, so PadLeft puts them back, turning 0x0A into "0A".
				sb.Append(temps[pos].ToString("X").PadLeft(2, '0') + ":");
			}
			string result = sb.ToString();
			// The trailing colon is cut off, giving a form like "0A:1B:2C" that
			// ToMacAddress(string) can parse again.
			result = sb.ToString().Substring(0, result.Length-1);			

			return result;
		}

        /// <summary>
        /// The native shlwapi function writes a readable size string (bytes, KB, MB and so on) into
        /// the buffer, up to bufferSize characters.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        private static extern long StrFormatByteSize(
           long fileSize
           , [MarshalAs(UnmanagedType.LPTStr)] StringBuilder buffer
           , int bufferSize);

        public static string ToFileSize(this long length)
        {
            // 32 is both the builder's capacity and the bufferSize passed to the native call, so
            // the two must stay equal.
            StringBuilder sb = new StringBuilder(32);
            StrFormatByteSize(length, sb, 32);            
            return sb.ToString();
        }

        public static bool TryParse<T>(string input, ref T result)
        {
            try
            {
                // GetConverter finds a TypeConverter for T. For int this is Int32Converter, so
                // "42" becomes 42.
                TypeConverter conv = TypeDescriptor.GetConverter(typeof(T));

                if (conv != null)
                {
                    // Input that cannot be parsed throws here. The catch logs the exception
                    // through ConetLog and returns false, and result keeps its earlier value.
                    result = (T)conv.ConvertFromString(input);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, ex.ToString());
                return false;
            }
        }

		#endregion
	}
}
