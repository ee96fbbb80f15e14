/*
 * Tracks a device's authentication state and its security definitions. AuthStatus is one byte that
 * serves as a state flag and, for other values, as a lock-out time, and the three derived
 * properties read it. The two lookup methods search dictionaries that start null and return a
 * default until those are assigned. The password sits in a SecureString whose held instance is
 * disposed on each assignment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Solriro.Types;
using static Solriro.Types.ConetEnums;

namespace Solriro.Models {
	public class SecurityInfo {
		public static readonly byte AuthenticationStatusNormal = 0x00;
		public static readonly byte AuthenticationStatusInvalid = 0xFE;
		public static readonly byte AuthenticationStatusUnsupported = 0xFF;

		[System.NonSerialized]
		[XmlIgnore]
		[IgnoreDataMember]
		private SecureString tempStorageForPassword;

		public SecurityInfo() {
			this.AuthStatus = AuthenticationStatusUnsupported;
		}

		public byte AuthStatus {
			get;
			set;
		}

		public bool IsAuthFuncAvailable {
			get {
				// Example: status 0x00 or 0xFE gives true, 0xFF gives false.
				return this.AuthStatus != AuthenticationStatusUnsupported;
			}
		}

		public bool IsAuthRequired {
			get {
				// Values other than 0xFE and 0xFF, including the normal 0x00, give true.
				return this.AuthStatus != AuthenticationStatusInvalid && this.AuthStatus != AuthenticationStatusUnsupported;
			}
		}

		public int AuthLockOutTime {
			get {
				// Example: AuthStatus 30 returns 30 and 0x00 returns 0, while 0xFE and 0xFF return
				// 0 rather than 254 or 255.
				if(this.AuthStatus == AuthenticationStatusInvalid || this.AuthStatus == AuthenticationStatusUnsupported) {
					return 0;
				} else {
					return this.AuthStatus;
				}
			}
		}

		public SecureString TempStorageForPassword {
			get {
				return this.tempStorageForPassword;
			}
			set {
				// The held SecureString is disposed before replacement, even when the same
				// instance is assigned again, so callers must not keep using an old instance.
				if(this.tempStorageForPassword != null) {
					this.tempStorageForPassword.Dispose();
				}
				this.tempStorageForPassword = value;
			}
		}

		public Byte[] AuthChallengeCode {
			get;
			set;
		}

		public Byte[] TempStorageForAesKey {
			get;
			set;
		}

		#region Device Security Definitions
		/// <summary>
		/// デバイスからセキュリティ定義情報を取得して格納するプロパティ
		/// </summary>
		/// <remarks>キーをレジスタID、要素を読込および書込に必要なセキュリティオプションのタプルとする
		/// 本プロパティはセキュリティ認証に成功した後に初期化しなければNoSecurityを返す</remarks>
		public Dictionary<Solriro.Types.ConetEnums.RegisterId, TRegSecurity> RegisterSecurityDefinitions {
			get;
			set; 
		}

		/// <summary>
		/// デバイスからファイルセキュリティ定義情報を取得して格納するプロパティ
		/// </summary>
		/// <remarks>キーをパス、要素をコマンドごとのセキュリティ定義情報とする</remarks>
		public Dictionary<String, Dictionary<ConetEnums.ConetCommandCode, SecurityOptions?>> FileSecurityDefinitions {
			get;
			set;
		}

		/// <summary>
		/// レジスタに必要なセキュリティオプションを取得するメソッド
		/// </summary>
		/// <param name="regId">レジスタID</param>
		/// <param name="code">コマンドコード</param>
		/// <returns>指定したレジスタに対し、指定したコマンドを実行する際に必要となるセキュリティオプションを返す</returns>
		public Solriro.Types.ConetEnums.SecurityOptions GetRegisterSecurityOption(Solriro.Types.ConetEnums.RegisterId regId, Solriro.Types.ConetEnums.ConetCommandCode code) {
			if(this.RegisterSecurityDefinitions != null) {
				var selectedId = this.RegisterSecurityDefinitions.Keys.Where(x => x == regId).FirstOrDefault();
					if(((UInt16)selectedId) != 0) {
					if(code == ConetEnums.ConetCommandCode.RegRead) {
						return this.RegisterSecurityDefinitions[selectedId].Read;
					} else if(code == ConetEnums.ConetCommandCode.RegWrite) {
						return this.RegisterSecurityDefinitions[selectedId].Write;
					} else {
						throw new ArgumentException();
					}
				}
			}
			return ConetEnums.SecurityOptions.NoSecurity;
		}

		/// <summary>
		/// ファイルに必要なセキュリティオプションを取得するメソッド
		/// </summary>
		/// <param name="path">カレントディレクトリ</param>
		/// <param name="code">コマンドコード</param>
		/// <returns>指定したファイルに関連する情報に対し、指定したコマンドを実行する際に必要となるセキュリティオプションを返す</returns>
		public SecurityOptions? GetFileSecurityOption(string path, ConetEnums.ConetCommandCode code) {
			if(this.FileSecurityDefinitions != null) {
				if(String.IsNullOrEmpty(path) && code == ConetEnums.ConetCommandCode.FileUpload) {
					if(this.FileSecurityDefinitions[path].ContainsKey(code)) {
						return this.FileSecurityDefinitions[path][code];
					}
				} else {
					// The longest key that is a prefix of path wins, so the most specific entry
					// is used, and a null path throws
					// here.
					var selecedPath = this.FileSecurityDefinitions.Keys
						.Where(x => !String.IsNullOrEmpty(x) && path.StartsWith(x)).OrderByDescending(x => x.Length).FirstOrDefault();
					// Example: with keys "/a" and "/a/b", path "/a/b/c" uses "/a/b"; a path no key
					// prefixes, or a matching entry without this code, falls through.
					if(selecedPath != null ) {
						if(this.FileSecurityDefinitions[selecedPath].ContainsKey(code)) {
							return this.FileSecurityDefinitions[selecedPath][code];
						}
					}
				}
			}
			// This is the zero value of SecurityOptions wrapped as a non-null nullable, not null.
			return default(SecurityOptions);
		}

		public struct TRegSecurity {
			/// <summary>
			/// Chaining to this() lets the struct constructor assign the auto-properties.
			/// </summary>
			public TRegSecurity(SecurityOptions read, SecurityOptions write) : this() {
				this.Read = read;
				this.Write = write;
			}

			public SecurityOptions Read { get; private set; }
			public SecurityOptions Write { get; private set; }
		}
		#endregion Device Security Definitions
	}
}
