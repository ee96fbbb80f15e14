/*
 * Exception type that carries only a message, passed on to the base Exception.
 */
using System;

namespace RelaySocketClient
{
    public class ExRelaySocketException : Exception
    {
        public ExRelaySocketException(string message) : base(message)
        {
        }
    }
}
