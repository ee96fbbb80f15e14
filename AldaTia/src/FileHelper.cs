/*
 * Wraps everyday file-system work for the rest of the program: hashing, sniffing whether content
 * is binary, reading, attribute changes, moving, copying, deleting, launching processes and
 * measuring sizes. Most helpers catch their own exceptions, log through ConetLog.Print and return
 * a fallback value instead of throwing. The serialization half writes objects with
 * DataContractSerializer as indented XML, binary XML, password-encrypted binary XML or
 * gzip-compressed XML, then may reopen XML output to append fileVersion, toolVersion and fileHash
 * elements. Deserialize reverses this: ProtectedXml runs CheckXmlFileHash first, a given check
 * version is compared against GetXmlFileVersion, and XML reading goes through OpenXml so gzip and
 * plain files share one path. EncryptoBinary derives key and IV through GenerateKeyFromPassword on
 * both sides, so writer and reader must pass the same password; every member is static and no
 * state is shared.
 */
namespace AldaTia.Utilities.Helpers
{
    #region List of usings
    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Management;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Media.Imaging;
    using System.Xml;

    using AldaTia.Logs;
    #endregion

    /// <summary>
    /// SOLRIRO 新ファイル操作ラッパークラス
    /// </summary>
    public class FileHelper
    {
        #region Enumurator

        /// <summary>
        /// XMLファイルハッシュチェック結果種別
        /// </summary>
        public enum CheckXmlFileHashResultType
        {
            /// <summary>
            /// 一致
            /// </summary>
            Match,

            /// <summary>
            /// 不一致
            /// </summary>
            Mismatch,

            /// <summary>
            /// ハッシュ値自身のみ非保存
            /// </summary>
            Non,

            /// <summary>
            /// These aliases share the values of Match, Mismatch and Non, so a result compared
            /// against either name tests the same case.
            /// </summary>
            HashFileCheckOk = Match,
            HashFileIllegal = Mismatch,
            HashFileEmpty = Non
        }

        /// <summary>
        /// デシリアライズエラー種別
        /// </summary>
        public enum DeserializeErrors
        {
            /// <summary>
            /// 正常終了
            /// </summary>
            Success,

            /// <summary>
            /// デシリアライズ中に例外発生
            /// </summary>
            DeserializeException,

            /// <summary>
            /// XMLファイルのハッシュ値ずれ検出
            /// </summary>
            DetectionProtected,

            /// <summary>
            /// XMLファイルのハッシュ値の記録無し
            /// </summary>
            FileHashNon,

            /// <summary>
            /// ファイルの小バージョンが古い
            /// </summary>
            MinorFileVersionOldMismatch,

            /// <summary>
            /// ファイルの小バージョンが新しい
            /// </summary>
            MinorFileVersionNewMismatch,

            /// <summary>
            /// ファイルの大バージョンが古い
            /// </summary>
            MajorFileVersionOldMismatch,

            /// <summary>
            /// ファイルの大バージョンが新しい
            /// </summary>
            MajorFileVersionNewMismatch,

            /// <summary>
            /// 不明なエラー
            /// </summary>
            Unknown,

            /// <summary>
            /// ファイルバージョンを読めない
            /// </summary>
            FileVersionError,

            /// <summary>
            /// ファイルのデータ形式が不明
            /// </summary>
            UnknowFileDataFormat,

            /// <summary>
            /// None and NONE both equal Success, and HashVerificationError equals
            /// DetectionProtected, so checks written with any of these names match the values
            /// Deserialize returns.
            /// </summary>
            None = Success,
            NONE = Success,
            HashVerificationError = DetectionProtected
        }

        /// <summary>
        /// シリアライズ形式種別
        /// </summary>
        public enum SerializeFormat
        {
            /// <summary>
            /// XMLファイル形式
            /// </summary>
            Xml,

            /// <summary>
            /// SOLRIRO PROJECT XMLファイル形式
            /// </summary>
            ProtectedXml,

            /// <summary>
            /// バイナリファイル形式
            /// </summary>
            Binary,

            /// <summary>
            /// 暗号化したバイナリファイル形式
            /// </summary>
            EncryptoBinary,

            /// <summary>
            /// gzip 圧縮した XMLファイル形式
            /// </summary>
            Gzip,

            /// <summary>
            /// Normal is the same value as Xml, so passing it selects plain XML in Serialize and
            /// Deserialize.
            /// </summary>
            Normal = Xml
        }
        #endregion

        #region SHA1 Hash
        /// <summary>
        /// Hash値の計算
        /// </summary>
        /// <param name="filePath">計算対象のファイルのパス</param>
        /// <returns>ハッシュ値</returns>
        public static byte[] ComputeSHA1Hash(string filePath)
        {
            // On any failure, such as a missing file or denied access, the error is logged and a
            // one-byte zero array is returned instead of a 20-byte SHA-1 digest, so callers can
            // detect failure by the length.
            try
            {
                using (FileStream fileStream = File.OpenRead(filePath))
                using (SHA1CryptoServiceProvider crypto = new SHA1CryptoServiceProvider())
                {
                    // ComputeHash reads the stream to its end; the using blocks dispose both the
                    // file handle and the provider.
                    return crypto.ComputeHash(fileStream);
                }
            }
            catch (Exception ex)
            {
                ConetLog.Print(
                    LogLevels.Error,
                    LogTypes.AldaTia,
                    "SHA1ハッシュ値の取得に失敗しました。\n" + ex.Message,
                    2);

                return new byte[1];
            }
        }
        #endregion

        #region File IO

