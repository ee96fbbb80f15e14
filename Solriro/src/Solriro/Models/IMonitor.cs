/*
 * Declares tree and IO indicator reads, plus a logging read whose status tells whether logging
 * continues, stopped, hit its data limit or failed.
 */
namespace Solriro.Models {
    public interface IMonitor {
        bool ReadTreeValue();
        bool ReadIoIndicator();

        LoggingStatus ReadLoggingValue();
        void ClearLoggingValue();
    }

    public enum LoggingStatus {
        Continue = 0,
        Stop = 1,
        DataMax = 2,
        Error = 3
    }
}
