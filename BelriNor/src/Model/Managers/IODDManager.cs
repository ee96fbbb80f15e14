/*
 * Keeps a registry of parsed IO-Link device descriptions. The registry is loaded from a binary
 * file when the singleton is first created and rewritten in full after each registration or
 * deletion. RegistIODD parses a file and copies the images it names into a folder named by the
 * entry's Key. It then collects one description per external-text language, replaces any entry
 * with the same Key, and serializes the list. GetRegisterStates compares a file's release date
 * with the registered entry's date. GetIoddInfo searches entries by vendor, device, IO-Link
 * revision and optional product ID, using the display-language description or else English.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using TEConcept.IOLink.IODD;
using TEConcept.IOLink.IODD.Types;

namespace BelriNor.Model.Managers
{
    /// <summary>
    /// IODD管理
    /// </summary>
    public class IODDManager
    {
        /// <summary>
        /// シングルトン用
        /// </summary>
        private static IODDManager instance;

        /// <summary>
        /// Gets インスタンス
        /// </summary>
        public static IODDManager Instance
        {
            // The instance is created on first access, and that first call also pays for loading
            // the standard definitions and the registry file.
            get
            {
                if (instance == null)
                {
                    instance = new IODDManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// This lock guards only the serialization calls, while the Iodds list itself is changed
        /// outside it.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Gets IODD List
        /// </summary>
        public List<IODDInfo> Iodds { get; private set; }

        /// <summary>
        /// Gets IODLanguage
        /// </summary>
        public string IODDLanguage
        {
            get
            {
                // Maps the locale ID stored in settings to the key used in
                // EachLanguageDescriptions. All five listed Chinese IDs share zh, and any unlisted
                // ID falls back to en.
                switch (AppSettings.Instance.DisplayLanguage)
                {
                    case 1033: // English
                        return "en";
                    case 1041: // 日本
                        return "ja";
                    case 1028: // 中国語
                        return "zh";
                    case 2052: // 中国語
                        return "zh";
                    case 3076: // 中国語
                        return "zh";
                    case 4100: // 中国語
                        return "zh";
                    case 5124: // 中国語
                        return "zh";
                    default:
                        return "en";
                }
            }
        }

        /// <summary>
        /// RegisterStates
        /// </summary>
        public enum RegisterStates
        {
            /// <summary>
            /// Returned when the examined file's release date is later than the registered entry's,
            /// so the registered copy is the older one.
            /// </summary>
            OlderAvailable,
            /// <summary>
            /// Returned when the examined file's release date is earlier than the registered
            /// entry's.
            /// </summary>
            NewerAvailable,
            /// <summary>
            /// The Key matches and the release dates are equal.
            /// </summary>
            Registered,
            /// <summary>
            /// No entry has the same Key; this value is also returned when the file fails to parse.
            /// </summary>
            NotRegisterd,
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IODDManager"/> class.
        /// </summary>
        private IODDManager()
        {
            // IODDStandardDefinitionのロード
            IODDHandler_t.IsStandard10Parsed = false;
            // All three parsed flags are cleared before IsStandardDefinitionsLoaded decides
            // whether ParseStandardDefinition runs.
            IODDHandler_t.IsStandard11Parsed = false;
            IODDHandler_t.IsStandardUnit11Parsed = false;
            if (!IODDHandler_t.IsStandardDefinitionsLoaded())
            {
                // The arguments are the 1.1 definitions from V11, the 1.0.1 definitions from V10,
                // and the 1.1 unit definitions from V11, all under the configured standard
                // definitions folder.
                IODDHandler_t.ParseStandardDefinition(Path.Combine(AppPath.Instance.IODDStandardDefinitionsPath, "V11", "IODD-StandardDefinitions1.1.xml"), Path.Combine(AppPath.Instance.IODDStandardDefinitionsPath, "V10", "IODD-StandardDefinitions1.0.1.xml"), Path.Combine(AppPath.Instance.IODDStandardDefinitionsPath, "V11", "IODD-StandardUnitDefinitions1.1.xml"));
            }

            object objectData = null;
            var result = FileHelper.Deserialize<List<IODDInfo>>(AppPath.Instance.IODDFileRegistPath, ref objectData, FileHelper.SerializeFormat.Binary, null, string.Empty);
            // Success is judged by objectData being filled. When it stays null, the manager starts
            // with an empty list instead of failing.
            if (objectData != null)
            {
                this.Iodds = (List<IODDInfo>)objectData;
            }
            else
            {
                this.Iodds = new List<IODDInfo>();
            }
        }

        /// <summary>
        /// 登録状態を取得する
        /// </summary>
        /// <param name="filepath">ファイルパス</param>
        /// <returns>登録状態</returns>
        public RegisterStates GetRegisterStates(string filepath)
        {
            // The file is parsed only to build its Key and release date, and nothing is stored. A
            // parse failure is logged and reported as NotRegisterd.
            var tempIodd = IODDHandler_t.Parse(filepath, out var errorMessage);
            if (tempIodd == null)
            {
                ConetLog.Assert(false, LogTypes.SystemError, "Parseに失敗しました。エラーメッセージを確認してください。\r\n" + errorMessage);
                return RegisterStates.NotRegisterd;
            }

            // Entries are matched on the Key built by IODDInfo's constructor alone, and only then
            // do release dates choose among the remaining states.
            var targetIodd = new IODDInfo(tempIodd);

            // すでに登録されているものか、新しいかをチェック
            var registeredIodd = this.Iodds.FirstOrDefault(iodd => iodd.Key == targetIodd.Key);
            if (registeredIodd == null)
            {
                // 登録されていない
                return RegisterStates.NotRegisterd;
            }

            // 登録されている場合、最新版かどうかを確認
            if (targetIodd.CurrentDescription.DocumentInfo.ReleaseDate > registeredIodd.CurrentDescription.DocumentInfo.ReleaseDate)
            {
                // 登録より新しい
                return RegisterStates.OlderAvailable;
            }
            else if (targetIodd.CurrentDescription.DocumentInfo.ReleaseDate < registeredIodd.CurrentDescription.DocumentInfo.ReleaseDate)
            {
                // 登録より古い
                return RegisterStates.NewerAvailable;
            }

            // Reached when both release dates are equal.
            return RegisterStates.Registered;
        }

        /// <summary>
        /// IODD登録
        /// </summary>
        /// <returns>登録成功したかどうか</returns>
        public bool RegistIODD(string filepath)
        {
            string errorMessage = string.Empty;
            // IODDのディスクリプションを取得
            var ioDeviceDescription = IODDHandler_t.Parse(filepath, out errorMessage);
            // On a parse failure nothing is created or copied, and the registry stays unchanged.
            if (ioDeviceDescription == null)
            {
                ConetLog.Assert(false, LogTypes.SystemError, "Parseに失敗しました。エラーメッセージを確認してください。\r\n" + errorMessage);
                return false;
            }

            // FileName keeps only the name part, so C:\in\dev.xml gives dev.xml.
            var targetIodd = new IODDInfo(ioDeviceDescription)
            {
                FileName = Path.GetFileName(filepath),
            };

            // 保存先のファイル管理ディレクトリ作成
            var directoryInfo = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(AppPath.Instance.IODDFileRegistPath), targetIodd.Key));
            // Images go into a folder named by Key beside the registry file, and re-registering
            // the same Key reuses that folder.
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }

            // The full folder path is stored so later image lookups do not depend on the current
            // directory.
            targetIodd.ImageFileDirectoryName = directoryInfo.FullName;

            // ベンダーロゴをコピー
            if (!CopyImageFile(Path.GetDirectoryName(filepath), directoryInfo.FullName, ioDeviceDescription.DeviceBasicInfo.VendorLogo))
            {
                // Any failed copy aborts registration before the list or the registry file
                // changes, though images already copied stay in the folder.
                return false;
            }

            // DeviceSymbolとDeviceIconをコピー
            foreach (var deviceVariant in ioDeviceDescription.DeviceBasicInfo.DeviceVariantCollection.DeviceVariants)
            {
                // Each image is looked up beside the IODD file and copied under the same relative
                // name.
                if (!CopyImageFile(Path.GetDirectoryName(filepath), directoryInfo.FullName, deviceVariant.DeviceSymbol))
                {
                    return false;
                }

                if (!CopyImageFile(Path.GetDirectoryName(filepath), directoryInfo.FullName, deviceVariant.DeviceIcon))
                {
                    return false;
                }
            }

            // 各言語ごとのxmlからディスクリプションを取得
            foreach (var language in IOLinkDeviceDescription_t.ExternalTextCollection.Languages)
            {
                // 言語ごとのファイルからIODDのディスクリプションを取得
                var tempDeviceDescription = IODDHandler_t.SetNewLanguage(language.Language, out errorMessage);
                // Languages come from the static ExternalTextCollection, and SetNewLanguage
                // receives only a language code. Both therefore read static handler state rather
                // than ioDeviceDescription, so this loop must follow the Parse above.
                if (tempDeviceDescription == null)
                {
                    ConetLog.Assert(false, LogTypes.SystemError, "言語ごとのIODDファイルの読み込みに失敗しました。エラーメッセージを確認してください。\r\n" + errorMessage);
                    return false;
                }

                // Dictionary.Add throws if the same language appears twice in the collection.
                targetIodd.EachLanguageDescriptions.Add(language.Language, tempDeviceDescription);
            }

            // すでに登録されているかチェック
            var registeredIodd = this.Iodds.FirstOrDefault(iodd => iodd.Key == targetIodd.Key);
            // The old entry is replaced whatever its release date, so registering an older file
            // with the same Key overwrites a newer one.
            if (registeredIodd != null)
            {
                // すでに登録されている場合、削除
                this.Iodds.Remove(registeredIodd);
            }

            // The new entry is appended at the end, which puts it last in the order GetIoddInfo
            // searches.
            this.Iodds.Add(targetIodd);

            // If serialization fails the method returns false, but the new entry stays in the
            // in-memory list.
            lock (this.lockObject)
            {
                // シリアライズ
                if (!FileHelper.Serialize(this.Iodds, AppPath.Instance.IODDFileRegistPath, FileHelper.SerializeFormat.Binary))
                {
                    ConetLog.Assert(false, LogTypes.SystemError, "シリアライズに失敗しました。");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 画像ファイルをコピーする
        /// </summary>
        /// <param name="sourceDirectory">コピー元ディレクトリ</param>
        /// <param name="destinationDirectory">コピー先ディレクトリ</param>
        /// <param name="fileName">ファイル名</param>
        /// <returns>コピー成功したかどうか</returns>
        private static bool CopyImageFile(string sourceDirectory, string destinationDirectory, string fileName)
        {
            // An omitted optional image has no file to copy.
            if (fileName == null)
            {
                // A null name counts as success, so variants without a symbol or icon still
                // register.
                return true;
            }

            // Both paths go through CombineInside, so a name such as ..\x.png that resolves
            // outside either directory stops the registration.
            var sourcePath = CombineInside(sourceDirectory, fileName);
            var destinationPath = CombineInside(destinationDirectory, fileName);
            if (sourcePath == null || destinationPath == null)
            {
                ConetLog.Assert(false, LogTypes.SystemError, "IODDに記載された画像ファイル名が不正です。\r\n" + fileName);
                return false;
            }

            var sourceFileInfo = new FileInfo(sourcePath);
            // Deleting first lets CopyTo, which is called without overwrite, replace an image left
            // by an earlier registration.
            if (File.Exists(destinationPath))
            {
                File.Delete(destinationPath);
            }

            // CopyTo throws if the source file is missing or the name contains a subfolder absent
            // from the destination; nothing here catches that.
            sourceFileInfo.CopyTo(destinationPath);
            return true;
        }

        /// <summary>
        /// ディレクトリ配下に収まるパスを作成する
        /// </summary>
        /// <param name="baseDirectory">ディレクトリ</param>
        /// <param name="fileName">ファイル名</param>
        /// <returns>パス。ディレクトリ外を指す場合はnull</returns>
        private static string CombineInside(string baseDirectory, string fileName)
        {
            // An empty or null base resolves against the current directory.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator keeps a sibling such as C:\data2 from passing a prefix test
            // against C:\data.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            // GetFullPath collapses . and .. segments, and an absolute fileName makes Combine
            // ignore the base. For example, base C:\img\ with ..\a.png gives C:\a.png, which fails
            // the test below and yields null.
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The prefix test ignores case, so C:\IMG\a.png counts as inside C:\img\.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// IODDの情報を取得する
        /// </summary>
        /// <param name="vendorId">ベンダーID</param>
        /// <param name="deviceId">デバイスID</param>
        /// <param name="ioddVersion">IODDバージョン</param>
        /// <param name="productId">プロダクトID</param>
        /// <returns>IODDの情報</returns>
        public IODDInfo GetIoddInfo(ushort vendorId, uint deviceId, IODDVersion ioddVersion, string productId = null)
        {
            // A linear search returns the first match in registration order.
            foreach (var iodd in this.Iodds)
            {
                IOLinkDeviceDescription_t ioddDescription = null;
                // Each entry is checked in the display-language description first, then in
                // English; entries with neither are skipped.
                if (iodd.EachLanguageDescriptions.ContainsKey(this.IODDLanguage))
                {
                    ioddDescription = iodd.EachLanguageDescriptions[this.IODDLanguage];
                }
                else if (iodd.EachLanguageDescriptions.ContainsKey("en"))
                {
                    ioddDescription = iodd.EachLanguageDescriptions["en"];
                }
                else
                {
                    continue;
                }

                // Vendor ID, device ID and IO-Link revision must all match.
                if (ioddDescription.DeviceIdentity.VendorId == vendorId &&
                    ioddDescription.DeviceIdentity.DeviceId == deviceId &&
                    ioddDescription.CommNetworkProfile.IoLinkRevision == ioddVersion)
                {
                    // 見つかった
                    int deviceVariationIndex = 0;
                    // Without productId the first variant returns the entry, so an entry with no
                    // variants never matches. With productId, one variant's ProductId must be an
                    // exact, case-sensitive match.
                    foreach (TEConcept.IOLink.IODD.Types.DeviceVariant_t deviceVariant in ioddDescription.DeviceIdentity.DeviceVariantCollection.DeviceVariants)
                    {
                        if (productId != null)
                        {
                            // prouductIdが定義されていることもある
                            if (deviceVariant.ProductId == productId)
                            {
                                // 見つかった
                                return iodd;
                            }
                        }
                        else
                        {
                            return iodd;
                        }

                        deviceVariationIndex++;
                    }
                }
            }

            // Null means no registered entry matched.
            return null;
        }

        /// <summary>
        /// 削除する
        /// </summary>
        /// <param name="key">キー</param>
        public void Delete(string key)
        {
            // If no entry has the key, Remove(null) finds nothing, and the unchanged list is still
            // written back.
            IODDInfo targetIodd = null;
            foreach (var iodd in this.Iodds)
            {
                if (iodd.Key == key)
                {
                    targetIodd = iodd;
                    break;
                }
            }

            this.Iodds.Remove(targetIodd);

            lock (this.lockObject)
            {
                // シリアライズ
                if (!FileHelper.Serialize(this.Iodds, AppPath.Instance.IODDFileRegistPath, FileHelper.SerializeFormat.Binary))
                {
                    // A failure is only logged, and the entry stays removed from memory.
                    ConetLog.Assert(false, LogTypes.SystemError, "シリアライズに失敗しました。");
                }
            }
        }
    }
}
