/*
 * Snapshots a file or directory into memory, copying its attributes, last-write time, full path
 * and, for a file, its whole content, which SaveFile can later write out to a given path.
 */
using System;
using System.IO;
using static Solriro.Types.ConetEnums;
using AldaTia.Logs;

namespace Solriro.Models {
	public class ConetFileInfo {
		public ConetFileInfo() {
		}

		public bool IsDirectory { get { return this.Attribute.HasFlag(ConetFileAttribute.Directory); } }

		public ConetFileAttribute Attribute { get; set; }
		public UInt32 Length { get; set; }
		public DateTime LastWriteTime { get; set; }
		public String FullName { get; set; }
		public byte[] Data { get; set; }

		public static ConetFileInfo CreateInstance(FileSystemInfo info) {
			// Casting to byte keeps only the low eight FileAttributes bits; Temporary (0x100), for
			// example, is lost.
			var instance = new ConetFileInfo {
				Attribute = (ConetFileAttribute)((byte)info.Attributes),
				LastWriteTime = info.LastWriteTime,
				FullName = info.FullName,
			};
			if(info is FileInfo) {
				var finfo = info as FileInfo;
				if(finfo.Length > 4294967295) {
					throw new ArgumentException("指定したファイルのサイズが大きすぎます。");
				}
				instance.Length = (UInt32)finfo.Length;
				byte[] data = new byte[instance.Length];
				using(var stream = finfo.OpenRead()) {
					stream.Read(data, 0, data.Length);
				}
				instance.Data = data;
			}
			return instance;
		}

		public bool SaveFile(String path) {
			// A directory snapshot has no Data, so this throws for it; a failed write is logged
			// and returns false instead of throwing.
			if(Data == null) {
				throw new InvalidOperationException("ファイルデータがNullの状態でこのメソッドを呼び出すことは出来ません。");
			}
			try {
				File.WriteAllBytes(path, Data);
			} catch(Exception ex) {
				ConetLog.Print(AldaTia.Logs.LogLevels.ERR, LogTypes.S, "ファイル保存に失敗\n" + ex.Message);
				return false;
			}
			return true;
		}
	}
}
