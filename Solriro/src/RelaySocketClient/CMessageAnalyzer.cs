/*
 * Parses a byte stream one byte at a time into CRelaySocketCommand frames. Each frame is a 1-byte
 * type, a 2-byte big-endian total length, a 2-byte id, a 1-byte device length, a device id of
 * device-length minus one bytes, and then user data. The parser state lives in fields, so a frame
 * split across several Analyze calls resumes where the previous call stopped. A completed frame is
 * returned as soon as its last byte is read. A header that fails validation resets the state and
 * skips the rest of the current stream.
 */
using System;
using System.Text;
using System.IO;
using System.Net;

namespace RelaySocketClient
{
    internal class CMessageAnalyzer : IDisposable
    {
        private Byte? type   = null;
        private Byte[] length = null;
        private Byte[] id     = null;
        private Byte? device_length = null;
        private Byte[] deviceId     = null;
        private Byte[] userData     = null;
        private int deviceCount = 0;
        private int count = 0;
        /// <summary>
        /// Starts at int.MaxValue so the completion check cannot fire until the real length has
        /// been decoded.
        /// </summary>
        private int msgLength = int.MaxValue;
        /// <summary>
        /// Holds partial field bytes between calls: the first byte of a 2-byte field, or the bytes
        /// of the device id or user data collected so far.
        /// </summary>
        private MemoryStream tmp = null;

        public CRelaySocketCommand Analyze(MemoryStream stream)
        {
            // Created lazily on the first call so that pending bytes survive across calls.
            if (tmp == null) tmp = new MemoryStream();
            while (stream.Position < stream.Length)
            {
                Byte b = (byte)stream.ReadByte();
                if (!type.HasValue) { // type size is 1-byte
                    type = b;
                }
                else if (length == null) { // length size is 2-byte
                    // An empty tmp means this is the first of the two length bytes, so it is only
                    // buffered until the second byte arrives.
                    if (tmp.Length == 0) {
                        tmp.WriteByte(b);
                    } else {
                        length = new Byte[2];
                        tmp.Position = 0;
                        length[0] = (byte)tmp.ReadByte();
                        length[1] = b;
                        tmp.Dispose(); tmp = new MemoryStream();

                        // Converts the big-endian length to host order, and the cast to UInt16
                        // keeps values above 32767 positive. For example, bytes 0x00 0x0A give 10.
                        // The length counts every byte of the frame, including the type and the
                        // length bytes themselves.
                        msgLength = (UInt16)System.Net.IPAddress.NetworkToHostOrder((short)BitConverter.ToInt16(length, 0));
                        // type + length + id + device_length + 1-byte deviceId at minimum
                        if (msgLength < 1 + 2 + 2 + 1 + 1) {
                            Discard(stream);
                            return null;
                        }
                    }
                    
                }
                else if (id == null) { // id size is 2-byte
                    if (tmp.Length == 0) {
                        tmp.WriteByte(b);
                    } else { 
                        id = new Byte[2];
                        tmp.Position = 0;
                        id[0] = (byte)tmp.ReadByte();
                        id[1] = b;
                        
                        tmp.Dispose(); tmp = new MemoryStream();
                    }
                }
                else if (!device_length.HasValue) { // deviceId_length size is 1-byte
                    device_length = b;
                    // Rejects an empty device id (device_length below 2) or a header plus device
                    // id longer than the frame. For example, with msgLength 10 and device_length
                    // 3, 6 + 2 = 8 fits.
                    if (device_length.Value < 2 || 1 + 2 + 2 + 1 + (device_length.Value - 1) > msgLength) {
                        Discard(stream);
                        return null;
                    }
                }
                else if (deviceId == null) { // deviceId size is variable
                    tmp.WriteByte(b); deviceCount++;
                    // Finishes once device_length minus one bytes have been collected.
                    if (deviceCount == device_length.Value - 1) {
                        deviceId = new Byte[deviceCount];
                        tmp.Position = 0;
                        tmp.Read(deviceId, 0, deviceCount);
                        tmp.Dispose(); tmp = new MemoryStream();
                    }
                }
                else { // userData size is variable
                    tmp.WriteByte(b);
                    // count has not yet been incremented for this byte, so msgLength - 1 marks the
                    // frame's final byte. For example, with msgLength 10 and a 2-byte device id,
                    // userData is 10 - 6 - 2 = 2 bytes.
                    if (count == msgLength - 1) {
                        userData = new Byte[msgLength - 1 - 2 - 2 - 1 - deviceCount];
                        tmp.Position = 0;
                        tmp.Read(userData, 0, userData.Length);
                        tmp.Dispose(); tmp = new MemoryStream();
                        
                    }
                }

                // length byte数をカウント
                count++;

                // messageが１つで完結する場合はこのif文内で処理が行われる
                if (count >= msgLength)
                {
                    // Returning here leaves stream.Position just after this frame, so any further
                    // bytes in the same stream are parsed only when Analyze is called again.
                    CRelaySocketCommand msg = new CRelaySocketCommand();
                    msg.Type = type.Value;
                    msg.Length = (UInt16)System.Net.IPAddress.NetworkToHostOrder((short)BitConverter.ToInt16(length,0));
                    msg.Id = id;
                    msg.DeviceLength = device_length.Value;
                    // The device id bytes are decoded as UTF-8 text.
                    msg.DeviceId = Encoding.UTF8.GetString(deviceId);
                    msg.UserData = userData;
                    
                    // messageを１つ解析する毎に初期化する
                    type = null;
                    length = null;
                    id = null;
                    device_length = null;
                    deviceId = null;
                    userData = null;
                    deviceCount = 0;

                    count = 0;
                    msgLength = int.MaxValue;

                    tmp.Dispose(); tmp = new MemoryStream();
                    return msg;
                }
            }
            // Reached when the stream runs out mid-frame; the partial state is kept for the next
            // call.
            return null;
        }


        /// <summary>
        /// Clears every field that Analyze fills in, then moves the stream to its end so the loop
        /// exits and the remaining bytes of this stream are dropped.
        /// </summary>
        private void Discard(MemoryStream stream)
        {
            type = null;
            length = null;
            id = null;
            device_length = null;
            deviceId = null;
            userData = null;
            deviceCount = 0;
            count = 0;
            msgLength = int.MaxValue;
            tmp.Dispose(); tmp = new MemoryStream();
            stream.Position = stream.Length;
        }

        public void Dispose()
        {
            if (tmp != null) tmp.Dispose();
        }
    }
}
