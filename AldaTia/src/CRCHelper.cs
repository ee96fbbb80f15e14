/*
 * Computes three bitwise CRCs over a slice of a byte array, each taking one byte at a time through
 * eight shift steps with no lookup table. The caller gives the starting register value, and each
 * method returns the final register through BitConverter, so the bytes come out in host order. A
 * zero length returns the starting value unchanged.
 */
namespace AldaTia.Utilities.Helpers
{
    #region List of usings
    using System;
    #endregion

    /// <summary>
    /// CRC 計算ヘルパー。結果は下位バイトから並べたバイト配列
    /// </summary>
    public static class CRCHelper
    {
        /// <summary>
        /// Modbus RTU の CRC-16 (多項式 0xA001 反転形)
        /// </summary>
        public static byte[] GetCRCModbus(byte[] data, int offset, int length, ushort initial)
        {
            int crc = initial;
            for (var i = offset; i < offset + length; i++)
            {
                // Reflected form: the byte enters at the low end of the register, and bit 0 is
                // tested before each right shift.
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }

            // The int register stays within 16 bits because it starts from a ushort and only
            // shifts right or XORs values of 16 bits or fewer.
            return BitConverter.GetBytes((ushort)crc);
        }

        /// <summary>
        /// PX フレームの CRC-16 (CCITT 多項式 0x1021、初期値は指定値)
        /// </summary>
        public static byte[] GetCRC(byte[] data, int offset, int length, ushort initial = 0xFFFF)
        {
            int crc = initial;
            for (var i = offset; i < offset + length; i++)
            {
                // Non-reflected form: the byte enters at the top of the 16-bit register, and bit
                // 15 is tested before each left shift.
                crc ^= data[i] << 8;
                for (var bit = 0; bit < 8; bit++)
                {
                    // Masking with 0xFFFF drops the bit shifted out of the top, since an int
                    // serves as the 16-bit register.
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
                }
            }

            return BitConverter.GetBytes((ushort)crc);
        }

        /// <summary>
        /// CRC-32 (多項式 0xEDB88320)。指定値から続けて計算し、最終反転はしない
        /// </summary>
        public static byte[] GetCRC32(byte[] data, int offset, int length, uint crc)
        {
            for (var i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }

            // There is no final inversion, so the returned value can be passed back as crc to
            // continue over the next chunk. A standard CRC-32 needs the caller to start from
            // 0xFFFFFFFF and invert the end result.
            return BitConverter.GetBytes(crc);
        }
    }
}
