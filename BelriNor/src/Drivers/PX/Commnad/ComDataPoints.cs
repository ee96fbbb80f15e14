/*
 * Reads and writes one area's settings for a PX zone set as a 200-byte parameter block: a flag
 * byte, four AgvSize words, a mount angle, a circle shape and a list of polar points. The short
 * constructor builds a read request, and SetData decodes its reply into the properties. The long
 * constructor fills the properties, and GetData encodes them after the header from
 * CreateCommandBuffer and ends the buffer with a CRC. DummyResponse moves the same properties to
 * or from the simulated device in ComObject.Instance instead of the wire. Angles travel as signed
 * 16-bit words in tenths of a degree and radii as plain signed 16-bit words.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AldaTia.Utilities.Helpers;

using BelriNor.Model;
using Solriro.Types;
using Solriro.Drivers;
using System.Windows;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComDataPoints : CommandBase
    {
        /// <summary>
        /// Offsets count from the start of the frame, after the 8-byte header: flags at 8, four
        /// AgvSize words at 9–16, mount angle at 17–18 (OffsetAgv + 8), circle at 19–24, point
        /// count at 25, and 4-byte points from 26.
        /// </summary>
        private const int OffsetAreaSetting = 8;
        private const int OffsetAgv = 9;
        private const int OffsetCircle = 19;
        private const int OffsetPointCount = 25;
        private const int OffsetPoints = 26;

        private const double PointXYMin = -4000;
        private const double PointXYMax = 4000;
        private const double PointRMin = 0;
        private const double PointRMax = 4000;
        private const double PointThMin = 40;
        private const double PointThMax = 320;

        private static readonly decimal AgvSizeMin = (decimal)100.0;
        private static readonly decimal AgvSizeMax = (decimal)8000.0;
        private static readonly decimal AgvPosMin = (decimal)0.0;
        private static readonly decimal AgvPosMax = (decimal)8000.0;
        private const double MountAngleMin = -180;
        private const double MountAngleMax = 180;
        /// <summary>
        /// Zone set and area are kept so DummyResponse can address the same slot in the simulated
        /// device.
        /// </summary>
        private readonly short zoneSetNo;
        private readonly short areaNo;


        /// <summary>
        /// The read path fills this default array in place, while the write constructor and
        /// DummyResponse replace it with their own array.
        /// </summary>
        public decimal[] AgvSize { get; private set; } = new decimal[4];

        public ComDataPoints(short zoneSetNo, short areaNo)
        {
            this.zoneSetNo = zoneSetNo;
            this.areaNo = areaNo;
            this.CodeType = CommandCodeTypes.RD;
            // 4400 is 0x1130, the read counterpart of the 0x2130 write base. Each zone set takes
            // three consecutive words, so areaNo 0 to 2 stays inside its zone set; zoneSetNo 2,
            // areaNo 1 gives 4400 + 6 + 1 = 4407.
            this.FirstWordNo = (short)(4400 + zoneSetNo * 3 + areaNo);
            // The 200 parameter bytes run from offset 8 to 207. Points start at 26, so 45 of them
            // fit (26 + 45 × 4 = 206) before the reply CRC at 208.
            this.ReceiveParameterSize = 200;
        }
        public ComDataPoints(short zoneSetNo, short areaNo, AreaSettingModes mode, List<PXPoint> value, List<PXPoint> circleData, decimal[] agvSize, bool isEnable, bool isAgvEnable, bool isUpsideDown, double mountAngle)
        {
            this.zoneSetNo = zoneSetNo;
            this.areaNo = areaNo;
            this.AreaSettingMode = mode;
            this.IsAreaEnabled = isEnable;
            this.IsAgvEnabled = isAgvEnable;
            this.IsUpsideDown = isUpsideDown;
            this.DataPoints = value;
            this.CircleData = circleData;
            this.AgvSize = agvSize;
            this.MountAngle = mountAngle;


            this.CodeType = CommandCodeTypes.WD;
            // Same addressing as the read constructor on the write base: zoneSetNo 1, areaNo 2
            // gives 0x2130 + 3 + 2 = 0x2135.
            this.FirstWordNo = (short)(0x2130 + zoneSetNo * 3 + areaNo);
            // CreateCommandBuffer will allocate 8 + 200 + 2 = 210 bytes, with the CRC at offsets
            // 208 and 209.
            this.ParameterSize = 200;
        }

        public bool IsUpsideDown { get; private set; }
        public bool IsAgvEnabled { get; private set; }
        public bool IsAreaEnabled { get; private set; }
        public AreaSettingModes AreaSettingMode { get; private set; }

        /// <summary>
        /// Only SetData sets this, from bit 0 of the flag byte. An object built by the write
        /// constructor keeps it false, so GetData then always writes bit 0 as 1.
        /// </summary>
        public bool IsInital { get; private set; }

        public List<PXPoint> DataPoints { get; private set; }
        public List<PXPoint> CircleData { get; private set; }

        public double MountAngle { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (this.CodeType == CommandCodeTypes.RD)
            {
                // Reads bytes 8 and 9 as one value. On a little-endian host every mask below tests
                // bits of byte 8 only, so byte 9, which also begins the first AgvSize word, does
                // not change the flags.
                char Area = BitConverter.ToChar(data, 8);
                // A clear bit 0 means the area has no settings yet, and SetData returns before
                // filling anything else. After a fresh read DataPoints and CircleData then stay
                // null, so callers must check IsInital first.
                IsInital = !Convert.ToBoolean(Area & 0x01);
                if (IsInital)
                {
                    return true;
                }
                IsAreaEnabled = Convert.ToBoolean(Area & 0x02);
                // Only bit 2 feeds the mode, so the result can only be enum value 0 or 1.
                AreaSettingMode = (AreaSettingModes)Enum.ToObject(typeof(AreaSettingModes), (Area & 0x4) >> 2);
                IsAgvEnabled = Convert.ToBoolean(Area & 0x08);
                IsUpsideDown = Convert.ToBoolean(Area & 0x10);
                for (int i = 0; i < 4; i++)
                {
                    AgvSize[i] = BitConverter.ToInt16(data, OffsetAgv + i * 2);
                }

                // The mount angle sits right after the four sizes, at byte 17, in tenths of a
                // degree: a raw -900 becomes -90.0.
                MountAngle = BitConverter.ToInt16(data, OffsetAgv + 8);
                MountAngle /= 10;

                // Both circle entries take the same radius from bytes 19–20 and differ only in
                // their angle, read in tenths from bytes 21–22 and 23–24. Each carries the mount
                // angle as Th0.
                CircleData = new List<PXPoint>() { new PXPoint(0, 0, 0, 0), new PXPoint(0, 0, 1, 0) };
                CircleData[0].R = BitConverter.ToInt16(data, OffsetCircle);
                CircleData[0].Th = BitConverter.ToInt16(data, OffsetCircle + 2) / 10.0;
                CircleData[0].Th0 = MountAngle;
                CircleData[1].R = BitConverter.ToInt16(data, OffsetCircle);
                CircleData[1].Th = BitConverter.ToInt16(data, OffsetCircle + 4) / 10.0;
                CircleData[1].Th0 = MountAngle;

                // The count is a single byte. Each point is then read from its own 4-byte slot as
                // a radius word followed by an angle word.
                int pointCount = data[OffsetPointCount];
                DataPoints = new List<PXPoint>();
                for (int i = 0; i < pointCount; i++)
                {
                    // Example: point 2 reads bytes 34–37. A radius word of 1200 and an angle word
                    // of 1234 give R 1200 and Th 123.4, stored with index 2 and the mount angle.
                    DataPoints.Add(new PXPoint(0, 0, i, MountAngle) { R = (BitConverter.ToInt16(data, OffsetPoints + i * 4)), Th = (BitConverter.ToInt16(data, OffsetPoints + i * 4 + 2) / 10.0) });
                }
            }

            // True is returned for reads and writes alike; the body of a write reply is not
            // inspected.
            return true;
        }
        public override byte[] GetData()
        {
            // For a read, ParameterSize stays 0, so the buffer holds only the header and the CRC.
            var buffer = CreateCommandBuffer();
            if (this.CodeType == CommandCodeTypes.WD)
            {
                // Packs the flags as bit 0 not-initial, bit 1 area enabled, bit 2 mode, bit 3
                // AgvSize enabled and bit 4 upside down, mirroring the masks in SetData. Example:
                // enabled, mode 1, AgvSize off and not upside down gives 0x07.
                buffer[8] = (byte)((Convert.ToInt32(!IsInital) & 0x01) | (Convert.ToInt32(IsAreaEnabled) & 0x01) << 1 | ((byte)AreaSettingMode & 0x01) << 2 | (Convert.ToInt32(IsAgvEnabled) & 0x01) << 3 | (Convert.ToInt32(IsUpsideDown) & 0x01) << 4);

                for (int i = 0; i < 4; i++)
                {
                    // The decimal-to-short cast drops the fraction, so 1500.7 is sent as 1500, in
                    // the byte order BitConverter returns for the host.
                    buffer[9 + i * 2] = BitConverter.GetBytes((short)(AgvSize[i]))[0];
                    buffer[9 + i * 2 + 1] = BitConverter.GetBytes((short)(AgvSize[i]))[1];
                }

                // MountAngle is scaled to tenths before truncation: 45.25 becomes 452 in bytes
                // 17–18.
                buffer[17] = BitConverter.GetBytes((short)(MountAngle * 10))[0];
                buffer[18] = BitConverter.GetBytes((short)(MountAngle * 10))[1];
                // The circle is encoded only when exactly two entries exist; otherwise bytes 19–24
                // keep the zeros of the new buffer. Only the first entry's radius is sent,
                // matching SetData, which copies one radius into both entries.
                if (CircleData.Count() == 2)
                {
                    buffer[OffsetCircle] = BitConverter.GetBytes((short)CircleData[0].R)[0];
                    buffer[OffsetCircle + 1] = BitConverter.GetBytes((short)CircleData[0].R)[1];

                    buffer[OffsetCircle + 2] = BitConverter.GetBytes((short)(CircleData[0].Th * 10))[0];
                    buffer[OffsetCircle + 3] = BitConverter.GetBytes((short)(CircleData[0].Th * 10))[1];

                    buffer[OffsetCircle + 4] = BitConverter.GetBytes((short)(CircleData[1].Th * 10))[0];
                    buffer[OffsetCircle + 5] = BitConverter.GetBytes((short)(CircleData[1].Th * 10))[1];
                }

                // The count goes into the single byte at offset 25, the byte SetData reads to size
                // its point loop.
                buffer[OffsetPointCount] = (byte)DataPoints.Count();

                for (int i = 0; i < DataPoints.Count(); i++)
                {
                    // Point i fills 4 bytes from offset 26 + i × 4: the radius truncated to short,
                    // then the angle in tenths, so Th 123.45 gives 1234.
                    buffer[OffsetPoints + i * 4] = BitConverter.GetBytes((short)DataPoints[i].R)[0];
                    buffer[OffsetPoints + i * 4 + 1] = BitConverter.GetBytes((short)DataPoints[i].R)[1];

                    buffer[OffsetPoints + i * 4 + 2] = BitConverter.GetBytes((short)(DataPoints[i].Th * 10))[0];
                    buffer[OffsetPoints + i * 4 + 3] = BitConverter.GetBytes((short)(DataPoints[i].Th * 10))[1];
                }
            }

            // The CRC covers every byte except the last two. It lands at 8 + ParameterSize, which
            // equals buffer.Length − 2 because CreateCommandBuffer sized the buffer as 8 +
            // ParameterSize + 2.
            var crc = CRCHelper.GetCRC(buffer, 0, buffer.Length - 2, 0xffff);
            buffer[8 + ParameterSize] = crc[0];
            buffer[8 + ParameterSize + 1] = crc[1];

            return buffer;
        }
        /// <summary>
        /// A read copies the stored settings for this serial, zone set and area into the
        /// properties, and a write pushes the properties into that store. IsInital is never changed
        /// here, so a simulated read never reports an area without settings.
        /// </summary>
        public override void DummyResponse(string serialNo)
        {
            if (this.CodeType == CommandCodeTypes.RD)
            {
                AreaSettingMode = (AreaSettingModes)ComObject.Instance.GetPXAreaSettingMode(serialNo, zoneSetNo, areaNo);
                IsAreaEnabled = ComObject.Instance.GetPXIsAreaEnabled(serialNo, zoneSetNo, areaNo);
                IsAgvEnabled = ComObject.Instance.GetPXIsAgvEnabled(serialNo, zoneSetNo, areaNo);
                IsUpsideDown = ComObject.Instance.GetPXIsUpsideDown(serialNo, zoneSetNo, areaNo);
                // Stored points arrive as X/Y pairs. Each is wrapped with its list position as
                // index and 0 in the slot where SetData passes MountAngle.
                DataPoints = (ComObject.Instance.GetPXDataPoints(serialNo, zoneSetNo, areaNo)).Select(((point, index) => new PXPoint(point.X, point.Y, index, 0))).ToList();
                var circlePoints = ComObject.Instance.GetPXCirclePoints(serialNo, zoneSetNo, areaNo);
                // The stored circle list holds the two angles at [0] and [1] and the shared radius
                // at [2], the same order the write branch builds.
                CircleData = new List<PXPoint>() { new PXPoint(0, 0, 0, circlePoints[2], circlePoints[0], 0), new PXPoint(0, 0, 1, circlePoints[2], circlePoints[1], 0) };
                AgvSize = ComObject.Instance.GetPXAgvSize(serialNo, zoneSetNo, areaNo);

                MountAngle = ComObject.Instance.GetPXMountAngle(serialNo, zoneSetNo, areaNo);
            }
            else if (this.CodeType == CommandCodeTypes.WD)
            {
                ComObject.Instance.SetPXAreaSettingMode(serialNo, zoneSetNo, areaNo, (byte)AreaSettingMode);
                ComObject.Instance.SetPXIsAreaEnabled(serialNo, zoneSetNo, areaNo, IsAreaEnabled);
                ComObject.Instance.SetPXIsAgvEnabled(serialNo, zoneSetNo, areaNo, IsAgvEnabled);
                ComObject.Instance.SetPXIsUpsideDown(serialNo, zoneSetNo, areaNo, IsUpsideDown);
                ComObject.Instance.SetPXDataPoints(serialNo, zoneSetNo, areaNo, DataPoints.ConvertAll(p => p.ToPoint()));
                // The order angle, angle, radius must match the indexes the read branch uses.
                var circlePoints = new List<double>() { CircleData[0].Th, CircleData[1].Th, CircleData[0].R };
                ComObject.Instance.SetPXCirclePoints(serialNo, zoneSetNo, areaNo, circlePoints);
                ComObject.Instance.SetPXAgvSize(serialNo, zoneSetNo, areaNo, AgvSize);
                ComObject.Instance.SetPXMountAngle(serialNo, zoneSetNo, areaNo, MountAngle);
            }
        }
    }
}
