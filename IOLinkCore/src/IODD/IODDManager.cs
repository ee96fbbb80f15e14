/*
 * Looks up error types in the IODD standard definitions file beside the executable. The file is
 * parsed on the first call that finds it, and the result is then kept on the shared Instance for
 * later lookups.
 */
using System;
using System.IO;
using TEConcept.IOLink.IODD;
using TEConcept.IOLink.IODD.Types;

namespace IOLinkCore.IODD
{
    /// <summary>
    /// IODD標準定義（IODD-StandardDefinitions1.1.xml）の参照
    /// </summary>
    public class IODDManager
    {
        /// <summary>
        /// 標準定義ファイル（実行ファイルのフォルダからの相対パス）
        /// </summary>
        private static readonly string StandardDefinitionsPath = Path.Combine("Iodd", "StandardDefinitions", "V11", "IODD-StandardDefinitions1.1.xml");

        private IOLinkDeviceDescription_t standardDefinitions;

        /// <summary>
        /// インスタンス
        /// </summary>
        public static IODDManager Instance { get; } = new IODDManager();

        /// <summary>
        /// 標準定義のエラー種別を取得（ファイルが無い、または該当が無い場合はnull）
        /// </summary>
        public ErrorType_t GetStandardDefinitionsErrorType(ushort errorCode, ushort additionalCode)
        {
            // While nothing has been parsed, each call checks for the file again, so a file added
            // later is picked up. A parse that yields null is also retried on the next call.
            if (standardDefinitions == null)
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StandardDefinitionsPath);
                if (!File.Exists(path))
                {
                    return null;
                }
                string errorText;
                standardDefinitions = IODDHandler_t.Parse(path, out errorText);
            }
            // Returns null when parsing gave nothing, when there is no error collection, or when
            // no entry matches the two codes.
            return standardDefinitions?.ErrorCollection?.GetErrorType(errorCode, additionalCode);
        }
    }
}
