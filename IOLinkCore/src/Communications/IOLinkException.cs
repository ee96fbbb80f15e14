using IOLinkCore.Communications.Responses;
using System;

namespace IOLinkCore.Communications
{
    /// <summary>
    /// IO-Link専用のException
    /// </summary>
    public class IOLinkException : Exception
    {
        /// <summary>
        /// エラーコード
        /// </summary>
        public byte ErrorCode { get; }

        /// <summary>
        /// 予備
        /// </summary>
        public byte AdditionalCode { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したエラーメッセージ</param>
        /// <param name="message">エラーメッセージ</param>
        internal IOLinkException(ErrorBody body, string message = null) : base(message)
        {
            // Copies both codes so callers can inspect them without access to the internal
            // ErrorBody type.
            this.ErrorCode = body.ErrorCode;
            this.AdditionalCode = body.AdditionalCode;
        }
    }
}
