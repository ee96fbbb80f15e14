/*
 * Keeps one device's catalog entry: a serializable IOLinkDeviceHeader plus the path and language
 * of its IODD file, with the parsed IODD loaded only when needed. The parsed description is not a
 * data member, so after deserialization the first read of Iodd parses FilePath again and switches
 * to Language when it is not en. Event and error lookups go through that property, so they can
 * trigger the parse and its exceptions, and the text helpers turn a missing entry into an empty
 * string.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using TEConcept.IOLink.IODD;
using TEConcept.IOLink.IODD.Types;
using IOLinkCore.Commons.Tools;

namespace IOLinkCore.IODD
{
    /// <summary>
    /// デバイスのカタログファイル情報を保持
    /// </summary>
    [Serializable]
    [DataContract(IsReference=true)]
    public class IOLinkDeviceCatalog
    {
        #region メンバー変数

        [DataMember]
        public IOLinkDeviceHeader Header { get; set; }
        /// <summary>
        /// Parses on first access and caches the result; it returns null when FilePath is null, and
        /// throws ApplicationException carrying the parser's text whenever the error text is not
        /// empty.
        /// </summary>
        public IOLinkDeviceDescription_t Iodd
        {
            get
            {
                if (iodd == null)
                {
                    if (FilePath == null)
                        return null;
                    string errorText;
                    iodd = IODDHandler_t.Parse(FilePath, out errorText);
                    if (errorText != string.Empty)
                        throw new ApplicationException(errorText);
                    if (Language != "en") //en先行でIoddObjectはインスタンス化されている！
                    {
                        // SetNewLanguage is called on the handler, not on the parsed object, and
                        // its return value replaces the description parsed just above.
                        iodd = IODDHandler_t.SetNewLanguage(Language, out errorText);
                        if (errorText != string.Empty)
                            throw new ApplicationException(errorText);
                    }
                }
                return iodd;
            }
            internal set
            {
                iodd = value;
            }
        }
        [DataMember]
        public string FilePath { get; internal set; }
        [DataMember]
        public string Language { get; internal set; }

        private IOLinkDeviceDescription_t iodd;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
		public IOLinkDeviceCatalog()
		{
		}
        public IOLinkDeviceCatalog(string path, IOLinkDeviceDescription_t iodd, string language) {
            CreateIoddHeader(path,iodd,language);
		}
		#endregion

		#region パブリックメソッド

		/// <summary>
		/// Returns null when no IODD can be loaded or the IODD has no event collection; otherwise
		/// it returns the collection's lookup result.
		/// </summary>
		public Event_t GetEvent(ushort eventCode) {
			Event_t e = null;
			if (Iodd == null) {
				DebugLog.Output("IOLinkDeviceCatalog GetEvent Iodd is null", AldaTia.Logs.LogLevels.Debug);
				return e;
			}
			if (Iodd?.EventCollection == null) {
				DebugLog.Output("IOLinkDeviceCatalog GetEvent EventCollection is null", AldaTia.Logs.LogLevels.Debug);
				return e;
			}
			e = Iodd?.EventCollection.GetEvent(eventCode);
			return e;
		}

		public ErrorType_t GetErrorType(ushort errorCode, ushort additionalCode) {
			ErrorType_t e = null;
			// This checks the property, so a catalog not yet parsed loads the file here first.
			if (Iodd == null) {
                DebugLog.Output("IOLinkDeviceCatalog GetErrorType Iodd is null", AldaTia.Logs.LogLevels.Debug);
                return e;
            }
            if (Iodd.ErrorCollection == null) {
                DebugLog.Output("IOLinkDeviceCatalog GetErrorType ErrorCollection is null", AldaTia.Logs.LogLevels.Debug);
                return e;
            }
            e = Iodd.ErrorCollection.GetErrorType(errorCode, additionalCode);
            return e;
        }

        /// <summary>
        /// Looks in this device's IODD first, then in the standard definitions held by IODDManager;
        /// if neither has the code pair, the result is an empty string.
        /// </summary>
        public string GetErrorText(ushort errorCode, ushort additionalCode)
        {
            string text = string.Empty;
            ErrorType_t errorType = GetErrorType(errorCode, additionalCode);
            if (errorType == null)
            {
                errorType = IODDManager.Instance.GetStandardDefinitionsErrorType(errorCode, additionalCode);
                if (errorType == null)
                    return text;
            }
            text = errorType.Name.Value;
            return text;
        }

        /// <summary>
        /// Unlike GetErrorText, this has no fallback to standard definitions, so an event missing
        /// from this IODD yields an empty string.
        /// </summary>
        public string GetEventText(ushort eventCode)
        {
            string text = string.Empty;
            Event_t errorType = GetEvent(eventCode);
            if (errorType == null)
                return text;
            text = errorType.Name.Value;
            return text;
        }
		#endregion

		#region プライベートメソッド

		/// <summary>
		/// Copies identity fields from the parsed IODD into a new header and keeps the parsed
		/// object, so Iodd needs no second parse. Product fields come from the first device
		/// variant, and First throws InvalidOperationException when the variant list is empty.
		/// DeviceName, DeviceIcon and DeviceSymbol fall back to empty strings when missing.
		/// </summary>
		private void CreateIoddHeader(string path, IOLinkDeviceDescription_t argIodd, string language)
		{
			IOLinkDeviceHeader header = new IOLinkDeviceHeader();
			header.FileName = Path.GetFileName(path);
			header.ReleaseDate = argIodd.DocumentInfo.ReleaseDate;
			header.VendorId = argIodd.DeviceIdentity.VendorId;
			header.DeviceId = argIodd.DeviceIdentity.DeviceId;
			header.VendorName = argIodd.DeviceIdentity.VendorName;
			header.VendorText = argIodd.DeviceIdentity.VendorText.Value;
			header.VendorUrl = argIodd.DeviceIdentity.VendorUrl.Value;
			header.DeviceFamily = argIodd.DeviceIdentity.DeviceFamily.Value;
			header.DeviceName = argIodd.DeviceIdentity.DeviceName?.Value ?? string.Empty;
			header.IOLinkVersion = argIodd.CommNetworkProfile.IoLinkRevision;
			header.VendorIcon = argIodd.DeviceIdentity.VendorLogo;

			var first = argIodd.DeviceIdentity.DeviceVariantCollection.DeviceVariants.First();
			header.ProductId = first.ProductId;
			header.DeviceIcon = first.DeviceIcon ?? string.Empty;
			header.DeviceSymbol = first.DeviceSymbol ?? string.Empty;
			header.ProductName = first.Name.Value;
			header.Description = first.Description.Value;

			Header = header;
			Iodd = argIodd;
			FilePath = path;
			Language = language;
		}

		#endregion
    }
}
