/*
 * Maintenance operations a device model exposes, each returning a bool for success, plus the IoT
 * flag levels they report.
 */
namespace Solriro.Models {
    public interface IMaintenance {
        bool WriteLabel(string label);
        bool ReadErrorAndAlarm();
        bool ReadInfo();
        bool ReadIoTFlg();

        bool ReadMaintenanceInfo();

        bool Initialize();

        bool Restart();
    }

    public enum IoTFlagTypes {
        Normal = 0,
        Notification = 1,
        Attention = 2,
        Error = 3,
        Unsupported = 4,
        // Names the HG IoT flag read (ComIoTFlg) gives the levels 0..3
        None = Normal,
        /// <summary>
        /// These aliases share the values 0 to 3 with the first four members, so ToString may
        /// return either name for the same value.
        /// </summary>
        Pass = Notification,
        Over = Attention,
        Under = Error
    }
}
