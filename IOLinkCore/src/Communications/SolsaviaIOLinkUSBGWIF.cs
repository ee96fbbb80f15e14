/*
 * Carries a settable ReceiveTimeout that starts at DefaultReceiveTimeout (6000) and a FindMasters
 * method typed to return USBGWMaster instances.
 */
namespace IOLinkCore.Communications
{
    public class SolsaviaIOLinkUSBGWIF
    {
        internal const int DefaultReceiveTimeout = 6000;

        public SolsaviaIOLinkUSBGWIF()
        {
        }

        public USBGWMaster[] FindMasters()
        {
            return null;
        }

        public int ReceiveTimeout { get; set; } = DefaultReceiveTimeout;

    }
}
