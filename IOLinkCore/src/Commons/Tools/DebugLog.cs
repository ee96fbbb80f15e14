/*
 * Sends IOLink-tagged log lines to ConetLog and formats byte and word arrays as hex for those
 * lines. Output and OutputException always write. The D-prefixed methods carry
 * Conditional("DEBUG"), so in builds without DEBUG the compiler drops those calls along with the
 * evaluation of their arguments. DStartDebugStopWatch restarts one static stopwatch shared by all
 * callers, and DOutputDebugStopWatch reports the milliseconds since the latest restart, so the two
 * are meant to be called in that order.
 */
using System;
using System.Diagnostics;
using System.Linq;
using AldaTia.Logs;

namespace IOLinkCore.Commons.Tools
{
    /// <summary>
    /// IOLinkCoreのログ出力（ConetLogへ出力）
    /// </summary>
    public static class DebugLog
    {
        /// <summary>
        /// 処理時間計測用ストップウォッチ
        /// </summary>
        private static readonly Stopwatch debugStopWatch = new Stopwatch();

        /// <summary>
        /// ログ出力
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="level">ログレベル</param>
        public static void Output(string message, LogLevels level)
        {
            ConetLog.Print(level, LogTypes.IOLink, message, 2);
        }

        /// <summary>
        /// 例外のログ出力
        /// </summary>
        /// <param name="ex">例外</param>
        public static void OutputException(Exception ex)
        {
            // The whole ex.ToString() is logged at Exception level, so the type, message, inner
            // exceptions and stack trace all appear in one entry.
            ConetLog.Print(LogLevels.Exception, LogTypes.IOLink, ex.ToString(), 2);
        }

        /// <summary>
        /// デバッグビルド時のみのログ出力
        /// </summary>
        [Conditional("DEBUG")]
        public static void DOutput(string message, LogLevels level)
        {
            Output(message, level);
        }

        /// <summary>
        /// デバッグビルド時のみ：ストップウォッチを0から開始
        /// </summary>
        [Conditional("DEBUG")]
        public static void DStartDebugStopWatch(string message)
        {
            debugStopWatch.Restart();
            Output(message, LogLevels.Debug);
        }

        /// <summary>
        /// デバッグビルド時のみ：開始からの経過時間を出力
        /// </summary>
        [Conditional("DEBUG")]
        public static void DOutputDebugStopWatch(string message)
        {
            Output(string.Format("{0} {1}ms", message, debugStopWatch.ElapsedMilliseconds), LogLevels.Debug);
        }

        /// <summary>
        /// byte配列を16進文字列に変換（例: "0A 1B"）
        /// </summary>
        public static string ByteCodeToString(byte[] data)
        {
            // An empty array gives an empty string and null gives the text "null"; each byte
            // becomes two uppercase hex digits joined by single spaces.
            return data == null ? "null" : string.Join(" ", data.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// ushort配列を16進文字列に変換（例: "000A 1B2C"）
        /// </summary>
        public static string UShortCodeToString(ushort[] data)
        {
            return data == null ? "null" : string.Join(" ", data.Select(w => w.ToString("X4")));
        }
    }
}
