/*
 * Stands for a search reply from a given source device. It is addressed to DeviceId.MaxValue, with
 * default security and no encryption, and it keeps the device and the raw reply bytes. Its command
 * code, request building and response parsing all throw NotSupportedException.
 */
namespace Solriro.Drivers.Solriro
{
    using System;
    using global::Solriro.Models;
    using global::Solriro.Types;

    internal class SolriroSearchResponceCommand : ConetCommandBase
    {
        private Device srcDev;
        private byte[] responce;

        /// <summary>
        /// The base class receives the source device's id, so source must be non-null.
        /// </summary>
        public SolriroSearchResponceCommand(Device source, byte[] responce)
            : base(DeviceId.MaxValue, source.DeviceId, default(SolriroSecurityArea.TSendParameters), null)
        {
            this.srcDev = source;
            this.responce = responce;
        }

        public override ConetEnums.ConetCommandCode GetCommandCode()
        {
            throw new NotSupportedException();
        }

        protected override byte[] GetRequestDataBytes()
        {
            throw new NotSupportedException();
        }

        protected override void SetResponseDataBytes(byte[] dataBytes)
        {
            throw new NotSupportedException();
        }
    }
}
