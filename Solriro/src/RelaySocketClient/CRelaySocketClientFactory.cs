namespace RelaySocketClient
{
    /// <summary>A Factory Class to create a instance of CRelaySocketClient.</summary>
    public class CRelaySocketClientFactory
    {
        /// <summary>Gets an instance of CRelaySocketClientFactory.</summary>
        /// <returns>An instance of CRelaySocketClientFactory</returns>
        public static CRelaySocketClientFactory GetInstance()
        {
            // A new factory is created on each call; no instance is shared.
            return new CRelaySocketClientFactory();
        }

        /// <summary>Gets an instance of CRelaySocketClient.</summary>
        /// <returns>An instance implimented IRelaySocketClient</returns>
        public IRelaySocketClient GetRelaySocketClient()
        {
            // Each call returns an independent client with its own session and timers.
            return new CRelaySocketClient();
        }
    }
}
