/*
 * Builds a simple-link request, sent to DeviceId.MaxValue, naming the devices chosen for linking.
 * The data section is the response filter, then a timeout byte, then an entry for each selected
 * device. Response parsing throws InvalidOperationException.
 */
namespace Solriro.Drivers.Solriro
{
    using System;
    using System.Collections.Generic;
    using global::Solriro.Models;
    using global::Solriro.Types;
    using AldaTia.CustomControls;

    internal class SolriroSimpleLinkCommand : ConetCommandBase
    {
        private byte[] respFilter;
        private List<DeviceId> linkSelectedDevices = null;
        private int timeout;

        /// <summary>
        /// linkDev must be non-null, because GetRequestDataBytes walks it with foreach.
        /// </summary>
        internal SolriroSimpleLinkCommand(DeviceId srcId, byte[] responceFilter, int timeout, List<DeviceId> linkDev, SolriroSecurityArea.TSendParameters security)
            : base(DeviceId.MaxValue, srcId, security, null)
        {
            this.respFilter = responceFilter;
            this.timeout = timeout;
            this.linkSelectedDevices = linkDev;
        }

        internal DeviceId DeviceId { get; private set; }

        internal byte[] ResponceFilter { get; private set; }

        internal ConetEnums.LinkModes LinkMode { get; private set; }

        internal byte Reserved { get; private set; }

        public override ConetEnums.ConetCommandCode GetCommandCode()
        {
            return ConetEnums.ConetCommandCode.SimpleLink;
        }

        protected override byte[] GetRequestDataBytes()
        {
            using (var stream = new CustomMemoryStream(true))
            {
                stream.Write(this.respFilter);
                // The timeout is sent divided by 100 with integer division, so 3000 becomes 30 and
                // 3050 also becomes 30. The result must fit in 0–255, because the cast keeps only
                // the low 8 bits.
                stream.Write((byte)(this.timeout / 100));

                foreach (var dev in this.linkSelectedDevices)
                {
                    // Each entry holds the device code, then the DeviceMap link type, then a
                    // literal 0.
                    stream.Write(dev.DeviceCode);
                    stream.Write((byte)ConetEnums.LinkTypes.DeviceMap);
                    stream.Write(0);
                }

                return stream.ToArray();
            }
        }

        protected override void SetResponseDataBytes(byte[] dataBytes)
        {
            throw new InvalidOperationException();
        }
    }
}
