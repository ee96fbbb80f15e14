using System;

using Solriro.Drivers;

namespace BelriNor.Drivers.PX.Commnad
{
    /// <summary>
    /// Base for every command. A frame is an eight-byte header, then ParameterSize bytes of
    /// payload, then a two-byte CRC.
    /// </summary>
    public class CommandBase
    {
        /// <summary>
        /// Header Size
        /// </summary>
        public const int HeaderSize = 8;
        /// <summary>
        /// Start Code Index
        /// </summary>
        public const int StartCodeIndex = 0;
        /// <summary>
        /// Start Code Size
        /// </summary>
        public const int StartCodeSize = 2;
        /// <summary>
        /// Data Length Index
        /// </summary>
        public const int DataLengthIndex = 2;
        /// <summary>
        /// Data Length Size
        /// </summary>
        public const int DataLengthSize = 2;
        /// <summary>
        /// Comand Code Index
        /// </summary>
        public const int CommandCodeIndex = 4;
        /// <summary>
        /// Command Code Size
        /// </summary>
        public const int CommandCodeSize = 2;
        /// <summary>
        /// Response Result Index
        /// </summary>
        public const int ResponseResultIndex = 6;
        /// <summary>
        /// Response Result Size
        /// </summary>
        public const int ResponseResultSize = 2;
        /// <summary>
        /// Parameter Index
        /// </summary>
        public const int ParameterIndex = 8;
        /// <summary>
        /// CRC Size
        /// </summary>
        public const int CRCSize = 2;

        /// <summary>
        /// Start Code 1
        /// </summary>
        public const byte StartCode1 = 0xaa;
        /// <summary>
        /// Start Code 2
        /// </summary>
        public const byte StartCode2 = 0xaa;

        /// <summary>
        /// Starts as Exception, so a command that never gets a result reports failure.
        /// </summary>
        public CommandResultTypes Result { get; set; } = CommandResultTypes.Exception;

        public uint CdcTimeout { get; set; } = 3000;

        public CommandBase()
        {

        }
        /// <summary>
        /// Command Code Type (RD/WD)
        /// </summary>
        public CommandCodeTypes CodeType { get; set; }

        /// <summary>
        /// The byte array of FirstWordNo
        /// </summary>
        public byte[] FirstWordNoBytes { get { return BitConverter.GetBytes(FirstWordNo); } }

        /// <summary>
        /// Error code if an error happens
        /// </summary>
        public byte ErrorCode { get; set; }

        /// <summary>
        /// Response size
        /// </summary>
        public int ResponseSize { get { return HeaderSize + ReceiveParameterSize + CRCSize; } }

        /// <summary>
        /// Subclasses set this when the reply length is not fixed by ReceiveParameterSize.
        /// </summary>
        public bool IsVariableReceiveParameterSize { get; protected set; }
        /// <summary>
        /// Size of command receiving parameters
        /// </summary>
        public int ReceiveParameterSize { get; set; }
        /// <summary>
        /// Size of command parameters
        /// </summary>
        protected int ParameterSize { get; set; }

        /// <summary>
        /// First word number
        /// </summary>
        protected short FirstWordNo { get; set; }

        /// <summary>
        /// Get command data
        /// </summary>
        /// <returns>Command data</returns>
        public virtual byte[] GetData()
        {
            return null;
        }
        /// <summary>
        /// Set response data
        /// </summary>
        /// <param name="data">Response data</param>
        /// <returns>True if response data set correctly</returns>
        public virtual bool SetData(byte[] data)
        {
            return true;
        }
        public virtual void DummyResponse()
        {

        }
        /// <summary>
        /// Subclasses that ignore the serial number can override only the parameterless form; this
        /// overload forwards to it.
        /// </summary>
        public virtual void DummyResponse(string serialNo)
        {
            this.DummyResponse();
        }

        public bool DummyConnection(string serialNo)
        {
            return (ComObject.Instance.GetPXConnection(serialNo));
        }
        /// <summary>
        /// Create command data buffer
        /// </summary>
        /// <returns>Created command buffer</returns>
        protected byte[] CreateCommandBuffer()
        {
            //Fixed size header and CRC + variables parameters
            byte[] buffer = new byte[HeaderSize + ParameterSize + 2];
            //Start code
            buffer[0] = CommandBase.StartCode1;
            // Every frame begins with two 0xAA start bytes.
            buffer[1] = CommandBase.StartCode2;
            //Data length
            buffer[2] = BitConverter.GetBytes((Int16)(6 + ParameterSize + 2))[0];
            // The length counts the six bytes after the length field plus payload and CRC; a
            // two-byte payload gives 6 + 2 + 2 = 10.
            buffer[3] = BitConverter.GetBytes((Int16)(6 + ParameterSize + 2))[1];
            //Command code
            buffer[4] = FirstWordNoBytes[0];
            // The command code is the register word number in little-endian order; read and write
            // are told apart by different word ranges.
            buffer[5] = FirstWordNoBytes[1];
            buffer[6] = 0x00;
            // Response-result bytes are always zero in a request.
            buffer[7] = 0x00;

            return buffer;
        }
        private byte[] CreateCRC(byte[] comData)
        {
            return new byte[2];
        }

        #region Module enums
        /// <summary>
        /// Command code type (RD/WD)
        /// </summary>
        public enum CommandCodeTypes
        {
            RD,
            WD,
        }
        /// <summary>
        /// Command response result
        /// </summary>
        public enum CommandResultTypes
        {
            OkResponse,
            StartCodeError,
            DataLengthError,
            CommandCodeError,
            ErrorResponse,
            CommandNotPossible,
            UnknownResponseCode,
            CRCError,
            Timeout,
            Exception,
        }
        #endregion
    }
}
