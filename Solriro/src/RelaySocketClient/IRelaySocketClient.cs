using System.Collections.Generic;


namespace RelaySocketClient {
	/// <summary>IRelaySocketClient</summary>
	public interface IRelaySocketClient {
		/// <summary>オートセッションストップタイムアウト (sec)</summary>
		double AutoSessionStopTimeout { get; set; }

		/// <summary>セッション状態</summary>
		/// <value><list type="bullet">
		/// <item>SESSION_STOPPED</item>
		/// <item>SESSION_START_REQUESTING</item>
		/// <item>SESSION_STARTED</item>
		/// </list></value>
		ESessionState SessionStatus { get; }

		/// <summary>RelaySocketを初期化します</summary>
		/// <param name="notificationCallback">デリゲート</param>
		/// <param name="portNumber">ポートナンバー(16001~16020)</param>
		void InitializeASync(DRelaySocketNotification notificationCallback, int portNumber);

		 /// <summary>RelaySocketを初期化します</summary>
		 /// <param name="notificationCallback">デリゲート</param>
		 /// <param name="portNumber">ポートナンバー(16001~16020)</param>
		 /// <param name="proxyUser">プロキシユーザー名</param>
		 /// <param name="proxyPasswd">プロキシパスワード名</param>
		void InitializeASync(DRelaySocketNotification notificationCallback, int portNumber, string proxyUser, string proxyPasswd);

		/// <summary>プロセスを終了させる</summary>
		void KillASync();

		/// <summary>セッションスタート</summary>
		/// <param name="toDeviceId">対向デバイスID</param>
		void StartSessionASync(string toDeviceId);

		/// <summary>セッションストップ</summary>
		/// <param name="toDeviceId">対向デバイスID</param>
		void StopSessionASync(string toDeviceId = null);

		/// <summary>メッセージを送りつける (返信はない)</summary>
		/// <param name="toDeviceId">対向デバイスID</param>
		/// <param name="data">送信データ</param>
		void SendMessageASync(string toDeviceId, byte[] data);

		/// <summary>データを1つ送りつける (返信あり、受信はGetReceivedMessageが必要)</summary>
		/// <param name="toDeviceId">対向デバイスID</param>
		/// <param name="data">送信データ</param>
		void SendRequestASync(string toDeviceId, byte[] data);

		
		/// <summary>受信データ</summary>
		/// <returns>データ</returns>
		byte[] GetReceivedMessage();
		
		/// <summary>コンダクションを確認する</summary>
		/// <param name="toDeviceId">対向デバイスID</param>
		void CheckConductionASync(string toDeviceId);


		/// <summary>セッションフォースストップ</summary>
		/// <param name="toDeviceId">対向デバイスID</param>
		void ForceStopASync(string toDeviceId);
		

	};

	/// <summary>
	/// Reports whether the launch succeeded.
	/// </summary>
	internal delegate void DLaunchCallback(bool result);

	/// <summary>ネットワーク通知</summary>
	/// <param name="notification">通知内容</param>
	/// <param name="deviceId">デバイスID</param>
	public delegate void DRelaySocketNotification( ERelaySocketNotification notification, string deviceId );
	/// <summary>
	/// Receives the commands of a session as one batch.
	/// </summary>
	internal delegate void DRelaySocketSessionCallback( List<CRelaySocketCommand> cmdList );
	
	/// <summary>通知内容</summary>
	public enum ERelaySocketNotification : int {
		/// <summary>
		/// In these values the 0x100 bit marks a session event and the 0x200 bit marks its failure,
		/// for example SESSION_START 258 and SESSION_START_ERROR 514 share the low bits 0x02.
		/// </summary>
		UNDEFINED					= 0,					//!< 未定義

		// 正常系
		LOCAL_CONNECT				= 1,					//!< ローカル接続成功
		LOCAL_DISCONNECT			= 2,					//!< ローカル切断

		CONDUCTION_RESULT_OK		= 257,					//!< コンダクション確認成功
		SESSION_START				= 258,					//!< セッションスタート
		SESSION_STOP				= 260,					//!< セッションストップ
		SESSION_FORCE_STOP			= 264,					//!< セッションフォースストップ要求
		SESSION_FORCE_STOP_SUCCESS	= 265,					//!< セッションフォースストップ成功

		SEND						= 273,					//!< データ送信受付
		RECEIVE						= 276,					//!< データ受信

		// 異常系
		LOCAL_CONNECT_ERROR			= 16,					//!< ローカル接続エラー

		CONDUCTION_RESULT_NG		= 513,					//!< コンダクション確認エラー
		SESSION_START_ERROR			= 514,					//!< セッションスタートエラー
		SESSION_FORCE_STOP_ERROR	= 520,					//!< セッションフォースストップエラー

		SEND_ERROR					= 529,					//!< データ送信エラー
		/// <summary>
		/// Raised when the other side replies too late to a request.
		/// </summary>
		REPLY_TIMEOUT				= 530,					//!< 相手からの返信が遅い
		
		/// <summary>
		/// Raised when data that is not a known command is received.
		/// </summary>
		BAD_COMMAND_ERROR			= 546					//!< 対象外データを受信
	};

	/// <summary>セッション状態</summary>
	public enum ESessionState {
		SESSION_STOPPED				= 0,					//!< セッション停止中
		SESSION_START_REQUESTING	= 1,					//!< セッションスタートリクエスト中
		SESSION_STARTED				= 2,					//!< セッションスタート
	};

	/// <summary>
	/// Command types are not contiguous: 3 to 7 and 9 to 14 are unused.
	/// </summary>
	enum ECommandType {
		UNDEFINED		= 0,					//!< 未定義
		NOTIFICATION	= 1,					//!< ネットワーク通知
		RESPONSE		= 2,					//!< レスポンス
		CONNECTION		= 8,					//!< コンダクション確認
		FORCE			= 15,					//!< フォースセッションストップ
		USERDATA		= 16,					//!< ユーザーデータ
	}

	/// <summary>
	/// Connection commands share the 0x2000 prefix, and the low bits tell them apart.
	/// </summary>
	enum ECommandConnection {
		CONDUCTION		= 0x2001,				//!< コンダクション確認コマンド
		SESSION_START	= 0x2002,				//!< セッションスタートコマンド
		SESSION_STOP	= 0x2005				//!< セッションストップコマンド
	};

	enum ECommandForce {
		SESSION_FORCE_STOP	= 0x7755,			//!< フォースセッションストップコマンド
		PROCESS_STOP		= 0x777F			//!< プロセス終了コマンド
	};

	enum ECommandResponse {
		/// <summary>
		/// ACK and NAK share the 0x107 prefix and differ only in the low nibble: 0xF for ACK and
		/// 0x0 for NAK.
		/// </summary>
		ACK				= 0x107f,				//!< 肯定応答コマンド
		NAK				= 0x1070				//!< 否定応答コマンド
	};
}
