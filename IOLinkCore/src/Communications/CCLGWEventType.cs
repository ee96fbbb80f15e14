namespace IOLinkCore.Communications
{
    /// <summary>
    /// eCONCEPT Communication Controller Layer GW event type
    /// </summary>
    public enum CCLGWEventType
    {
        /// <summary>warning status flag</summary>
        WarningStatusFlg, // Non-functional
        /// <summary>initial execute request</summary>
        InitialExecuteRequest, // Start up ECM (Request initialization)
        /// <summary>initial setting complete</summary>
        InitialSettingComplete, // Start up ECM (Information acquisition complete)
        /// <summary>error status flag</summary>
        ErrorStatusFlg, // Abnormal status (Fatal)
        /// <summary>remote controller ready</summary>
        RemoteReady, // Remote RUN/STOP enabled

        // Port 01
        // DOUT port 1
        /// <summary>digital output port01 pin4</summary>
        DigitalOutputPort01Pin4 = 0x1000, // Digital output status change
        // DOUT port 2
        /// <summary>digital output port01 pin2</summary>
        DigitalOutputPort01Pin2 = 0x1001,
        // Short
        // Pin 4
        /// <summary>signal line error detection short pin port01 pin4</summary>
        SignalLineErrorDetectionShortPinPort01Pin4 = 0x2000,
        // Pin 2
        /// <summary>signal line error detection short pin port01 pin2</summary>
        SignalLineErrorDetectionShortPinPort01Pin2 = 0x2001,
        // Port
        // IOL RUN/STOP
        /// <summary>port error detection port01</summary>
        PortErrorDetectionPort01 = 0x3000,
        // Communication connection status/Read device information (IDD event (v1.1 compliant)).
        // End of each port IDD event

        // Various feedback / various error
        /// <summary>voltage error detection 18volt or less</summary>
        VoltageErrorDetection18VoltOrLess = 0x3100, // Power of 18 V or less is detected
        /// <summary>voltage error detection 09volt or less</summary>
        VoltageErrorDetection09VoltOrLess = 0x3101, // 9 V or less detected power supply

        // IOLM
        // Port 01
        /// <summary>io link mode running port01</summary>
        IOLinkModeRunningPort01 = 0x4001,
        // Port 01
        /// <summary>io link event notification port01</summary>
        IOLinkEventNotificationPort01 = 0x4101,

        /// <summary>io link process data receiving port01</summary>
        IOLinkProcessDataReceivingPort01 = 0x5000,

        /// <summary>io link validation error flg port01</summary>
        IOLinkValidationErrorFlgPort01 = 0x6000
    }
}