        /// <summary>
        /// バイナリファイルかどうかチェック
        /// </summary>
        /// <param name="filePath">チェックするファイルのパス</param>
        /// <returns>バイナリファイルの場合「true」</returns>
        public static bool IsBinaryFile(string filePath)
        {
            try
            {
                // 指定したパスのファイルをStream型で取得
                using (FileStream fileStream = File.OpenRead(filePath))
                {
                    // ファイルのサイズを取得
                    int fileLength = (int)fileStream.Length;
                    // The buffer is sized from the stream length cast to int and filled by a
                    // single Read call; only the readLength bytes actually returned are scanned.
                    byte[] actual = new byte[fileLength];

                    // ファイルの内容をバイナリ配列で取得
                    int readLength = fileStream.Read(actual, 0, fileLength);

                    // Counts consecutive zero bytes and resets on any non-zero byte, so 41 00 00
                    // 00 00 returns true at the fourth zero, while 00 00 00 41 00 never reaches 4.
                    int zeroValueCount = 0;

                    // バイナリファイルかを確認
                    for (int i = 0; i < readLength; i++)
                    {
                        if (actual[i] == (byte)0)
                        {
                            zeroValueCount += 1;

                            if (zeroValueCount == (int)4)
                            {
                                return true;
                            }

                        }
                        else
                        {
                            zeroValueCount = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, "ファイルの読み込みに失敗しました。\n" + ex.Message, 2);
            }

            // Reached when no run of four zeros was found, for an empty file, and after a logged
            // read failure, so an unreadable file is reported as not binary.
            return false;
        }

        /// <summary>
        /// テキストファイルかどうかチェック
        /// </summary>
        /// <param name="filePath">チェック対象のファイルパス</param>
        /// <returns>テキトストファイルの場合「true」</returns>
        public static bool IsTextFile(string filePath)
        {
            // Stricter than IsBinaryFile: a single zero byte anywhere marks the file as not text.
            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // Reads one byte per call, served from FileStream's internal buffer, and stops
                    // at the first zero.
                    byte[] actual = new byte[1];

                    while (fileStream.Read(actual, 0, actual.Length) > 0)
                    {
                        if (actual[0] == 0)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, "ファイルの読み込みに失敗しました。\n" + ex.Message, 2);
            }

            // An empty file, a file with no zero byte and a file that could not be opened all
            // return true.
            return true;
        }

        /// <summary>
        /// テキストファイルの内容を返す
        /// </summary>
        /// <param name="filePath">テキストファイルのパス</param>
        /// <returns>テキストファイルの中身</returns>
        public static string ReadTextFile(string filePath)
        {
            try
            {
                // With no encoding argument StreamReader assumes UTF-8 and switches if it detects
                // a byte-order mark.
                using (StreamReader sr = new StreamReader(filePath))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, "[" + filePath + "]テキストファイルの読み込みに失敗しました。\n" + ex.Message, 2);
            }

            // An empty string comes back both for an empty file and after a logged failure, so the
            // result alone doesn't distinguish them.
            return string.Empty;
        }

        /// <summary>
        /// バイナリファイルの内容を返す(asciiファイルへの使用は推奨しません)
        /// </summary>
        /// <param name="filePath">テキストファイルのパス</param>
        /// <returns>バイナリファイルの中身</returns>
        public static byte[] ReadBinaryData(string filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, "[" + filePath + "]バイナリファイルの読み込みに失敗しました。\n" + ex.Message, 2);
            }

