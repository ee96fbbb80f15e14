// Stand-in for an IO-Link Ethernet gateway (the device), which is not at hand: a plain UDP peer
// on loopback that speaks the IOLinkCore frame (length LE, type 0x02, command, port, body),
// keeps per-port state (config, ISDU parameters, process data) and answers each request from it.
// After the first ISDU write it sends one device event (0xFF91, data storage upload request).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IOLinkGateway
{
    internal class Program
    {
        private class Port
        {
            /// <summary>GetPortConfig body: [0] result, [1..31] config.</summary>
            public byte[] Config = new byte[32];
            public Dictionary<int, byte[]> Parameters = new Dictionary<int, byte[]>();
            public byte[] PDOut = new byte[0];
            public byte PDOutValid = 1;
            public ushort Counter;
        }

        private const ushort VendorId = 310;
        private static readonly List<Port> ports = new List<Port>();
        private static bool eventSent;

        private static void Main(string[] args)
        {
            // Arguments: [udp port (1999)] [port count (4)]
            int udpPort = args.Length > 0 ? int.Parse(args[0]) : 1999;
            int portCount = args.Length > 1 ? int.Parse(args[1]) : 4;
            for (int i = 0; i < portCount; i++)
            {
                var port = new Port();
                uint deviceId = (uint)(0x100 + i);
                port.Config[2] = 12;     // TargetMode IOLINK_OPERATE
                port.Config[3] = 0x11;   // CRID V1.1
                port.Config[9] = VendorId >> 8;
                port.Config[10] = VendorId & 0xFF;
                port.Config[11] = (byte)(deviceId >> 16);
                port.Config[12] = (byte)(deviceId >> 8);
                port.Config[13] = (byte)deviceId;
                Encoding.ASCII.GetBytes("SN" + (1000 + i)).CopyTo(port.Config, 14);
                port.Config[30] = 2;     // InputLength
                port.Config[31] = 1;     // OutputLength
                port.Parameters[Key(0x10, 0)] = Encoding.ASCII.GetBytes("Stand-in vendor");
                port.Parameters[Key(0x12, 0)] = Encoding.ASCII.GetBytes("Stand-in device");
                ports.Add(port);
            }

            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort)))
            {
                Console.WriteLine("IO-Link gateway stand-in on 127.0.0.1:{0}, {1} ports", udpPort, portCount);
                while (true)
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] frame;
                    try
                    {
                        frame = udp.Receive(ref remote);
                    }
                    catch (SocketException)
                    {
                        continue;
                    }
                    if (frame.Length < 5 || BitConverter.ToUInt16(frame, 0) > frame.Length)
                    {
                        continue;
                    }
                    byte command = frame[3];
                    byte portNum = frame[4];
                    var body = new byte[BitConverter.ToUInt16(frame, 0) - 5];
                    Buffer.BlockCopy(frame, 5, body, 0, body.Length);
                    Console.WriteLine("<- cmd 0x{0:X2} port {1} body {2}", command, portNum, BitConverter.ToString(body));
                    foreach (var reply in Answer(command, portNum, body))
                    {
                        udp.Send(reply, reply.Length, remote);
                    }
                }
            }
        }

        private static int Key(int index, int subindex)
        {
            return (index << 8) | subindex;
        }

        private static byte[] Frame(byte command, byte port, params byte[] body)
        {
            var frame = new byte[5 + body.Length];
            BitConverter.GetBytes((ushort)frame.Length).CopyTo(frame, 0);
            frame[2] = 0x02;
            frame[3] = command;
            frame[4] = port;
            body.CopyTo(frame, 5);
            return frame;
        }

        private static IEnumerable<byte[]> Answer(byte command, byte portNum, byte[] body)
        {
            switch (command)
            {
                case 0x96: // discovery: flags, MAC, port, tag, mode, counts, on/off, depth, device id
                    var discovery = new byte[263];
                    new byte[] { 0x02, 0x00, 0x00, 0x5E, 0x00, 0x53, 0x01 }.CopyTo(discovery, 0);
                    discovery[262] = 0x01;   // device id 0x0001
                    yield return Frame(command, 0, discovery);
                    yield break;
                case 0x99: // connect
                case 0x67: // master info
                    yield return Frame(command, 0);
                    yield break;
            }
            if (portNum >= ports.Count)
            {
                yield break;
            }
            var port = ports[portNum];
            byte mode = port.Config[2];
            switch (command)
            {
                case 0x0E: // GETMODE: result, mode, cycle, comm mode, sensor state, vendor, device
                    bool ioLink = mode == 12 || mode == 1;
                    yield return Frame(command, portNum, 0, mode, 0x20, (byte)(ioLink ? 1 : 0),
                        (byte)(mode == 12 ? 0xFF : mode == 1 ? 0x80 : 0x00),
                        port.Config[9], port.Config[10], port.Config[11], port.Config[12], port.Config[13]);
                    break;
                case 0x10: // GETPORTCONFIG
                    yield return Frame(command, portNum, port.Config);
                    break;
                case 0x0F: // SETPORTCONFIG: body = config [1..31]
                    if (body.Length < 31)
                    {
                        yield return Frame(command, portNum, 1);
                        break;
                    }
                    Buffer.BlockCopy(body, 0, port.Config, 1, 31);
                    yield return Frame(command, portNum, 0);
                    break;
                case 0x02: // ALREADREQ: index (BE), subindex
                    byte[] value;
                    if (port.Parameters.TryGetValue(Key((body[0] << 8) | body[1], body[2]), out value))
                    {
                        var read = new byte[value.Length + 1];
                        read[0] = (byte)value.Length;
                        value.CopyTo(read, 1);
                        yield return Frame(0x09, portNum, read);
                    }
                    else
                    {
                        yield return Frame(0x06, portNum, 0x80, 0x11); // index not available
                    }
                    break;
                // Any index and subindex is stored as written here, even 0x10 and 0x12, which
                // IO-Link defines as read-only vendor and product names that a device would refuse
                // to overwrite; a later read of them returns the new bytes.
                case 0x03: // ALWRITEREQ: index (BE), subindex, length, data
                    var data = new byte[body[3]];
                    Buffer.BlockCopy(body, 4, data, 0, data.Length);
                    port.Parameters[Key((body[0] << 8) | body[1], body[2])] = data;
                    yield return Frame(0x08, portNum);
                    if (!eventSent)
                    {
                        eventSent = true;
                        // instance APPLICATION, mode SINGLESHOT, type MESSAGE, PD valid, remote, code BE
                        yield return Frame(0x04, portNum, 4, 0x40, 0x10, 0, 0, 0xFF, 0x91);
                    }
                    break;
                // The input bytes here are a count of reads taken on this port, not values from a
                // device on the port as a real gateway returns; the count goes up even outside
                // IO-Link operate.
                case 0x0A: // READPROCESSDATA: a counter in the first two bytes, valid only in IO-Link operate
                    var pdIn = new byte[port.Config[30] + 1];
                    port.Counter++;
                    if (pdIn.Length > 1) pdIn[0] = (byte)(port.Counter >> 8);
                    if (pdIn.Length > 2) pdIn[1] = (byte)port.Counter;
                    pdIn[pdIn.Length - 1] = (byte)(mode == 12 ? 0 : 1);
                    yield return Frame(command, portNum, pdIn);
                    break;
                case 0x0B: // WRITEPROCESSDATA: data, valid flag
                    port.PDOut = new byte[body.Length - 1];
                    Buffer.BlockCopy(body, 0, port.PDOut, 0, port.PDOut.Length);
                    port.PDOutValid = body[body.Length - 1];
                    yield return Frame(command, portNum);
                    break;
                case 0x0D: // READPROCESSDATAOUTPUTS
                    var pdOut = new byte[port.PDOut.Length + 1];
                    port.PDOut.CopyTo(pdOut, 0);
                    pdOut[pdOut.Length - 1] = port.PDOutValid;
                    yield return Frame(command, portNum, pdOut);
                    break;
                case 0x15: // DS_COMMAND
                    yield return Frame(command, portNum, 0);
                    break;
            }
        }
    }
}
