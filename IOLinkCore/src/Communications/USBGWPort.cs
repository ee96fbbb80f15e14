/*
 * Binds a port to its USBGWMaster and sends each request frame by writing all of its bytes to that
 * master's serial port.
 */
using IOLinkCore.Communications.Requests;
using IOLinkCore.Communications.Responses;
using System.IO.Ports;

namespace IOLinkCore.Communications
{
    public class USBGWPort : GWPortBase
    {
        private USBGWMaster Parent { get; }

        internal USBGWPort(USBGWMaster parent, byte num) : base(parent, num)
        {
            this.Parent = parent;
        }

        protected override void Request(byte[] data)
        {
            this.Parent.Serial.Write(data, 0, data.Length);
        }
    }
}
