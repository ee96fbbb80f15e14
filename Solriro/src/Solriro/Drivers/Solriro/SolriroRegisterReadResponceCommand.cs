/*
 * Wraps a source device and a raw response byte array in a command object. Its destination is
 * DeviceId.MaxValue and its security parameters are a default struct. Only the constructor does
 * work; the command code, request serialization and response parsing all throw
 * InvalidOperationException.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using Solriro.Models;
using Solriro.Drivers.Solriro;
using Solriro.Types;
using System;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// ネットワークカード コマンド：レジスタ読み出し応答
    /// </summary>
    internal class SolriroRegisterReadResponceCommand : ConetCommandBase
    {
        private Device srcDev;
        private byte[] responce;

        /// <summary>
        /// sourceDev must not be null, because its DeviceId is read for the base call before the
        /// body runs.
        /// </summary>
        public SolriroRegisterReadResponceCommand(Device sourceDev,byte[] responce)
            : base(DeviceId.MaxValue, sourceDev.DeviceId, new SolriroSecurityArea.TSendParameters(), null)
        {
            this.srcDev = sourceDev;
            this.responce = responce;
        }

        public override ConetEnums.ConetCommandCode GetCommandCode()
        {
            throw new InvalidOperationException();
        }

        protected override byte[] GetRequestDataBytes()
        {
            throw new InvalidOperationException();
        }

        protected override void SetResponseDataBytes(byte[] dataBytes)
        {
            throw new InvalidOperationException();
        }
    }
}
