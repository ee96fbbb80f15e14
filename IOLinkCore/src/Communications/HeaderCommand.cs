namespace IOLinkCore.Communications
{
    /// <summary>
    /// Communication command type of EZSGW.
    /// </summary>
    public enum HeaderCommand : byte
    {
        /// <summary>automatically detected by the packet.</summary>
        UNKNOWN = 0x00,

        /// <summary>Request command.</summary>
        ALREADREQ = 0x02,

        /// <summary>Write request command.</summary>
        ALWRITEREQ = 0x03,

        /// <summary>ALEvent command.</summary>
        ALEVENTIND = 0x04, //(Spontaneous data command)

        /// <summary>ALRead error command.</summary>
        ALREADERR = 0x06,

        /// <summary>ALWrite error command.</summary>
        ALWRITEERR = 0x07,

        /// <summary>ALWrite Response command.</summary>
        ALWRITECON = 0x08,

        /// <summary>ALRead Response command.</summary>
        ALREADCON = 0x09,

        /// <summary>Request Process data I/F of eCONCEPT.</summary>
        READPROCESSDATA = 0x0A,

        /// <summary>Write Process data I/F of eCONCEPT.</summary>
        WRITEPROCESSDATA = 0x0B,

        /// <summary>Request Process Output data I/F of eCONCEPT.</summary>
        READPROCESSDATAOUTPUTS = 0x0D,

        /// <summary>Request by IODD and make sure that mode is IOlink Request command.</summary>
        GETMODE = 0x0E,

        /// <summary>Port control I/F setting changes IO-Link mode.</summary>
        SETPORTCONFIG = 0x0F, // IO-Link setting command.

        /// <summary>Port control I/F acquisition of current setting.</summary>
        GETPORTCONFIG = 0x10, // IO-Link setting acquisition command.

        /// <summary>Process setting of Local Event.</summary>
        LOCALEVENT = 0x11, // IO-Link Local event setting command

        // for eCONCEPT Data Storage (DS) The definition name uses the one of IO-Link.
        /// <summary>DS I/F command</summary>
        DS_COMMAND = 0x15,

        /// <summary>MasterInfo I/F command (for acquisition of enclosed information).</summary>
        GETMASTERINFO = 0x67, // In the Case Of Fixed values...

        /// <summary>DeviceDiscover command.</summary>
        DEVICEDISCOVERY = 0x96, // Always fixed value : 150

        /// <summary>Device connection command.</summary>
        CONNECT = 0x99, // Always fixed value  : 153

        // Names of the timeout table in GWMasterBase. This library neither sends nor awaits them;
        // the values only keep them apart from the commands above.
        /// <summary>AL initialisation.</summary>
        ALINIT = 0x01,
        /// <summary>ALEvent confirmation.</summary>
        ALEVENTCONF = 0x05,
        /// <summary>AL control.</summary>
        ALCONTROL = 0x0C,
        /// <summary>Port config.</summary>
        PORTCONFIG = 0x12,
        /// <summary>Port mode.</summary>
        PORTMODE = 0x13,
        /// <summary>Port status.</summary>
        PORTSTATUS = 0x14,
        /// <summary>AL read.</summary>
        ALREAD = 0x16,
        /// <summary>AL write.</summary>
        ALWRITE = 0x17,
        /// <summary>PD input read.</summary>
        PDINPUTREAD = 0x18,
        /// <summary>PD output write.</summary>
        PDOUTPUTWRITE = 0x19,
        /// <summary>PD read.</summary>
        PDREAD = 0x1A,
        /// <summary>PD write.</summary>
        PDWRITE = 0x1B,
        /// <summary>PD input valid.</summary>
        PDINISVALED = 0x1C,
        /// <summary>PD output valid.</summary>
        PDOUTISVALID = 0x1D,
    }
}