            // On failure a one-element zero array is returned, not null or an empty array.
            return new byte[1];
        }

        /// <summary>
        /// binary配列をString型に変換
        /// </summary>
        /// <param name="bytes">変換するbin配列</param>
        /// <returns>変換したString型データ</returns>
        public static string BinaryArrayToBase64(byte[] bytes)
        {
            // Stays empty when the conversion throws, for instance when bytes is null.
            string body = string.Empty;  // 値
            try
            {
                // バイト配列を文字列型Base64に変換
                body = Convert.ToBase64String(bytes);
            }
            catch (Exception ex)
            {
                // 変換に失敗した場合エラー文表示
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, "バイト配列からBase64への変換に失敗しました。\n" + ex.Message, 2);
            }

            return body;
        }

        /// <summary>
        /// ファイルを読み取り専用にする
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>成功時「true」</returns>
        public static bool SetReadOnly(string filePath)
        {
            try
            {
                // OR adds the flag while keeping every other attribute; on a file that is already
                // read-only it changes nothing.
                FileAttributes fa = File.GetAttributes(filePath);
                fa |= FileAttributes.ReadOnly;
                File.SetAttributes(filePath, fa);
            }
            catch (Exception ex)
            {
                // Logged at Critical with the stack trace, where the other helpers log the message
                // at Error.
                ConetLog.Print(LogLevels.Critical, LogTypes.AldaTia, "[" + filePath + "]へ読み取り専用属性の追加に失敗しました。\n" + ex.StackTrace, 2);
                return false;
            }

            return true;
        }

        /// <summary>
        /// ファイルの読み取り専用属性を削除する
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>成功時「true」</returns>
        public static bool RemoveReadOnlyAttributes(string filePath)
        {
            try
            {
                FileAttributes fa = File.GetAttributes(filePath);
                // XOR runs only after the flag is confirmed set, so it can only clear the bit; a
                // file that wasn't read-only returns true without being touched.
                if ((fa & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    fa = fa ^ FileAttributes.ReadOnly;
                    File.SetAttributes(filePath, fa);
                }

                return true;
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, "読み取り専用属性の削除に失敗しました。\n" + ex.Message, 2);
                return false;
            }
        }

        #endregion

        #region File Ope

        /// <summary>
        /// ファイルの移動
        /// </summary>
        /// <param name="sourcePath">送り出し元パス</param>
        /// <param name="destPath">送り先パス</param>
        /// <returns>正常終了なら「true」</returns>
        public static bool Move(string sourcePath, string destPath)
        {
            // An existing destination, file or directory, is removed through Delete first so the
            // move has a free target; Delete's result is ignored and any remaining obstacle
            // surfaces as an exception from the move.
            try
            {
                // 移動先が既に存在する場合は削除
                if (File.Exists(destPath) || Directory.Exists(destPath))
                {
                    Delete(destPath);
                }

                // Directory.Move accepts a file or a directory as the source, so this single call
                // covers both cases.
                Directory.Move(sourcePath, destPath);
                return true;
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Warning, LogTypes.AldaTia, ex.ToString(), 2);
            }

            // Any failure, including a missing source, is logged at Warning and returns false; by
            // then the old destination may already have been deleted.
            return false;
        }

        /// <summary>
        /// ファイル及びフォルダのコピー
        /// </summary>
        /// <param name="sourcePath">送り出し元パス</param>
        /// <param name="destDirPath">送り先ディレクトリパス</param>
        /// <param name="overwrite">真の場合は、同じ名前のファイルがあったとき、それに上書きする</param>
        /// <returns>正常終了時「true」</returns>
        public static bool Copy(string sourcePath, string destDirPath, bool overwrite = false)
        {
            // For a file source destDirPath is used as the full destination file path, not a
            // folder; File.Copy throws when that target exists and overwrite is false.
            try
            {
                if (File.Exists(sourcePath))
                {
                    File.Copy(sourcePath, destDirPath, overwrite);
                    return true;
                }
                else if (Directory.Exists(sourcePath))
                {
                    // コピー先のディレクトリがなければ作成する
                    Directory.CreateDirectory(destDirPath);
                    // Copies the source directory's attributes onto the created or already
                    // existing destination directory.
                    File.SetAttributes(destDirPath, File.GetAttributes(sourcePath));

                    // コピー元のディレクトリにあるファイルをコピー
                    var files = Directory.GetFiles(sourcePath);
                    // Files are copied before subdirectories; the first failed item stops the walk
                    // and returns false, leaving everything copied so far in place.
                    foreach (var file in files)
                    {
                        if (!Copy(file, Path.Combine(destDirPath, Path.GetFileName(file)), overwrite))
                        {
                            return false;
                        }
                    }

                    // コピー元のディレクトリにあるディレクトリを再帰的にコピー
                    var dirs = Directory.GetDirectories(sourcePath);
                    foreach (string dir in dirs)
                    {
                        var dirInfo = new DirectoryInfo(dir);
                        if (!Copy(dir, Path.Combine(destDirPath, dirInfo.Name), overwrite))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Warning, LogTypes.AldaTia, ex.ToString(), 2);
            }

            // A source that is neither an existing file nor a directory returns false without a
            // log entry.
            return false;
        }

        /// <summary>
        /// ファイルの削除
        /// </summary>
        /// <param name="path">削除対象のファイルパス</param>
        /// <returns>正常終了なら「true」</returns>
        public static bool Delete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // File.Delete throws on a read-only file, so the flag is cleared first.
                    FileAttributes fa = File.GetAttributes(path);

                    if ((fa & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        fa = fa ^ FileAttributes.ReadOnly;
                        File.SetAttributes(path, fa);
                    }

                    File.Delete(path);
                    return true;
                }
                else if (Directory.Exists(path))
                {
                    // The recursive flag removes the directory together with everything beneath
                    // it.
                    Directory.Delete(path, true);
                    return true;
                }
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Warning, LogTypes.AldaTia, ex.ToString(), 2);
            }

            // A path that doesn't exist returns false, the same as a logged failure.
            return false;
        }

        /// <summary>
        /// ファイルを開いて、BitmapImageを作成する
        /// </summary>
        /// <param name="filePath">ファイルのパス</param>
        /// <returns>作成したBitmapImage</returns>
        public static BitmapImage CreateBitmapImage(string filePath)
        {
            try
            {
                using (var imageStream = File.OpenRead(filePath))
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad makes EndInit decode the whole image into memory, which lets the
                    // using block dispose the stream as the bitmap is returned.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = imageStream;
                    bitmap.EndInit();
                    return bitmap;
                }
            }
            catch (Exception)
            {
                // Any failure returns null without logging.
                return null;
            }
        }

        /// <summary>
        /// 区切りファイルのリスト化
        /// </summary>
        /// <param name="filePath">リスト化したいファイルのパス</param>
        /// <param name="splitChar">区切り文字</param>
        /// <returns>リスト化されたファイルデータ</returns>
        public static IList<IList<string>> ReadSeparatedFile(string filePath, char splitChar = ',')
        {
            // Each line becomes one inner list of fields split on splitChar with no quote
            // handling, e.g. "a,b,,c" gives a, b, empty, c and an empty line gives one empty
            // field.
            List<IList<string>> returnStringList = new List<IList<string>>();

            // A missing file returns an empty list without logging.
            if (!File.Exists(filePath))
            {
                return returnStringList;
            }

            try
            {
                // Reads the file as UTF-8; if an exception occurs mid-file, the rows read before
                // it are still returned.
                using (StreamReader streamReader = new StreamReader(filePath, System.Text.Encoding.GetEncoding("utf-8")))
                {
                    string lineStr = string.Empty;

                    while ((lineStr = streamReader.ReadLine()) != null)
                    {
                        IList<string> lineStrArray = lineStr.Split(splitChar).ToList();

                        // データが無い場合は処理しない
                        if (lineStrArray.Count == 0)
                        {
                            continue;
                        }

                        returnStringList.Add(lineStrArray);
                    }
                }
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, ex.ToString(), 2);
            }

            return returnStringList;
        }

        /// <summary>
        /// PDFのページ数取得
        /// </summary>
        /// <param name="filePath">PDFファイルのパス</param>
        /// <returns>ファイルのページ数</returns>
        public static int GetPdfPages(string filePath)
        {
            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                using (StreamReader streamReader = new StreamReader(fileStream))
                {
                    // Counts page objects by matching /Type /Page followed by any character other
                    // than s, so page-tree nodes are excluded: "/Type/Page/Parent" counts, "/Type
                    // /Pages" does not. The whole file is read as text first.
                    Regex regexPdf = new Regex(@"/Type\s*/Page[^s]");
                    MatchCollection matchCollectionPdf = regexPdf.Matches(streamReader.ReadToEnd());
                    return matchCollectionPdf.Count;
                }
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, "PDFのページ数取得処理で例外が発生。 " + ex.ToString(), 2);
                // Returns 0 on failure, the same value as a file with no matching text.
                return 0;
            }
        }

        /// <summary>
        /// Pdfファイルを1ページ目から表示する
        /// </summary>
        /// <param name="filePath">PDFファイルのパス</param>
        public static void OpenPdf(string filePath)
        {
            // OpenPdfPage returns false only when the registry lookup or launch throws; the
            // document path itself is then passed to Execute.
            if (!FileHelper.OpenPdfPage(filePath, 1))
            {
                // Acrobat起動が見つからなかったら、既存方式で開く
                FileHelper.Execute(filePath, string.Empty);
            }
        }

        /// <summary>
        /// Pdfファイルをページ指定して開く
        /// </summary>
        /// <param name="filePath">PDFファイルのパス</param>
        /// <param name="page">指定ページ番号</param>
        /// <returns>成功時「true」</returns>
        public static bool OpenPdfPage(string filePath, int page)
        {
            // Acrobat起動のパスを取得する
            string executablePath;
            // Declared outside the try so finally can close whichever registry key was opened.
            Microsoft.Win32.RegistryKey subKey = null;
            try
            {
                // Acrobatの起動パスを取得する
                subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Acrobat.exe");
                // Falls back to the second App Paths entry when the first is missing; if both are
                // missing subKey stays null, the GetValue call below throws and the catch returns
                // false.
                if (subKey == null)
                {
                    // Acrobat Readerの起動パスを取得する
                    subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe");
                }

                // The key's default, unnamed value holds the executable path.
                executablePath = Convert.ToString(subKey.GetValue(string.Empty));
                // Builds arguments such as /A "page=3" "C:\docs\a.pdf", with quotes keeping paths
                // that contain spaces intact. Execute's own result is not checked, so true below
                // means the executable path was read, not that a viewer started.
                string args = string.Format("/A \"page={0}\" \"{1}\"", page, filePath);

                // Acrobat(または 無料のReader)実行
                Execute(executablePath, args);
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, ex.ToString(), 2);
                return false;
            }
            finally
            {
                if (subKey != null)
                {
                    // Runs on both the success and failure paths, so the registry handle is
                    // released either way.
                    subKey.Close();
                }

                subKey = null;
            }

            // 正常終了
            return true;
        }

        /// <summary>
        /// ファイルのパスを元にプロセスを非同期実行する
        /// </summary>
        /// <param name="filePath">プロセスのファイルパス</param>
        /// <param name="arguments">プロセスに渡す引数</param>
        /// <returns>成功時「true」</returns>
        public static bool Execute(string filePath, string arguments = "")
        {
            // ファイルが存在しなければ終了
            if (!File.Exists(filePath))
            {
                // A path that isn't an existing file returns false before any launch is attempted,
                // so bare command names cannot be started here.
                return false;
            }

            // プロセスの起動情報を作成
            var startInfo = new System.Diagnostics.ProcessStartInfo();

            try
            {
                // ウィンドウを作成しない
                startInfo.CreateNoWindow = true;

                // プロセスファイルパス
                startInfo.FileName = filePath;

                // 引数
                startInfo.Arguments = arguments;

                // プロセス起動
                System.Diagnostics.Process.Start(startInfo);

                // Returns as soon as the process has been started, without waiting for it.
                return true;
            }
            catch (System.ComponentModel.Win32Exception we)
            {
                // Native error code 1223 from the launch is counted as success and not logged;
                // other Win32 errors are logged and return false.
                if (we.NativeErrorCode == 1223)
                {
                    return true;
                }

                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, we.ToString(), 2);
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, ex.ToString(), 2);
            }

            return false;
        }

        /// <summary>
        /// ファイルのパスを元にプロセスを実行する
        /// </summary>
        /// <param name="filePath">プロセスのファイルパス</param>
        /// <param name="winStyle">ウィンドウ表示形式</param>
        /// <returns>プロセスの戻り値</returns>
        public static int SynchronismExecute(string filePath, System.Diagnostics.ProcessWindowStyle winStyle)
        {
            // Delegates to the three-argument overload with no arguments.
            return SynchronismExecute(filePath, winStyle, string.Empty);
        }

        /// <summary>
        /// ファイルのパスと引数を渡して、プロセスの実行完了を待つ
        /// </summary>
        /// <param name="filePath">プロセスファイルのパス</param>
        /// <param name="winStyle">ウィンドウ表示形式</param>
        /// <param name="arguments">引数</param>
        /// <returns>プロセスの戻り値</returns>
        public static int SynchronismExecute(string filePath, System.Diagnostics.ProcessWindowStyle winStyle, string arguments)
        {
            // ファイルが存在しなければ終了値を返す
            if (!File.Exists(filePath))
            {
                // -1 is returned for a missing file and for a failure, and a process that itself
                // exits with -1 gives the same value.
                return -1;
            }

            // プロセスの起動情報を作成
            var startInfo = new System.Diagnostics.ProcessStartInfo();

            // Blocks the calling thread until the started process exits, then returns its exit
            // code.
            try
            {
                // プロセスウィンドウのスタイルを代入
                startInfo.WindowStyle = winStyle;
                // CreateNoWindow is set together with the chosen WindowStyle.
                startInfo.CreateNoWindow = true;

                // プロセスファイルパス
                startInfo.FileName = filePath;

                // 引数
                startInfo.Arguments = arguments;

                // プロセス起動
                System.Diagnostics.Process execute = System.Diagnostics.Process.Start(startInfo);

                // プロセスの終了完了まで待つ
                execute.WaitForExit();

                // プロセスの戻り値を返す
                return execute.ExitCode;
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, ex.ToString(), 2);
            }

            return -1;
        }

        /// <summary>
        /// ファイルかフォルダのサイズを取得
        /// </summary>
        /// <param name="path">対象のファイルかフォルダのパス</param>
        /// <returns>容量（Byte）</returns>
        public static long GetSize(string path)
        {
            // Files report their length and directories are summed recursively; a path that is
            // neither returns 0. There is no exception handling, so an inaccessible subfolder
            // throws to the caller.
            if (File.Exists(path))
            {
                var pathInfo = new FileInfo(path);
                return pathInfo.Length;
            }
            else if (Directory.Exists(path))
            {
                var pathInfo = new DirectoryInfo(path);
                return GetDirectorySize(pathInfo);
            }

            return 0;
        }

        /// <summary>
        /// フォルダのサイズを取得
        /// </summary>
        /// <param name="dirInfo">対象のフォルダ情報</param>
        /// <returns>フォルダサイズ</returns>
        public static long GetDirectorySize(DirectoryInfo dirInfo)
        {
            // Adds every file directly in dirInfo, then recurses into each subdirectory: 100 bytes
            // at the top plus a subfolder holding 50 and 25 gives 175.
            long size = 0;

            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                size += fileInfo.Length;
            }

            foreach (DirectoryInfo loopDirInfo in dirInfo.GetDirectories())
            {
                size += GetDirectorySize(loopDirInfo);
            }

            return size;
        }

        /// <summary>
        /// ファイル名の不正文字を置き換え
        /// </summary>
        /// <param name="name">置き換え対象の文字列</param>
        /// <param name="replaceChar">置き換え文字</param>
        /// <returns>不正文字を置き換えた文字列</returns>
        public static string ReplaceInvalidFileName(string name, char replaceChar)
        {
            // The invalid set comes from the platform through Path.GetInvalidFileNameChars.
            char[] invalidChar = Path.GetInvalidFileNameChars();

            // ファイル名に「ファイル名に使用できない文字」が存在したら置換する
            if (name.IndexOfAny(invalidChar) >= 0)
            {
                // Each invalid character is replaced in turn, e.g. "a:b?c" with '_' becomes
                // "a_b_c"; the IndexOfAny test skips the loop when nothing needs replacing.
                foreach (char oneChar in invalidChar)
                {
                    name = name.Replace(oneChar, replaceChar);
                }
            }

            return name;
        }

        /// <summary>
        /// 指定されたフォルダパス、ファイルパスから重複しない絶対ファイルパスを生成する
        /// </summary>
        /// <param name="folderPath">フォルダパス</param>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>重複しないファイルパス</returns>
        public static string CreateUniqueFilePath(string folderPath, string filePath)
        {
            // When the folder doesn't exist, filePath is returned unchanged.
            if (!Directory.Exists(folderPath))
            {
                return filePath;
            }

            // 指定フォルダ直下のファイルパスリスト取得
            List<string> docmentFolder = new List<string>();
            // Only files directly inside folderPath are listed, not those in subfolders.
            docmentFolder.AddRange(System.IO.Directory.GetFiles(folderPath));

            // もし指定されたファイルパスが、出力されるファイルパスと同じ場合
            if (docmentFolder.Any(x => filePath.Equals(x)))
            {
                // 指定フォルダ直下のファイルのまでのパスから、重複しないファイルパスを生成する
                var fileNameList = docmentFolder
                    .Where(x => Path.GetExtension(x) == Path.GetExtension(filePath))
                    .Select(x => Path.GetFileNameWithoutExtension(x)).ToList();

                // Reached only when filePath exactly equals a listed path under ordinal,
                // case-sensitive comparison, so it has to be in the form Directory.GetFiles
                // returns. StringHelper.CreateUniqueName gets the base name plus the base names of
                // files sharing its extension, and its result with the original extension is
                // joined to folderPath.
                var fileName = StringHelper.CreateUniqueName(Path.GetFileNameWithoutExtension(filePath), fileNameList);
                filePath = Path.Combine(folderPath, fileName + Path.GetExtension(filePath));
            }

            return filePath;
        }

        /// <summary>
        /// XMLファイルのハッシュ値整合性チェック
        /// </summary>
        /// <param name="filePath">XMLファイルのパス</param>
        /// <returns>チェック結果ハッシュ種別</returns>
        public static CheckXmlFileHashResultType CheckXmlFileHash(string filePath)
        {
            // A null XmlResolver stops the document from fetching external resources such as DTDs
            // while loading.
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            try
            {
                // Loads straight from the path, not through OpenXml, and without
                // PreserveWhitespace, matching how Serialize reloads the file when computing the
                // hash.
                document.Load(filePath);

                // DocmentElement 取得
                XmlElement rootElememt = document.DocumentElement;
                XmlNodeList nodeList = rootElememt.GetElementsByTagName("fileHash");
                string hash = string.Empty;
                // GetValue searches all descendants and takes the first fileHash element's text;
                // hash stays empty when that element is absent or has no content.
                FileHelper.GetValue(rootElememt, "fileHash", ref hash);

                // ハッシュ値の記録がないとき
                if (string.IsNullOrEmpty(hash))
                {
                    return CheckXmlFileHashResultType.Non;
                }

                // ハッシュ値自身のみ取り除いたルート要素のハッシュ値を計算
                string calcHash = StringHelper.ComputeHash(rootElememt.InnerText.Replace(hash, string.Empty));
                // Stripping the stored hash from the root's InnerText leaves the text Serialize
                // hashed before it appended fileHash; StringHelper.ComputeHash has to produce the
                // same string form that was stored for the comparison to match.
                if (hash != calcHash)
                {
                    // 改ざんの可能性あり
                    return CheckXmlFileHashResultType.Mismatch;
                }
            }
            catch
            {
                // 読み込めない場合も不一致扱い
                return CheckXmlFileHashResultType.Mismatch;
            }

            // Reached only when the recomputed hash equals the stored one; load or hashing
            // failures return Mismatch, not Non.
            return CheckXmlFileHashResultType.Match;
        }

        /// <summary>
        /// XmlElement より要素を取得する
        /// </summary>
        /// <param name="element">親XmlElement</param>
        /// <param name="name">取得要素名</param>
        /// <param name="value">取得要素値</param>
        /// <returns>要素取得確認 [true:要素取得確認/false:要素無]</returns>
        public static bool GetValue(XmlElement element, string name, ref string value)
        {
            // 指定された要素名を元に、該当の子要素を取得
            XmlNodeList nodeList = element.GetElementsByTagName(name);

            // 指定要素名の子要素はあるか？
            if (IsValue(nodeList))
            {
                // 値を取得
                value = nodeList.Item(0).FirstChild.Value;
                // FirstChild.Value is the text of a text-node child; only the first matching
                // element in document order is used, and true is returned even when that value is
                // null.
                return true;
            }

            // value is left untouched when nothing is found, so callers initialise it beforehand.
            return false;
        }

        /// <summary>
        /// 子要素が存在し、null場合はfalseを返す
        /// </summary>
        /// <param name="nodeList">チェック対象の子要素リスト</param>
        /// <returns>要素取得確認 [true:要素取得確認/false:要素無]</returns>
        public static bool IsValue(XmlNodeList nodeList)
        {
            // False when no element matched or the first match is empty, like <fileHash/>, so
            // GetValue never dereferences a missing child.
            if (nodeList.Count <= 0
                 || nodeList.Item(0).FirstChild == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// XMLファイルから対象バージョンを取得
        /// </summary>
        /// <param name="filePath">XMLファイルのパス</param>
        /// <returns>XMLファイルのバージョン</returns>
        public static Version GetXmlFileVersion(string filePath)
        {
            // Xmlファイル設定
            XmlDocument document = new XmlDocument();
            // As in CheckXmlFileHash, external resources are not resolved while loading.
            document.XmlResolver = null;
            Version returnVersion = null;

            try
            {
                // XmlファイルのDocumentロード
                using (Stream stream = OpenXml(filePath))
                {
                    // OpenXml lets gzip-compressed files load here the same as plain XML; the
                    // using disposes the stream once the document is in memory.
                    document.Load(stream);
                }

                // RootElement 確定
                XmlElement rootElememt = document.DocumentElement;

                // バージョン要素を取得
                XmlNodeList nodeFileVer = rootElememt.GetElementsByTagName("fileVersion");
                string fileVerText = string.Empty;

                // バージョン取得
                FileHelper.GetValue(rootElememt, "fileVersion", ref fileVerText);
                // Version parses text like "1.2" into Major 1 and Minor 2; the empty string left
                // by a missing fileVersion element throws, and null is returned.
                returnVersion = new Version(fileVerText);
            }
            catch
            {
                // Any failure returns null.
                return returnVersion;
            }

            return returnVersion;
        }

        /// <summary>
        /// シリアライズ
        /// </summary>
        /// <typeparam name="T">テンプレートタイプ</typeparam>
        /// <param name="serializeObject">シリアライズオブジェクト</param>
        /// <param name="filePath">シリアライズ保存先</param>
        /// <param name="format">形式</param>
        /// <param name="fileVersion">ファイルバージョン</param>
        /// <param name="toolVersion">ツールバージョン</param>
        /// <param name="password">パスワード(EncryptoBinaryモードのみ)</param>
        /// <returns>成功時「true」</returns>
        public static bool Serialize<T>(T serializeObject, string filePath, SerializeFormat format = SerializeFormat.Xml, Version fileVersion = null, string toolVersion = null, string password = null)
        {
            // Passes null knownTypes, so only the object's own runtime type is known to the
            // serializer.
            return FileHelper.Serialize<T>(serializeObject, null, filePath, format, fileVersion, toolVersion, password);
        }

        /// <summary>
        /// シリアライズ（継承先デシリアライズに対応する場合はknownTypesを指定すること）
        /// </summary>
        /// <typeparam name="T">テンプレートタイプ</typeparam>
        /// <param name="serializeObject">シリアライズオブジェクト</param>
        /// <param name="knownTypes">継承先タイプリスト</param>
        /// <param name="filePath">シリアライズ保存先</param>
        /// <param name="format">形式</param>
        /// <param name="fileVersion">ファイルバージョン</param>
        /// <param name="toolVersion">ツールバージョン</param>
        /// <param name="password">パスワード(EncryptoBinaryモードのみ)</param>
        /// <returns>成功時「true」</returns>
        public static bool Serialize<T>(T serializeObject, List<Type> knownTypes, string filePath, SerializeFormat format = SerializeFormat.Xml, Version fileVersion = null, string toolVersion = null, string password = null)
        {
            try
            {
                // The contract is built from the object's runtime type rather than T, so a derived
                // instance is written under its own contract; a null object throws here and ends
                // in the catch as false.
                DataContractSerializer serializer = (knownTypes == null) ? new DataContractSerializer(serializeObject.GetType()) : new DataContractSerializer(serializeObject.GetType(), knownTypes);

                // ファイル操作開始
                switch (format)
                {
                    case SerializeFormat.Xml: // プロジェクトファイル以外
                    case SerializeFormat.ProtectedXml:
                    case SerializeFormat.Gzip:
                        // All three XML-based formats first write plain indented XML; versions,
                        // hash and compression are added afterwards by reopening the file.
                        // FileMode.Create truncates any existing file.
                        using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true };
                            using (XmlWriter writer = XmlWriter.Create(stream, settings))
                            {
                                serializer.WriteObject(writer, serializeObject);
                            }
                        }
                        break;
                    case SerializeFormat.Binary:
                        using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            // Uses the binary XML dictionary encoding, which Deserialize reads
                            // back through XmlDictionaryReader.CreateBinaryReader.
                            using (System.Xml.XmlDictionaryWriter writer = System.Xml.XmlDictionaryWriter.CreateBinaryWriter(stream))
                            {
                                serializer.WriteObject(writer, serializeObject);
                            }
                        }
                        break;
                    case SerializeFormat.EncryptoBinary:
                        // RijndaelManaged defaults to a 256-bit key and a 128-bit block, so
                        // GenerateKeyFromPassword yields a 32-byte key and a 16-byte IV.
                        using (RijndaelManaged rijndael = new RijndaelManaged())
                        {
                            byte[] key, iv;

                            // パスワードからキーを作る
                            FileHelper.GenerateKeyFromPassword(password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);

                            // 暗号化処理
                            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                // The stream order file, crypto, binary XML writer is mirrored in
                                // Deserialize; disposing the crypto stream writes the final padded
                                // block before the file closes.
                                using (CryptoStream cryptoStream = new CryptoStream(stream, rijndael.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                                {
                                    using (System.Xml.XmlDictionaryWriter writer = System.Xml.XmlDictionaryWriter.CreateBinaryWriter(cryptoStream))
                                    {
                                        serializer.WriteObject(writer, serializeObject);
                                    }
                                }
                            }
                        }

                        break;
                    default:
                        // Any other format throws, which the catch logs and turns into false.
                        throw new Exception("シリアライズの形式にXml, Binary, ProtectedXml, EncryptoBinary以外の値が設定されました。");
                }

                // 各ファイル形式個別にバージョンとハッシュ値を付与
                if (format == SerializeFormat.Binary || format == SerializeFormat.EncryptoBinary)
                {
                    // バイナリ形式の場合はここで処理終了
                    return true;
                }
                else if (fileVersion == null && toolVersion == null && format != SerializeFormat.ProtectedXml && format != SerializeFormat.Gzip)
                {
                    // Plain Xml with neither version supplied is finished after the first write;
                    // ProtectedXml and Gzip always continue because they need the hash or
                    // compression step.
                    return true;
                }

                // 書き出したファイルに改行、インデント付きで追記するためにXmlDocumentで開きなおす
                XmlDocument document = new XmlDocument();
                // PreserveWhitespace keeps the serializer's indentation when the document is saved
                // again.
                document.PreserveWhitespace = true;
                document.Load(filePath);

                if (fileVersion != null)
                {
                    // ファイルバージョンを記入
                    XmlElement fileVertXmlElementVersion = document.CreateElement("fileVersion");
                    fileVertXmlElementVersion.InnerText = fileVersion.ToString();
                    // Version elements are appended as the last children of the root, after the
                    // serialized members.
                    document.DocumentElement.AppendChild(fileVertXmlElementVersion);
                }

                if (toolVersion != null)
                {
                    // ツールバージョンを記入
                    XmlElement fileVertXmlElementVersion = document.CreateElement("toolVersion");
                    fileVertXmlElementVersion.InnerText = toolVersion;
                    document.DocumentElement.AppendChild(fileVertXmlElementVersion);
                }

                // プロテクト指定時は、ハッシュ値を記入する
                if (format == SerializeFormat.ProtectedXml)
                {
                    // ハッシュ値付与前のハッシュ値を算出
                    document.Save(filePath);
                    // The document is saved and reloaded without PreserveWhitespace so the hashed
                    // InnerText is what CheckXmlFileHash will see when it loads the file; versions
                    // were appended before this point and are covered by the hash.
                    XmlDocument hashDocument = new XmlDocument();
                    hashDocument.Load(filePath);
                    string hash = StringHelper.ComputeHash(hashDocument.DocumentElement.InnerText);

                    XmlElement hashElement = document.CreateElement("fileHash");
                    hashElement.InnerText = hash;
                    // fileHash is appended last, and its text is exactly what CheckXmlFileHash
                    // strips out before recomputing.
                    document.DocumentElement.AppendChild(hashElement);
                }

                // ファイル記入物完成
                document.Save(filePath);

                // gzip 形式は書き上がった XML を圧縮して置き換える
                if (format == SerializeFormat.Gzip)
                {
                    // The finished XML is read back whole and the same path is overwritten with
                    // its gzip-compressed bytes, which OpenXml later recognises by the gzip
                    // signature.
                    var xml = File.ReadAllBytes(filePath);
                    using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (GZipStream gzip = new GZipStream(stream, CompressionMode.Compress))
                    {
                        gzip.Write(xml, 0, xml.Length);
                    }
                }

                // Only the Gzip format is compressed; ProtectedXml output stays plain XML.
                return true;
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.AldaTia, ex.ToString(), 2);
                // Any exception, including one after the first write, returns false, and a partly
                // written file may remain on disk.
                return false;
            }
        }

        /// <summary>
        /// デシリアライズ
        /// </summary>
        /// <typeparam name="T">テンプレートタイプ</typeparam>
        /// <param name="filename">ファイル名</param>
        /// <param name="format">ファイル形式</param>
        /// <param name="checkFileVersion">チェックバージョン</param>
        /// <param name="password">パスワード(EncryptoBinaryモードのみ)</param>
        /// <returns>デシリアライズオブジェクト</returns>
        public static object Deserialize<T>(string filename, SerializeFormat format = SerializeFormat.Xml, Version checkFileVersion = null, string password = "")
        {
            // The error code from the ref overload is discarded; the returned object is null
            // whenever reading failed.
            object result = null;
            Deserialize<T>(filename, ref result, format, checkFileVersion, password);

            return result;
        }

        /// <summary>
        /// デシリアライズ（継承先デシリアライズに対応する場合はknownTypesを指定すること）
        /// </summary>
        /// <typeparam name="T">テンプレートタイプ</typeparam>
        /// <param name="filename">ファイル名</param>
        /// <param name="knownTypes">継承先タイプリスト</param>
        /// <param name="format">ファイル形式</param>
        /// <param name="checkFileVersion">チェックバージョン</param>
        /// <param name="password">パスワード(EncryptoBinaryモードのみ)</param>
        /// <returns>デシリアライズオブジェクト</returns>
        public static object Deserialize<T>(string filename, List<Type> knownTypes, SerializeFormat format = SerializeFormat.Xml, Version checkFileVersion = null, string password = "")
        {
            // Same as above with knownTypes forwarded; the error code is discarded.
            object result = null;
            Deserialize<T>(filename, ref result, knownTypes, format, checkFileVersion, password);

            return result;
        }

        /// <summary>
        /// デシリアライズ
        /// </summary>
        /// <typeparam name="T">テンプレートタイプ</typeparam>
        /// <param name="filename">ファイル名</param>
        /// <param name="deserializeResult">デシリアライズオブジェクト</param>
        /// <param name="format">ファイル形式</param>
        /// <param name="checkFileVersion">チェックバージョン</param>
        /// <param name="password">パスワード(EncryptoBinaryモードのみ)</param>
        /// <returns>成功時「true」</returns>
        public static DeserializeErrors Deserialize<T>(string filename, ref object deserializeResult, SerializeFormat format = SerializeFormat.Xml, Version checkFileVersion = null, string password = "")
        {
            // Passes null knownTypes, so only T's own contract is accepted.
            return Deserialize<T>(filename, ref deserializeResult, null, format, checkFileVersion, password);
        }

        /// <summary>
        /// デシリアライズ（継承先デシリアライズに対応する場合はknownTypesを指定すること）
        /// </summary>
        /// <typeparam name="T">テンプレートタイプ</typeparam>
        /// <param name="filename">ファイル名</param>
        /// <param name="deserializeResult">デシリアライズオブジェクト</param>
        /// <param name="knownTypes">継承先タイプリスト</param>
        /// <param name="format">ファイル形式</param>
        /// <param name="checkFileVersion">チェックバージョン</param>
        /// <param name="password">パスワード(EncryptoBinaryモードのみ)</param>
        /// <returns>成功時「true」</returns>
        public static DeserializeErrors Deserialize<T>(string filename, ref object deserializeResult, List<Type> knownTypes, SerializeFormat format = SerializeFormat.Xml, Version checkFileVersion = null, string password = "")
        {
            // エラー種別初期化
            DeserializeErrors serializeErrors = DeserializeErrors.Unknown;

            try
            {
                // Reads against T's contract, so files written from a derived runtime type need
                // that type listed in knownTypes.
                DataContractSerializer deserializer = (knownTypes == null) ? new DataContractSerializer(typeof(T)) : new DataContractSerializer(typeof(T), knownTypes);

                // ファイル操作開始
                if (format == SerializeFormat.Xml || format == SerializeFormat.ProtectedXml || format == SerializeFormat.Gzip)
                {
                    // プロテクト指定時は、はじめにハッシュ値の整合性チェックしておく
                    if (format == SerializeFormat.ProtectedXml)
                    {
                        // ハッシュ値の整合性確認
                        CheckXmlFileHashResultType result = FileHelper.CheckXmlFileHash(filename);

                        // ハッシュ値に一致しない場合は、読み込みを停止する（開示拒否）
                        if (result == CheckXmlFileHashResultType.Mismatch)
                        {
                            // A Mismatch, which also covers a file that couldn't be loaded, stops
                            // before any object is read and leaves deserializeResult unchanged.
                            serializeErrors = DeserializeErrors.DetectionProtected;
                            return serializeErrors;
                        }

                        // ハッシュ値の記録がない場合は、読み込みを停止する（開示拒否）
                        if (result == CheckXmlFileHashResultType.Non)
                        {
                            // A file without a stored fileHash is refused the same way.
                            serializeErrors = DeserializeErrors.FileHashNon;
                            return serializeErrors;
                        }
                    }

                    // ファイルバージョンの確認
                    if (checkFileVersion != null)
                    {
                        // When the version can't be read GetXmlFileVersion returns null, the
                        // property access below throws, and the catch reports
                        // DeserializeException.
                        Version getV = FileHelper.GetXmlFileVersion(filename);
                        // Minor is compared first and Major afterwards, so a major difference
                        // overwrites a minor one: file 2.3 against 1.5 first sets
                        // MinorFileVersionOldMismatch, then MajorFileVersionNewMismatch. Build and
                        // revision are ignored.
                        if (getV.Minor < checkFileVersion.Minor)
                        {
                            serializeErrors = DeserializeErrors.MinorFileVersionOldMismatch;
                        }
                        else if (getV.Minor > checkFileVersion.Minor)
                        {
                            serializeErrors = DeserializeErrors.MinorFileVersionNewMismatch;
                        }

                        if (getV.Major < checkFileVersion.Major)
                        {
                            serializeErrors = DeserializeErrors.MajorFileVersionOldMismatch;
                        }
                        else if (getV.Major > checkFileVersion.Major)
                        {
                            serializeErrors = DeserializeErrors.MajorFileVersionNewMismatch;
                        }
                    }

                    using (Stream stream = OpenXml(filename))
                    {
                        // The object is read even when a version mismatch was recorded, so the
                        // caller receives both the object and the mismatch code.
                        deserializeResult = deserializer.ReadObject(stream);

                        // Unknown at this point means no version problem was recorded, so it
                        // becomes Success.
                        if (serializeErrors == DeserializeErrors.Unknown)
                        {
                            serializeErrors = DeserializeErrors.Success;
                        }

                        return serializeErrors;
                    }
                }
                else if (format == SerializeFormat.Binary)
                {
                    // FileShare.None keeps other openers out while the file is read.
                    using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        using (System.Xml.XmlDictionaryReader reader = System.Xml.XmlDictionaryReader.CreateBinaryReader(stream, new System.Xml.XmlDictionaryReaderQuotas()))
                        {
                            deserializeResult = deserializer.ReadObject(reader);
                            serializeErrors = DeserializeErrors.Success;
                            return serializeErrors;
                        }
                    }
                }
                else if (format == SerializeFormat.EncryptoBinary)
                {
                    using (RijndaelManaged rijndael = new RijndaelManaged())
                    {
                        byte[] key, iv;

                        // パスワードからキーを作る
                        FileHelper.GenerateKeyFromPassword(password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);

                        // 復号処理
                        using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            // Mirrors the write side with the same derived key and IV; any
                            // exception from decryption or reading ends in the catch as
                            // DeserializeException.
                            using (CryptoStream cryptoStream = new CryptoStream(stream, rijndael.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                            {
                                using (System.Xml.XmlDictionaryReader reader = System.Xml.XmlDictionaryReader.CreateBinaryReader(cryptoStream, new System.Xml.XmlDictionaryReaderQuotas()))
                                {
                                    deserializeResult = deserializer.ReadObject(reader);
                                    serializeErrors = DeserializeErrors.Success;
                                    return serializeErrors;
                                }
                            }
                        }
                    }
                }

                // Reached only for a format that none of the branches above handle.
                throw new Exception("デシリアライズの形式にXml, Binary, ProtectedXml, EncryptoBinary以外の値が設定されました。");
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Warning, LogTypes.AldaTia, ex.ToString(), 2);
                // Every exception, including the one from a null file version, is logged at
                // Warning and mapped to DeserializeException.
                serializeErrors = DeserializeErrors.DeserializeException;
                return serializeErrors;
            }
        }

        /// <summary>
        /// デシリアライズ (out で結果を受け取る)
        /// </summary>
        public static DeserializeErrors Deserialize<T>(string filename, out object deserializeResult, SerializeFormat format = SerializeFormat.Xml, Version checkFileVersion = null)
        {
            // The out overloads take no password and pass string.Empty, so EncryptoBinary files
            // read through them must have been written with an empty password.
            return Deserialize<T>(filename, out deserializeResult, null, format, checkFileVersion);
        }

        /// <summary>
        /// デシリアライズ (out で結果を受け取る、継承先タイプリスト指定)
        /// </summary>
        public static DeserializeErrors Deserialize<T>(string filename, out object deserializeResult, List<Type> knownTypes, SerializeFormat format = SerializeFormat.Xml, Version checkFileVersion = null)
        {
            // An out parameter must be assigned before it can be passed on by ref, so it starts as
            // null.
            deserializeResult = null;
            return Deserialize<T>(filename, ref deserializeResult, knownTypes, format, checkFileVersion, string.Empty);
        }

        /// <summary>
        /// XMLファイルを開く (gzip 圧縮されていれば展開して読む)
        /// </summary>
        private static Stream OpenXml(string filePath)
        {
            // FileShare.Read lets other readers open the file at the same time; the caller owns
            // and disposes the returned stream.
            var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // Checks the two-byte gzip signature 0x1F 0x8B; && skips the second read when the
            // first byte differs, and an empty file reads -1 and counts as plain.
            var isGzip = stream.ReadByte() == 0x1F && stream.ReadByte() == 0x8B;
            // Rewinds so the XML reader or the decompressor starts at the first byte.
            stream.Position = 0;
            // Disposing the returned GZipStream also disposes the FileStream it wraps.
            return isGzip ? (Stream)new GZipStream(stream, CompressionMode.Decompress) : stream;
        }

        /// <summary>
        /// パスワードからキー生成
        /// </summary>
        /// <param name="password">パスワード</param>
        /// <param name="keySize">キーサイズ</param>
        /// <param name="key">キー</param>
        /// <param name="blockSize">ブロックサイズ</param>
        /// <param name="iv">IV</param>
        private static void GenerateKeyFromPassword(string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
        {
            // Salt
            var saltValue = Encoding.UTF8.GetBytes("SolriroSalt");

            // PBKDF2 with a fixed salt and 1000 iterations is deterministic, so the same password
            // always gives the same key and IV on write and on read; a null password throws here,
            // which Serialize reports as false.
            var generator = new Rfc2898DeriveBytes(password, saltValue, 1000);
            // Key and IV are taken from consecutive output of one generator, so both sides must
            // request them in this order and size: with the defaults, 32 key bytes, then 16 IV
            // bytes.
            key = generator.GetBytes(keySize / 8);
            iv = generator.GetBytes(blockSize / 8);
        }
        #endregion
    }
}
