/*
 * Defines log levels and log sources, and writes one tab-separated line per call to the debug
 * output. Once LogFilePath is set, each line also goes to a daily file in that folder. Print finds
 * the calling method from the stack, so wrappers pass a deeper frame to record their own caller. A
 * lock serializes the file writes, and I/O and permission errors there are only echoed to the
 * debug output.
 */
namespace AldaTia.Logs
{
    #region List of usings
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    #endregion

    /// <summary>
    /// ログレベル (同じレベルの別表記は同じ値)
    /// </summary>
    public enum LogLevels
    {
        /// <summary>
        /// Aliases share the value of the name they repeat, so comparisons treat them as the same
        /// level and formatting a level prints only one of its names.
        /// </summary>
        Debug = 0,
        DEBUG = Debug,
        Info = 1,
        INFO = Info,
        Information = Info,
        Warning = 2,
        Warn = Warning,
        WARN = Warning,
        WARNING = Warning,
        Error = 3,
        ERROR = Error,
        Err = Error,
        ERR = Error,
        HIGH = Error,
        Exception = 4,
        Critical = 5,
        CRIT = Critical,
        MAXIMUM = Critical,
        Fatal = 6,
    }

    /// <summary>
    /// ログ種別 (出力元の分類)
    /// </summary>
    public enum LogTypes
    {
        /// <summary>
        /// Members without a value continue from the one before, and aliases repeat it. So
        /// Application and APPLICATION are 0, Debug and DEBUG 1, Error and ERROR 2, UserOperation
        /// and UserOp 3, and Ethernet 4. Inserting a member renumbers everything after it.
        /// </summary>
        Application,
        APPLICATION = Application,
        Debug,
        DEBUG = Debug,
        Error,
        ERROR = Error,
        UserOperation,
        UserOp = UserOperation,
        Ethernet,
        AldaTia,
        EcatSystem,
        Communication,
        View,
        IOLink,
        CONFIG,
        Person,
        FILE,
        COMMON,
        ViewModel,
        Event,
        SystemError,
        Exception,
        METHODIN,
        Item,
        GUI,
        Fatal,
        Device,
        BusinessLogicError,
        DialogCommand,
        Designe,
        DEV_DB,
        COMM,
        System,
        Normal,
        ExceptionOccurrence,
        Console_LogFile,
        CloudApi,
        ApplicationError,
        ANY,
        S,
        Others,
        MethodCall,
        Ldc_Info,
        Trace,
        Scanner,
        HardwareDesignCheck,
        HardError,
        FUNCTION,
        DeviceComLog,
        ComDrivers,
    }

    /// <summary>
    /// アプリケーション共通ログ。LogFilePath のフォルダに日付ごとのファイルで出力する
    /// </summary>
    public static class ConetLog
    {
        #region Fields
        /// <summary>
        /// Guards the file append so that lines from different threads do not interleave within one
        /// file.
        /// </summary>
        private static readonly object lockObject = new object();
        #endregion

        #region Properties
        /// <summary>
        /// ログ出力先フォルダ (未設定の間はデバッグ出力のみ)
        /// </summary>
        public static string LogFilePath { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// ログ出力
        /// </summary>
        /// <param name="level">ログレベル</param>
        /// <param name="type">ログ種別</param>
        /// <param name="message">メッセージ (文字列、例外など)</param>
        /// <param name="frame">呼び出し元として記録するスタックフレームの深さ (1 = 直接の呼び出し元)</param>
        public static void Print(LogLevels level, LogTypes type, object message, int frame = 1)
        {
            var method = new StackFrame(frame).GetMethod();
            // Past the top of the stack GetMethod returns null, and the caller column is left
            // empty.
            var caller = method == null ? string.Empty : method.DeclaringType?.Name + "." + method.Name;
            // The columns are timestamp with milliseconds, level, type, Class.Method and message.
            // The message is formatted through ToString, so an exception writes its full text.
            var line = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff}\t{1}\t{2}\t{3}\t{4}", DateTime.Now, level, type, caller, message);
            System.Diagnostics.Debug.WriteLine(line);

            // Read once, so the emptiness check and the path used for writing see the same value.
            var folder = LogFilePath;
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }

            lock (lockObject)
            {
                try
                {
                    Directory.CreateDirectory(folder);
                    // The file is named after the current date in yyyyMMdd form, so each day gets
                    // its own file. Each call opens the file, appends and closes it.
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"), line + Environment.NewLine, Encoding.UTF8);
                }
                catch (IOException ex)
                {
                    // Only these two exceptions are swallowed; others thrown by the path or file
                    // calls reach the caller.
                    System.Diagnostics.Debug.WriteLine(ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// 条件が成立しないときにエラーとして記録する
        /// </summary>
        public static void Assert(bool condition, LogTypes type, string message)
        {
            if (!condition)
            {
                // Depth 2 records the method that called Assert rather than Assert itself.
                Print(LogLevels.Error, type, "Assert: " + message, 2);
            }
        }
        #endregion
    }
}
