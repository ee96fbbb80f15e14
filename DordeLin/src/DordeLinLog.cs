/*
 * Sends messages at four severities to ConetLog under the DEV_DB type. Calls to every method
 * except PrintCritical are dropped from builds compiled without DEBUG.
 */
using System.Diagnostics;
using AldaTia.Logs;


namespace DordeLin {
	internal static class DordeLinLog {
		/// <summary>
		/// Without DEBUG at the call site, the whole call disappears, so the msg argument is not
		/// evaluated either.
		/// </summary>
		[Conditional("DEBUG")]
		public static void PrintInfo(object msg) {
			ConetLog.Print(LogLevels.INFO, LogTypes.DEV_DB, msg, 2);
		}

		[Conditional("DEBUG")]
		public static void PrintWarning(object msg) {
			ConetLog.Print(LogLevels.WARNING, LogTypes.DEV_DB, msg, 2);
		}

		[Conditional("DEBUG")]
		public static void PrintError(object msg) {
			ConetLog.Print(LogLevels.HIGH, LogTypes.DEV_DB, msg, 2);
		}

		/// <summary>
		/// Has no Conditional attribute, so critical messages still reach ConetLog in release
		/// builds.
		/// </summary>
		public static void PrintCritical(object msg) {
			ConetLog.Print(LogLevels.MAXIMUM, LogTypes.DEV_DB, msg, 2);
		}

		[Conditional("DEBUG")]
		public static void CounterStart(string name) {
		}

		[Conditional("DEBUG")]
		public static void CounterStop(string name) {
		}
	}
}
