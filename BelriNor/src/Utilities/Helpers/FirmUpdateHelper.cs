/*
 * Updates firmware on a PXController. It parses a text file of hex records into a 64 KiB buffer,
 * pads the result with 0xFF to a multiple of 4, and computes a CRC-32 over it. It then switches
 * the device into update mode, sends the size and CRC, writes the image in blocks of 1024 bytes
 * while updating Progress, and switches the device back. Each failing step returns its own
 * FirmwareUpdateErrorTypes value, and Non means success. GetFileCRC computes a CRC over the raw
 * file bytes and returns it as hex text.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using BelriNor.Model;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace BelriNor.Utilities.Helpers
{
    public static class FirmUpdateHelper
    {
        private const int CommandRetryCount = 5;
        private const int CommandRetrySpan = 1000;
        /// <summary>
        /// Static and shared by every caller. It is set after each block to the percentage written
        /// so far, computed in integer arithmetic.
        /// </summary>
        public static double Progress { get; private set; }
        public static FirmwareUpdateErrorTypes Update(ConetDevice dev, string filename)
        {
            byte[] data      = new byte[0x10000];
            ushort fileSize  = 0x0;
            uint   fileCRC32 = 0xFFFFFFFF;
            if (dev is PXController)
            {
                var pxc = (PXController)dev;

                try
                {
                    using (var sr = new System.IO.StreamReader(filename))
                    {
                        string line;

                        // Data bytes are appended in file order, whatever their address, and the
                        // last two hex characters of each data line are skipped. A line shorter
                        // than 9 characters makes Substring throw, and that ends up as Unknown.
                        while ((line = sr.ReadLine()) != null)
                        {
                            //８～９文字目が"00"のものからデータを取る（それ以外はアドレス）
                            if(line.Substring(7,2).Equals("00"))
                            {
                                line = line.Substring(9);
                                for (int i = 0; i < line.Length - 2; i += 2)
                                {
                                    // The padded size must still fit in fileSize.
                                    if (fileSize >= 0xFFFC)
                                    {
                                        // The largest accepted count is 0xFFFC, already a multiple
                                        // of 4, so padding adds nothing and the size stays within
                                        // ushort and the buffer.
                                        return FirmwareUpdateErrorTypes.Unknown;
                                    }
                                    data[fileSize++] = System.Convert.ToByte(line.Substring(i, 2), 16);
                                }
                            }
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                    return FirmwareUpdateErrorTypes.FileNotFound;
                }
                catch (UnauthorizedAccessException)
                {
                    return FirmwareUpdateErrorTypes.NotAccepted;
                }
                catch (Exception)
                {
                    return FirmwareUpdateErrorTypes.Unknown;
                }

                // Example: 0x1FE bytes of data get two 0xFF bytes, making 0x200.
                while (fileSize % 4 != 0)
                {
                    data[fileSize++] = 0xFF;
                }

                // The CRC is seeded with 0xFFFFFFFF, and its byte result is read back as a uint
                // and sent to the device unchanged.
                var crc = CRCHelper.GetCRC32(data, 0, fileSize, fileCRC32);
                fileCRC32 = System.BitConverter.ToUInt32(crc, 0);

                if (!pxc.ToUpdateMode(true))
                {
                    return FirmwareUpdateErrorTypes.NotConnect;
                }

                // Waits one second before each check, up to five times, so the device has about
                // five seconds to report update mode. The check after the loop decides the
                // outcome.
                for (int i = 0; i < CommandRetryCount; i++)
                {
                    Thread.Sleep(CommandRetrySpan);
                    if (pxc.IsUpdateMode())
                    {
                        break;
                    }
                }
                if (!pxc.IsUpdateMode())
                {
                    return FirmwareUpdateErrorTypes.ModeChangeFailed;
                }

                if (!pxc.SetFirmSize(fileSize, fileCRC32))
                {
                    return FirmwareUpdateErrorTypes.SetSizeCRCFailed;
                }

                int position = 0;
                int remain = 0;
                // Example: 2500 bytes go out as 1024, 1024 and 452 bytes at positions 0, 1024 and
                // 2048, and Progress reads 40, 81 and 100. The position fits in ushort because
                // fileSize does.
                while (fileSize - position != 0)
                {
                    if (fileSize - position > 1024)
                    {
                        remain = 1024;
                    }
                    else
                    {
                        remain = fileSize - position;
                    }
                    if (!pxc.WriteFirm((ushort)position, data.Skip(position).Take(remain).ToArray()))
                    {
                        return FirmwareUpdateErrorTypes.WriteFailed;
                    }
                    position += remain;
                    Progress = position * 100 / fileSize;
                }

                // The device is switched back only after every block has succeeded. Earlier
                // failures return while it is still in update mode.
                if (!pxc.ToUpdateMode(false))
                {
                    return FirmwareUpdateErrorTypes.ModeChangeFailed;
                }

                return FirmwareUpdateErrorTypes.Non;
            }
            // For any other device, the method logs through ConetLog.Assert and reports Unknown.
            ConetLog.Assert(false, LogTypes.Error, "未対応のデバイスです");
            return FirmwareUpdateErrorTypes.Unknown;
        }

        /// <summary>
        /// Unlike Update, this reads the file's raw bytes rather than parsed hex records, and it
        /// does not catch file errors, so they reach the caller.
        /// </summary>
        public static string GetFileCRC(ConetDevice dev, string filename)
        {
            if (dev is PXController)
            {
                var pxc = (PXController)dev;
                var data    = new byte[0x2800];
                var fileCRC = (uint)0xFFFFFFFF;
                using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    int size;
                    // The do-while makes one last CRC call with size 0 after the end of the file
                    // before it leaves.
                    do
                    {
                        size = fs.Read(data, 0, data.Length);
                        var crc = CRCHelper.GetCRC32(data, 0, size, fileCRC);
                        fileCRC = System.BitConverter.ToUInt32(crc, 0);
                    } while (size != 0);
                }
                // Returns the bitwise complement of the running CRC as uppercase hex without
                // leading zeros.
                return ((~fileCRC) & 0xffffffff).ToString("X");
            }
            ConetLog.Assert(false, LogTypes.Error, "未対応のデバイスです");
            return string.Empty;
        }
    }
}
