/*
 * Stands for a register-write reply from a given source device. It is addressed to
 * DeviceId.MaxValue, with default security and no encryption, and it keeps the device and the raw
 * reply bytes. Its command code, request building and response parsing all throw
 * NotSupportedException.
 */
namespace Solriro.Drivers.Solriro
{
    using System;
    using global::Solriro.Models;
    using global::Solriro.Types;

    internal class SolriroRegisterWriteResponceCommand : ConetCommandBase
    {
        private Device source;
        private byte[] responce;

        /// <summary>
        /// The base class receives the source device's own id. This constructor requires sourceDev
        /// to be non-null, because it reads sourceDev.DeviceId.
        /// </summary>
        public SolriroRegisterWriteResponceCommand(Device sourceDev, byte[] responce)
            : base(DeviceId.MaxValue, sourceDev.DeviceId, default(SolriroSecurityArea.TSendParameters), null)
        {
            this.source = sourceDev;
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
