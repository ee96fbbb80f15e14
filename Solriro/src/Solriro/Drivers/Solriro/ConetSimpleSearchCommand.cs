/*
 * Builds a simple-search request whose payload is a filter supplied by the caller, and decodes the
 * fixed ten-byte reply into status properties. One constructor prepares an outgoing request
 * addressed with DeviceId.MaxValue and the given source; the other hands received bytes and a
 * timestamp to the base class. The static ValidResponse tests a raw frame's four leading bytes.
 */
using System;
using AldaTia.CustomControls;
using Solriro.Types;
using Solriro.Models;

namespace Solriro.Drivers.Solriro
{
    internal class ConetSimpleSearchCommand : ConetCommandBase
    {
        /// <summary>
        /// Request payload returned as-is by GetRequestDataBytes; the response-side constructor
        /// never sets it, so it is null on such an instance.
        /// </summary>
        byte[] respFilter;

        public ConetSimpleSearchCommand(DeviceId srcId, byte[] responceFilter, SolriroSecurityArea.TSendParameters security)
            : base(DeviceId.MaxValue, srcId, security, null)
        {
            respFilter = responceFilter;
        }

        public ConetSimpleSearchCommand(byte[] responseData, DateTime timeStamp)
            : base(responseData, timeStamp)
        {
        }

        public byte ErrorNum { get; private set; }
        public byte WarningNum { get; private set; }
        public byte ErrorCounter { get; private set; }
        public byte WarningCounter { get; private set; }
        public byte PushCounter { get; private set; }
        public ConetEnums.OperationTypes Operation { get; private set; }
        public ConetEnums.ToolCtrlTypes ToolControl { get; private set; }
        public byte AuthenticationStatus { get; private set; }
        public ConetEnums.LinkModes LinkMode { get; private set; }
        public byte SimpleSearchCounter { get; private set; }

        public static bool ValidResponse(byte[] response)
        {
            // All four prefix bytes 0x88 0x30 0x03 0x10 must match; a null array or one shorter
            // than four bytes is rejected before any indexing.
            if (response != null && response.Length >= 4 && response[0] == 0x88 && response[1] == 0x30 && response[2] == 0x03 && response[3] == 0x10)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override ConetEnums.ConetCommandCode GetCommandCode()
        {
            return ConetEnums.ConetCommandCode.SimpleSearch;
        }


        // Reqest data
        protected override byte[] GetRequestDataBytes()
        {
            return respFilter;
        }

        // Response data
        protected override void SetResponseDataBytes(byte[] dataBytes)
        {
            using (CustomMemoryStream ms = new CustomMemoryStream(dataBytes, true))
            {
                // Fields are read strictly in wire order, so reordering these lines shifts every
                // later value.
                ErrorCounter = (byte)ms.ReadByte();
                WarningCounter = (byte)ms.ReadByte();
                PushCounter = (byte)ms.ReadByte();
                // The upper nibble is the error number and the lower nibble the warning number:
                // 0x32 gives ErrorNum 3 and WarningNum 2.
                byte nums = (byte)ms.ReadByte();
                ErrorNum = (byte)((nums & 0xF0) >> 4); ;
                WarningNum = (byte)(nums & 0x0F);
                Operation = (ConetEnums.OperationTypes)(byte)ms.ReadByte();
                ToolControl = (ConetEnums.ToolCtrlTypes)(byte)ms.ReadByte();
                AuthenticationStatus = (byte)ms.ReadByte();
                LinkMode = (ConetEnums.LinkModes)(byte)ms.ReadByte();
                // Read and discarded so that SimpleSearchCounter lands on the tenth byte.
                ms.ReadByte();   //--- IO MODE
                SimpleSearchCounter = (byte)ms.ReadByte();
            }

        }
    }
}
