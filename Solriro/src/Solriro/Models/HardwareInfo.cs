/*
 * Holds a device's version string and version byte arrays, serial number, file-path encoding and
 * upload fragment size, all settable only from within the assembly.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using static Solriro.Types.ConetEnums;

namespace Solriro.Models{

	/// <summary>
	/// デバイスのハードウェア情報を格納するクラス
	/// </summary>
	[DataContract(IsReference = true)]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[Serializable]
	public class HardwareInfo {
		
		/// <summary>
		/// Version starts as "0.0.0" and SerialNo as empty; the byte-array versions stay null until
		/// assigned.
		/// </summary>
		public HardwareInfo() {
			this.Version = "0.0.0";
			this.SerialNo = String.Empty;
		}
 
		/// <summary>
		/// デバイスのバージョン情報
		/// </summary>
		[DataMember]
		public string Version { get; internal set; }

		/// <summary>
		/// Only Version has [DataMember], so this and the other properties are dropped by
		/// data-contract serialization.
		/// </summary>
		public Byte[] SystemVersion { get; internal set; }

		public Byte[] OtherVersion1 { get; internal set; }

		public Byte[] OtherVersion2 { get; internal set; }

		public Byte[] OtherVersion3 { get; internal set; }

		public Byte[] OtherVersion4 { get; internal set; }

		public Byte[] OtherVersion5 { get; internal set; }

		public Byte[] OtherVersion6 { get; internal set; }

		/// <summary>
		/// シリアル番号
		/// </summary>
		public String SerialNo { get; internal set; }

		public CharacterCodes FilePathEncoding { get; internal set; }
		public UInt16 UploadFragmentSize { get; internal set; }
	}
}
